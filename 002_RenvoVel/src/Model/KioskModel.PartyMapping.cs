/*
 * Copies a party record from its stored model into the display DTO, then fills the DTO's lookup
 * objects from the shared Data caches. Two model values are normalised to null before the generic
 * mapping, so the caller's model is changed as well. Date fields are shifted with ToVenueOffset
 * only after mapping, because the mapping writes them first. Patron pictures, the contact patron
 * and combined tables are then resolved on the mapped DTO. Venue attributes are rebuilt last from
 * the model's attribute ids.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using RenvoVel.Helpers;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    partial class KioskModel
    {
        /// <summary>
        /// Expects a non-null dto and model; the model is mutated, so calling this twice on the
        /// same model sees the already-normalised values.
        /// </summary>
        internal void SetPartyDtoFromModel(PartyDTO dto, PartyModel model)
        {
            // A minimum spend of 0.0 is stored as null so the DTO receives no amount; this runs
            // before the mapping so the null is what gets copied.
            if (model.MinimumSpending == 0.0)
            {
                model.MinimumSpending = null;
            }

            // Flag value 1 is cleared here, so the PartyFlag lookup below is skipped for it and
            // the DTO carries no flag.
            if (model.Flag == 1)
            {
                model.Flag = null;
            }

            // Must run before every step below, since later lines overwrite or extend fields that
            // this mapping fills.
            SerializerHelper.Map(model, dto);

            // Each timestamp is converted after mapping; doing it before would have the raw model
            // values copied over it again.
            dto.ExpectedDateTime = ToVenueOffset(dto.ExpectedDateTime);
            dto.ExpectedDurationDateTime = ToVenueOffset(dto.ExpectedDurationDateTime);
            dto.SeatDateTime = ToVenueOffset(dto.SeatDateTime);
            dto.LeaveDateTime = ToVenueOffset(dto.LeaveDateTime);
            dto.InvitedDateTime = ToVenueOffset(dto.InvitedDateTime);
            dto.ModifiedDateTime = ToVenueOffset(dto.ModifiedDateTime);
            dto.StageModifiedDateTime = ToVenueOffset(dto.StageModifiedDateTime);

            // Checked after the 0.0 normalisation; a value of -1.0 is left as is and only
            // additionally sets NoMinimum, so 0.0 and -1.0 never both apply.
            if (model.MinimumSpending == -1.0)
            {
                dto.NoMinimum = true;
            }

            if (model.PartyStatusId != null)
            {
                // FirstOrDefault leaves PartyStatus null when no cached status has this id; the
                // same holds for the flag, occasion and stage lookups below.
                dto.PartyStatus = Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == model.PartyStatusId);
            }

            if (model.Flag != null)
            {
                dto.PartyFlag = Data.Metadata.Flags.FirstOrDefault(x => x.Id == model.Flag);
            }

            if (model.ReferredById != null)
            {
                // Employee references are built straight from the id and name pairs on the model
                // instead of being looked up, so they need no entry in Data.Employees.
                dto.ReferredBy = new EmployeeDTO
                {
                    Id = model.ReferredById.Value,
                    Name = model.ReferredByName
                };
            }

            if (model.BookedById != null)
            {
                dto.BookedBy = new EmployeeDTO
                {
                    Id = model.BookedById.Value,
                    Name = model.BookedByName
                };
            }

            if (model.TableServerId != null)
            {
                dto.TableServer = new EmployeeDTO
                {
                    Id = model.TableServerId.Value,
                    Name = model.TableServerName
                };
            }

            if (model.OccasionId != null)
            {
                dto.Occasion = Data.Metadata.Occasions.FirstOrDefault(x => x.Id == model.OccasionId);
            }

            if (model.PartyStageId != null)
            {
                dto.PartyStage = Data.Metadata.PartyStages.FirstOrDefault(x => x.Id == model.PartyStageId);
            }

            if (model.ModifiedBy != null)
            {
                // Unlike the employee references above, the modifier is resolved from the cached
                // employee list and stays null if the id is not present there.
                dto.ModifiedBy = Data.Employees.FirstOrDefault(x => x.Id == model.ModifiedBy);
            }

            if (dto.Patrons != null)
            {
                // Each patron gets a picture: a sized image when one is stored, otherwise one of
                // two fixed string literals chosen by gender.
                foreach (var patron in dto.Patrons)
                {
                    if (patron.Picture != null)
                    {
                        // Picture size 30x30 is requested through GetPatronImage; the raw Picture
                        // value is kept on the patron alongside it.
                        patron.PictureImage = GetPatronImage(patron.Picture, ImageSize.Size30x30);
                    }
                    else if (patron.Gender == GenderTypes.Female)
                    {
                        // Used only for patrons with no stored picture whose gender is Female.
                        patron.PictureImage = "iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6N0E1REM2OEU3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6N0E1REM2OEY3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo3QTVEQzY4QzdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo3QTVEQzY4RDdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PhuLh7QAAAl8SURBVHja3FxbbFTXFd0ef8cz2Iwf2MRPSIIdhCFQEhJSJaQkNBASKY9WylPK4ysRX5FStT99SJH60Y+0Ur7SRlWbfqRpUWgKKnkghUIwOAkGB4MJfj/w2B6PZ8YzHttjd687Z5zxYOM759w7c6dbWjLInnPPXXPOPmvvc/bJev7dMUqD2Rk/YDQxbmc0MqoZDkaJ+AkLMLzi5wDjMqNT/DzHCKa64zkpfNZdjEcYexi7GPk6PuMSgDUz9sf9Lsw4wzjBOMY4+/9AWC3jRcYzYhQZaSD8foFfilH3N8afGX1mvZDNpHa3MT5gdDN+bQJZy1mjeFa3ePadmUAYiPqY8TXjaRO/kNXeCc/+SvTlTisSBkf9tnDEBxhZlH7LEn05K/pWYhXCnmJcYhxK8SKSjJ8+JPr4VDoJK2S8y/g7o4qsb1Wir38UfU/pKlnPOCx8lpLNTk/RlHeEgl43hQITNBsKUGRuhuYjc5Sdm0+5eYVky8mlHP5Z4Cgme3EFFbmqyGbLln3kS4ztjCfEAmE6YdBTHzEqpUkKB8k7fI28Iz007fes+HeR2bCGmPlGRaeZyPKGZiqrYd2bJeUu8UV/yXgsWf2WLGEQnUfilHhSNj3lpdHuizTJRC0szEuPyjkmcbjzHIX841Sz+YeyzaxjfCZIO2EGYQ8y/iXCmqQM0wsv6Bm6SsyUYU7JO9zFUzOH1jfu4oEmNdIcQno8qpc0vU7/bjENpcjq+eYT8gx2GkpWzNBuf/sXtDAvPWLtYtbcbRRhDWJkSU3DgUun2Km7TV3+MMV72z7XvhxJc4h33KBKGNj/J6NcphfurjbtZVJh/vFBjTSFkYZ3/Mdqs2g1wt6WlQ6+0T4a6TqfUqEV8AzTyLVvVEO738sS9iTjFZmnYvXqbz+ZFnU61n9J03YK9rJ496QIQw7qHZmnLbBj7794UsWfKBmmpLu7TbWZd+j7PJwuwn7LqJBb6r+jcHAyrTGQZ/Aq+dxKKbEKwYEuwraL8EFqdI32tFsicBzoOEUzQb9KE+Bghx7C3pINyidYmIaDPksQFpmdod4LJ1RcAzj41WqE3cfYJ+c7IpqMsJJNczCvuPjsT1QJiYS9IdvyBAfTCKqtZpA34/0dsh9HvPWLlQiDyj0otzSx7+ptJ6saRj5mgKQ9IaKdGwh7RdZ3QWUrOlhTDdkN39iAii97NZEwDL1nZFtUGPIps8nr3Soff1ZwtEgYIvU6mZZmQn4eYUOWJ8zPI2w+Miv7ceyv7oon7IBsS+GpScoEm2cf5h8bVGniQDxh+2RbQf49U8wv78dgD8cIcwh1L/fNRSIZQ1jQp3TwBhw5QNhOhvQWDHxYpthcOKTycXC0E4Q1q7QSnvJmDGHYqlO0ZhDWpNKCFdX9Sramola1iSYQVq8W5IYzhrCy2ibVJhpsQmPIL9dpShTqtQLHWsqyZWs75QZMyRoQ5lJpQWHTISWWb19D1U33ajrMAPfhAmF2lRay5M84pMQCE9epuLKBSio3kG+0X7U5OwhzqrRQvK7O0oTBx4Z841R1+05V4QpzgjAlqV5SudHyzh7bbzl5BZRfVKzcFghTUp6FThdPS5ulCZsLR7fdnKW3KEdXeNOAmg+zUaHDZWnCsrJzFldM1egKhCnvWjjLayxNWOwMGqalonlAmHIyy3XLbWTLzrEsYTgMMz9vSJJgAIT1GBGjgTQrWV6hI04rRihgTJKzC4QZkl92lFZbirDS6qW1FDgYo5BxjVkHCLtgRAeLSiosI2ILHCXageJ4mwn6qOf856pNXwBhKEZQnuDwYfbiMksQ5nBVacp+zZLFKItqNt+npIHBVUxWfG1ER60SVzrLajS5U7vlgcWUDqaj4t4pDp4FYorzuGoncSbMCgK2omGrNsJiGrGueQ9V3rqdcguKyDPQqbJpczym9GH/Vh1ZUxNuqt+2lwrXlKYvM8Ghz7qNNx6YLK/fQpt2P6lN0b72L2RTUh/HE4ZCTekDVehAWU2j5sfKau9YVnbgWDgqOsxO5ayo9vn5NVvuJ6drPXV/9Z9k8/t9gqNFwnAe/H3Zjmbn5mkVGTgfNt7XkdhTqtv6AE+LHVRR32wqYYlSYjnSKm/bQVWb7tJkBo6s68wYvy84WlLYgEKrN0m2YIvJGrp8RttFsrPEiMxMU5j/jZdAfRCg+TrfGE26ew0nq6RqI2vB9br+1l5crmFBSyqGohnZlSOVecENUQI5XRQ9qy6XEeBvqrS2iTbsfESbGpiaBUUlmsNdsjabsPEL31TddI9E4iBbiwhWCesOC25uIAz2O/nwqEAjKN9erCXrcFqmbuuDSzqDs6fITRm7KjZrK6FJohnT8K0lejPhD06qSgwclcRJmeo7di/Gc7Fao8GO0wbHi06q2LBNtqJNjx1N1KjLjcWfM/bK+jIsAK7qTYv/h78a7myl2emA4W+zdv1G2aIsXYs/RW8roNUIQ3H5n0iyqGFRyPrGaehKCwUnR81T9OYG/OCgVQ9hsJ9RtI4w6bP6UPyegSvkGfrOlOq1lVI4BptbcEB6CRtnvEbRGumbGk7EjPV+S3MzIZoOeFO6E46koEn5kdcEB7oJg31I0YLyl5f7JbKYY32XyGeCptJr19k3YkXOyS80stn3xLtTsoTBcH0BqiEWAzQcAB65dl4ToOk270g3y5d+KqvbTI61VVocq5gqR/nd6zeVT6vNOIpWdp3hKVc+2PGlEbvHxk5Lliw4Vu6mNk0LNmzfpyUQJWxUvOtNzxPokQ5d/rGBg1fPHJmyGlk3RBscjnW1HtN8apK5OWxcHoxX9CqEwVq4M1g1Q2RxQ+g1fLWVrpw+rEUWOm4vCApF0KKn/WTEKRLiqL4PUAYYhDIii8v//fBmejAgRpbuZH+yah4N/4gxQhliyHuN91+ma+eOJhbSu8W7JLUzIhP+4CaRe8SKklEGHzzacxH/RNndLpK41U42CY86lN0ifMgo4wXhPRbY95LEvTsqhMWcJUTtTxjDGcDVdcZPKVppK30U0YhtHoRPSOT/AS7Dim5M9A0ngj9QbcyofTGviApw89MnFiLrU9GnQ6KPZBXCYobNTtTkYIv5iMgppVz8i2ejDw+JPhlmZp1ROsV4nKIlhS8wnqPoBbdmGi7E/SvjL2TAiaRUExYzpDJ+I4CazB9T9FotLOl5im1jNyX+4tuWVAzfVJ6CaxHA1QZ24Vsa6furlTEasW3uFL+fFUp8QsR6iVcrn6U0XK38PwEGAPg2QWX75YlYAAAAAElFTkSuQmCC";
                    }
                    else
                    {
                        // Used for every other patron without a stored picture, including any
                        // gender value other than Female.
                        patron.PictureImage = "iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6OUEyMTU4MUY3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6OUEyMTU4MjA3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo5QTIxNTgxRDdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo5QTIxNTgxRTdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PvwRb1UAAAgCSURBVHja3FxZbJRVFD7TTqftdNpOd0hpoRgINZFF2YwkBtxBNCpqglsC+AThyQejL4oJiQ8+IAlPqDGKD7gFRQ2LEEWQFlkLVCp0b4GZlu7Tfer5Zm7LMJZ2Zv5z//nrSb5Mmpmee+/333vuOee/59pe291CcRAnYzGjlDGXMY8xg+FiuNUnpJvRrj4bGX8zqtTnKYbP7I7bTWxrKeMpxkrGckZyBP+TrQCZz1gd8l0/4yTjKOMXRrkZg7BpnmHFjDcY69Us0imYdV8xPmfU62okQZPehYy9jBrGNhPIItXGNtUm2l40FQgDUfsZZxgvanwgk40JbZ9WfVlkRcJgqHcoQ7wGS53iLzbVl3LVN7dVCFvHuMzYKrGJ9Pe0U/vNGhro7ZLc2LaqPq6LJ2GpjN2MrxnTpUaXnOamzLxiam2opOYr5TTiH5ZSPV319RPVd1MJm8U4wdgoNZrhwX7qammkwb5usiUk0vS5Sykh0U41Zw4xaX7JpbpB9b3ELD8M/tQ+xrRo/sk/PEQdvNR62j002M/+5sgIJSYlUwKTEyBsaICGmLS+zlZKzcwlmy0hAF+Hl7x1Fym/ZL705vQn45lo/bdoCYPT+UOIJx6R9DIJdReO8uzpiej3PW037/i7tf4ypWbkUHpOoSRpBYxfFWlHdSzJVWqbdkUzq25eO0fVZw5ETNZ4gplXe/awIr1bkjSXGtNK6Rm2TC1DZ8Q2iZdYLdsfX6dcJNHpqafu1mbKn72A3AWzKCnFJaHWqVbNo4wyidCoRCnKi6YX9RW/sc2q1epoOVJd5J5WwvZtQWCjMCheFeNWG1mSYP+7aMmCzdJNFmSgt5s8NRUB90NAMMZvJ1tFkxG2Q+0oUYkZZIXKraYq3ihuSO2eH8dK2AuMTbEY6HaTCYPcuHpaStVGNfaoCEMOalcsrbXUXZLeySISX0dLwGcTkl10Ow8XEWEfMvJjack/PBi3aLul/rKUqnzFQUSE3a/Ch9hircSkuBEG29npFcsdgoMHIiFsu5GgHPFfPKXx0nHq93VKZXLen4ywFYwnDCWhbPFNhcFhvl51Skrd6nAvIZywt4wbXy/FW7pam6RsKZ7+u3cjbDZjraHQhe1Hp7ch7oTZAjNdLDv+fGgqKFTrJiO2C3aj4eIxsoIgTBIIlUI5ejOcMDyU9Ua0IkOK7IQVBP1AqltQXlEcjRGGbMRMo46jlaT9Ro2kumIVmI8Rtsbw7jTYZynC2pqvSqtcE0rYE0a1Id1sJUEaHNkMQXl8lDCX8u4NSVKyk6wmwmEaOHKBsCWYIIa3kjiGRBPtloICZUtAmMjrGKvZsMAI7Q5plfNBWKlI55JSLEWWnW2q3SHep1IQNktCU4rLbSnCsou0HBgqSVA+hmFxZuZbirDcont1qC0CYdkSmpJS0ixFWIenTsvEBWEi/oC3tsJafpiBF8cTLSQQli6haWRkxFouhZ68XDoIG/g/Gv1Eh55dG4SJnFzLyCuyFGGp6Tk61HaBMJGAy5GazrMsyxJkoR/OzFwdqn0grFPsqWbkWoKwwnnLdam+BcKapbQ5LOBa4K2V063NJ2wEYbVywW5C/AmTDbjDpRojrBTbmSyQE3M4M3WqrwRhF6S0ZeQWMWmOuBKWU6y16OQCCMNbT5Gz3fbkVLpn8eqAi2HmC12EZdmFc6n4vofJXVCiqxlwdMqu3AqUuiyR0JqclkkzF6wi/9AgNVeV68itj+tGFJY+qLuZs+Bq1EofFDe+9iTdBvj2zDbHdh4c9fQhP2kK6MwJg8whbH8oYSjUFK8xtDvMycKa8AKmXnE0RhhSDXvEbUuaOQG5w5mhu4k9iqM7zlKg0Eq0qCcta5opyxJVIhrFr7ihcMJwPv1HaduS5i7Qu0PyLNa8JL+nkLP74bHMR9Kt5RbprV7OKpyjUz2W4fY7dv+wHxyTdjF0ZjBQW5kzQ+sD+Vn5qHclDPKOtC3T9vhHhnUG/ODgvf/4l+P8EBUCn04FwgZ8XcHaSz0CDv6KhDDI2wzPVCBN0xFRj+KAIiWslbFZomXJ8r/x5FbjlUB1r7BsVhxETBjkGwoWlBuStqYqrYT1dbdR7fkjNDQgdhjmMzV2ipYwCK4vOBez1RwepO6wcmQdguL6f07uk6iiw1i3TJhUmGxFUbCyyxurfRG8RmFCwQxDUWvb9WuxqvCqsfqMEDYaAeD8ftTv3jviUAbYVHkiUNgQpfSoMVZP9sNInRiUMKP6vjfSHvT3dASWium+md8fKKivPn0gUHiKfkxy74VPja0sEv3RVFIdYTxNwWL5CavTkW1tuPRHXM9boEJ3tEoX6XIU1CMbjEDdmZkXQKLdgWzzs2psJE3YKGmPULAKf9yoGrVGWBZ93e1kFcGDw10+wNist9k8Ka6stXOWrdV60QcEDSCBjuL5haHbO6pxDRhdM+U8s/gcBe8aI92EkWroIX5yOzs8tRvgPPaY4D4I+llbKMb7E41ErmhwY0PF7y8xWdenAFEwaC9TsNI25gBUItTHFVM4ULoT7pAFiRpSfcNp8b1GlUnlRtpVVICbnw5ZiKzDqk9bVR/JKoSNCl52oiZnhdpJ45FX86u20YfHVJ/ERFdF+3Hl36Ck8HXGqxS84FanIMr/kvEFCZ5IMouwUcHZ7w8UUJP5JAWv1cKJN6OnVnA2N/Ti2zIzpq+ZdyaUKeBqA6eyLfPo9tXKmI14X5auvkcpGjzxNhXrhV+tXE5xuFr5XwEGANJrbOT2eaUKAAAAAElFTkSuQmCC";
                    }
                }
            }

            // Runs only when the mapping did not already supply a contact patron, so an existing
            // one is never replaced.
            if (dto.ContactPatron == null && model.ContactPatronId != null)
            {
                // First source: the cached patron list.
                var patron = Data.Patrons.FirstOrDefault(x => model.ContactPatronId == x.Id);

                if (patron == null && dto.Patrons != null)
                {
                    // Second source: the party's own patron list. Because this match requires
                    // PatronId to equal the non-null ContactPatronId, PatronId.Value below cannot
                    // be null.
                    var partyPatron = dto.Patrons.FirstOrDefault(x => x.PatronId == model.ContactPatronId);
                    if (partyPatron != null)
                    {
                        patron = new PatronDTO();
                        SerializerHelper.Map(partyPatron, patron);
                        // The party patron carries its patron id under PatronId, so it is copied
                        // into Id, which the mapping does not fill here.
                        patron.Id = partyPatron.PatronId.Value;
                    }
                }

                if (patron == null)
                {
                    // Last source, used only when both lists above had no match.
                    patron = GetPatron(model.ContactPatronId.Value);
                }
                
                // If all three sources fail, ContactPatron stays null.
                if (patron != null)
                {
                    dto.ContactPatron = patron;
                }
            }

            if (dto.Tables != null)
            {
                // A combined table is replaced by one entry per member table. New entries are
                // appended at the end and the original is removed, so the index and bound are
                // adjusted in step. Example: [A, B], where A is made of tables 1 and 2, becomes
                // [A, B, 1, 2], then [B, 1, 2]; i goes back to -1 and length drops to 1, so B is
                // visited next at index 0 and the appended entries are not reprocessed.
                var length = dto.Tables.Count;
                for (var i = 0; i < length; i++)
                {
                    try
                    {
                        var partyTable = dto.Tables.ElementAt(i);
                        partyTable.TableArea = Data.TableAreas.FirstOrDefault(x => x.Id == partyTable.TableAreaId);
                        // Expansion happens only when the composition holds some id other than the
                        // table's own, so a table listed as composed of only itself stays as one
                        // entry.
                        if (partyTable.TableId != null &&
                            Data.TableCompositions[partyTable.TableId.Value].Any(x => x != partyTable.TableId))
                        {
                            foreach (var id in Data.TableCompositions[partyTable.TableId.Value])
                            {
                                var table = Data.Tables.FirstOrDefault(x => x.Id == id);

                                if (table != null)
                                {
                                    var pt = new PartyTableDTO();
                                    // Each member entry starts as a copy of the combined entry,
                                    // then takes the member table's id, name and area.
                                    SerializerHelper.Map(partyTable, pt);
                                    pt.TableId = table.Id;
                                    pt.Name = table.Name;
                                    pt.TableArea = table.TableArea;
                                    // AreaName is filled only when the member table has an area;
                                    // otherwise it keeps whatever the copy from the combined entry
                                    // gave it.
                                    if (table.TableArea != null)
                                    {
                                        pt.AreaName = table.TableArea.Name;
                                    }

                                    dto.Tables.Add(pt);
                                }
                            }

                            // If no member table was found in Data.Tables, the combined entry is
                            // still removed and nothing replaces it.
                            dto.Tables.Remove(partyTable);
                            i--;
                            length--;
                        }
                    }
                    catch
                    {
                    }
                }


                // Resolves TableArea again for every remaining entry from its TableAreaId. For
                // expanded entries this replaces the area set from the member table with the one
                // matching whatever TableAreaId the entry carries.
                foreach (var partyTable in dto.Tables)
                {
                    try
                    {
                        partyTable.TableArea = Data.TableAreas.FirstOrDefault(x => x.Id == partyTable.TableAreaId);
                    }
                    catch
                    {
                    }
                }
            }


            // When the model has no attribute ids, PartyAttributes keeps whatever the mapping set;
            // otherwise it is rebuilt from scratch.
            if (model.VenueAttributes != null)
            {
                dto.PartyAttributes = new List<PartyAttributeDTO>();

                // Order follows the model's id list; ids with no cached venue attribute are
                // skipped, and a repeated id adds the same attribute twice.
                foreach (var attId in model.VenueAttributes)
                {
                    var attribute = Data.VenueAttributes.FirstOrDefault(x => x.Id == attId);
                    if (attribute != null)
                    {
                        dto.PartyAttributes.Add(attribute.ToPartyAttribute());
                    }
                }
            }
        }
    }
}
