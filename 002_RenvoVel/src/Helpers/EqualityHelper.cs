/*
 * Supplies IEqualityComparer implementations for JSON property pairs and for DTOs from
 * RenvoVel.Model, each held in a shared static Instance field. Every DTO comparer first settles
 * null arguments, then walks a nested chain of == checks where the first mismatch falls through to
 * return false. Comparers build on each other: workplan and event comparers pass their shift lists
 * to SerializerHelper.SequenceEqualUnordered with ShiftsEqualityComparer, notifications use
 * NotificationActionEqualityComparer for their action fields, and party and patron comparers pass
 * their child lists to the matching child comparers. GetHashCode always hashes a single key or
 * identifier property.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RenvoVel.Model;
namespace RenvoVel.Helpers
{
    public class EqualityHelper
    {
        /// <summary>
        /// Matches JSON property pairs by their values alone; Equals never reads Key, but
        /// GetHashCode does, so in hash-based LINQ operations such as Except or Intersect a pair is
        /// only value-compared against pairs whose keys hash alike.
        /// </summary>
        internal class JObjectComparer : IEqualityComparer<KeyValuePair<string, JToken>>
        {
            public static JObjectComparer Instance = new JObjectComparer();
            public bool Equals(KeyValuePair<string, JToken> x, KeyValuePair<string, JToken> y)
            {

                // Only x is tested for being a container (object, array or property); DeepEquals
                // then walks both trees structurally, so two separately parsed {"a":[1,2]} tokens
                // match, while a leaf y against a container x simply gives false.
                if(x.Value is JContainer)
                    return JToken.DeepEquals(x.Value, y.Value);

                // Leaf tokens are JValue instances, whose Equals override compares the wrapped
                // values, so two distinct JValue objects both holding 5 are equal.
                return x.Value.Equals(y.Value);
            }

            /// <summary>
            /// Hashing by property name puts pairs for the same property in the same bucket, which
            /// is where the value comparison above runs.
            /// </summary>
            public int GetHashCode(KeyValuePair<string, JToken> obj)
            {
                return obj.Key.GetHashCode();
            }
        }

        /// <summary>
        /// Decides whether two venue tables match in identity, floor layout, seating limits, area,
        /// exclusion, composition and attributes.
        /// </summary>
        internal class TablesEqualityComparer : IEqualityComparer<VenueTableDTO>
        {
            public static TablesEqualityComparer Instance = new TablesEqualityComparer();
            public bool Equals(VenueTableDTO a, VenueTableDTO b)
            {
                // Two nulls count as equal and exactly one null as unequal, so the property reads
                // below never see a null argument; every DTO comparer in this class opens with the
                // same pair of checks.
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;

                // Areas match when both tables lack one, or both have one with the same Id; no
                // other area property is compared, so renaming an area does not make tables
                // differ.
                bool areAreasTheSame = false;
                if (a.TableArea == null && b.TableArea == null)
                {
                    areAreasTheSame = true;
                }
                else if (a.TableArea == null || b.TableArea == null)
                {
                    areAreasTheSame = false;
                }
                else {
                    areAreasTheSame = a.TableArea.Id == b.TableArea.Id;
                }

                // Each scalar is compared with ==, and the first mismatch skips every deeper check
                // and reaches the final return false; adding a property to the comparison means
                // adding another level to this chain.
                if (a.Id == b.Id)
                    if (a.Name == b.Name)
                        if (a.Left == b.Left)
                            if (a.Top == b.Top)
                                if (a.Width == b.Width)
                                    if (a.Height == b.Height)
                                        if (a.Notes == b.Notes)
                                            if (a.TableStyleId == b.TableStyleId)
                                                if (a.MinimumSeats == b.MinimumSeats)
                                                    if (a.MaximumSeats == b.MaximumSeats)
                                                        if (a.SeatingPattern == b.SeatingPattern)
                                                            if (areAreasTheSame == true)
                                                                if (a.IsExcluded == b.IsExcluded)
                                                                    if (a.ComposedTables.Count == b.ComposedTables.Count && a.ComposedTables.Intersect(b.ComposedTables).Count() == a.ComposedTables.Count())
                                                                        if (a.Attributes.Count == b.Attributes.Count)
                                                                            if ((a.Attributes.Select(x => x.Id)).Intersect(b.Attributes.Select(x => x.Id)).Count() == a.Attributes.Count)
                                                                                return true;

                return false;
            }

            /// <summary>
            /// Equals requires equal Id, so hashing Id alone keeps tables that compare equal in the
            /// same bucket.
            /// </summary>
            public int GetHashCode(VenueTableDTO obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Metadata items match only when id, system flag, name, value and order all agree; a
        /// reordered item therefore counts as changed.
        /// </summary>
        internal class MetadataItemsEqualityComparer : IEqualityComparer<MetadataItemDTO>
        {
            public static MetadataItemsEqualityComparer Instance = new MetadataItemsEqualityComparer();
            public bool Equals(MetadataItemDTO a, MetadataItemDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.ItemId == b.ItemId)
                    if (a.IsSystem == b.IsSystem)
                        if (a.ItemName == b.ItemName)
                            if (a.ItemValue == b.ItemValue)
                                if (a.ItemOrder == b.ItemOrder)
                                    return true;

                return false;
            }

            public int GetHashCode(MetadataItemDTO obj)
            {
                // ItemId is one of the properties Equals requires to be equal, so equal items
                // always hash alike.
                return obj.ItemId.GetHashCode();
            }
        }

        /// <summary>
        /// Workplans match on Id, Name, Title and their shift lists, where shifts are paired
        /// regardless of order.
        /// </summary>
        internal class WorkplansEqualityComparer : IEqualityComparer<WorkplanDTO>
        {
            public static WorkplansEqualityComparer Instance = new WorkplansEqualityComparer();
            public bool Equals(WorkplanDTO a, WorkplanDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Id == b.Id)
                {
                    // Because of && short-circuiting, the shift list comparison below runs only
                    // once both scalar fields agree.
                    if (a.Name == b.Name && a.Title == b.Title)
                    {

                        // The shift lists go to SerializerHelper.SequenceEqualUnordered together
                        // with ShiftsEqualityComparer and an EventShiftId key selector; the Guid?
                        // type argument matches that nullable id.
                        if (SerializerHelper.SequenceEqualUnordered<EventShiftDTO, Guid?>(a.WorkplanShifts, b.WorkplanShifts, ShiftsEqualityComparer.Instance, x => x.EventShiftId))
                            return true;
                    }
                }

                return false;
            }

            public int GetHashCode(WorkplanDTO obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Private to this class and used only by the workplan and event comparers to compare
        /// entries of their shift lists.
        /// </summary>
        private class ShiftsEqualityComparer : IEqualityComparer<EventShiftDTO>
        {
            public static ShiftsEqualityComparer Instance = new ShiftsEqualityComparer();
            public bool Equals(EventShiftDTO a, EventShiftDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                // Every listed shift property has to match, including the id, so two otherwise
                // identical shifts with different ids count as different.
                if (a.EventShiftId == b.EventShiftId)
                    if (a.EndTime == b.EndTime)
                        if (a.KitchenCapacity == b.KitchenCapacity)
                            if (a.ShiftCapacity == b.ShiftCapacity)
                                if (a.Name == b.Name)
                                    if (a.SeatDuration == b.SeatDuration)
                                        if (a.StartTime == b.StartTime)
                                            return true;

                return false;
            }

            public int GetHashCode(EventShiftDTO obj)
            {
                // EventShiftId is nullable; a null Nullable hashes to 0, so all unsaved shifts
                // share one bucket and are then told apart by Equals.
                return obj.EventShiftId.GetHashCode();
            }
        }

        /// <summary>
        /// Notifications match when all five action sub-objects match through
        /// NotificationActionEqualityComparer and every template, channel flag, status and metadata
        /// field is equal.
        /// </summary>
        internal class NotificationsEqualityComparer : IEqualityComparer<NotificationDTO>
        {
            public static NotificationsEqualityComparer Instance = new NotificationsEqualityComparer();
            public bool Equals(NotificationDTO a, NotificationDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                // Each action pair goes through the nested comparer's own null rule, so an action
                // missing on both sides counts as a match while one missing on a single side ends
                // the chain.
                if (NotificationActionEqualityComparer.Instance.Equals(a.ActionReplyApprove, b.ActionReplyApprove))
                    if (NotificationActionEqualityComparer.Instance.Equals(a.ActionReplyContact, b.ActionReplyContact))
                        if (NotificationActionEqualityComparer.Instance.Equals(a.ActionReplyDecline, b.ActionReplyDecline))
                            if (NotificationActionEqualityComparer.Instance.Equals(a.ActionReplyInvalid, b.ActionReplyInvalid))
                                if (NotificationActionEqualityComparer.Instance.Equals(a.ActionSend, b.ActionSend))
                                    if (a.Template == b.Template)
                                        if (a.ApprovalTemplate == b.ApprovalTemplate)
                                            if (a.IsApproveStatus == b.IsApproveStatus)
                                                if (a.IsEmail == b.IsEmail)
                                                    if (a.EmailDescription == b.EmailDescription)
                                                        if (a.IsSms == b.IsSms)
                                                            if (a.IsNew == b.IsNew)
                                                                if (a.EmailTemplate == b.EmailTemplate)
                                                                    if (a.IsDeleted == b.IsDeleted)
                                                                        if (a.MessageGroup == b.MessageGroup)
                                                                            if (a.MetadataItemId == b.MetadataItemId)
                                                                                if (a.MetadataItemName == b.MetadataItemName)
                                                                                    if (a.MetadataItemOrder == b.MetadataItemOrder)
                                                                                        return true;

                return false;
            }

            public int GetHashCode(NotificationDTO obj)
            {
                // MetadataItemId is the hash key and is among the properties Equals requires to be
                // equal.
                return obj.MetadataItemId.GetHashCode();
            }
        }

        /// <summary>
        /// Private helper that compares a single notification action by its automatic action, flag,
        /// reservation marker and message text.
        /// </summary>
        private class NotificationActionEqualityComparer : IEqualityComparer<NotificationActionDTO>
        {
            public static NotificationActionEqualityComparer Instance = new NotificationActionEqualityComparer();
            public bool Equals(NotificationActionDTO a, NotificationActionDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                // Four properties decide equality here; Name is not among them.
                if (a.AutoAction == b.AutoAction)
                    if (a.Flag == b.Flag)
                        if (a.IsReservation == b.IsReservation)
                            if (a.NotifyMessage == b.NotifyMessage)
                                return true;

                return false;
            }

            public int GetHashCode(NotificationActionDTO obj)
            {
                // Hashes by Name, a property that Equals above does not read.
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Parties match on booking details, people and money fields, and three child lists; Id is
        /// not part of the comparison even though GetHashCode uses it.
        /// </summary>
        internal class PartyEqualityComparer : IEqualityComparer<PartyDTO>
        {
            public static PartyEqualityComparer Instance = new PartyEqualityComparer();
            public bool Equals(PartyDTO a, PartyDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Title == b.Title)
                    if (a.PartyStatusId == b.PartyStatusId)
                        if (a.Size == b.Size)
                            if (a.MinimumSpending == b.MinimumSpending)
                                if (a.Notes == b.Notes)
                                    if (a.ExpectedDateTime == b.ExpectedDateTime)
                                        if (a.ExpectedDurationDateTime == b.ExpectedDurationDateTime)
                                            if (a.ReferredById == b.ReferredById)
                                                if (a.Count == b.Count)
                                                    if (a.Flag == b.Flag)
                                                        if (a.IsLockedTables == b.IsLockedTables)
                                                            if (a.IsReservation == b.IsReservation)
                                                                if (a.TableServerId == b.TableServerId)
                                                                    if (a.Spending == b.Spending)
                                                                        if (a.OccasionId == b.OccasionId)
                                                                            if (a.PartyStageId == b.PartyStageId)
                                                                                if (a.MinimumBottles == b.MinimumBottles)
                                                                                    if (a.ContactPatronId == b.ContactPatronId)
                                                                                        if (a.BookedById == b.BookedById)
                                                                                            if (SerializerHelper.SequenceEqualUnordered<PartyPatronDTO, Guid?>(a.Patrons, b.Patrons, PartyPatronEqualityComparer.Instance, x => x.PatronId))
                                                                                                if (SerializerHelper.SequenceEqualUnordered<PartyTableDTO, Guid?>(a.Tables, b.Tables, PartyTableEqualityComparer.Instance, x => x.TableId))
                                                                                                    if (SerializerHelper.SequenceEqualUnordered<PartyAttributeDTO, Guid>(a.PartyAttributes, b.PartyAttributes, PartyAttributeEqualityComparer.Instance, x => x.Id))
                                                                                                        return true;

                return false;
            }

            public int GetHashCode(PartyDTO obj)
            {
                // Hashes by Id alone, a property Equals does not read.
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Patrons match on name, contact, social, address and membership fields plus their notes
        /// list; Id is not compared.
        /// </summary>
        internal class PatronEqualityComparer : IEqualityComparer<PatronDTO>
        {
            public static PatronEqualityComparer Instance = new PatronEqualityComparer();
            public bool Equals(PatronDTO a, PatronDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Name == b.Name)
                    if (a.PhoneNumber == b.PhoneNumber)
                        if (a.Gender == b.Gender)
                            if (a.Email == b.Email)
                                if (a.PromoterId == b.PromoterId)
                                    if (a.DateOfBirth == b.DateOfBirth)
                                        if (a.Rank == b.Rank)
                                            if (a.MemberStatusId == b.MemberStatusId)
                                                if (a.Comments == b.Comments)
                                                    if (a.Facebook == b.Facebook)
                                                        if (a.GooglePlus == b.GooglePlus)
                                                            if (a.Twitter == b.Twitter)
                                                                if (a.Instagram == b.Instagram)
                                                                    if (a.Address == b.Address)
                                                                        if (a.City == b.City)
                                                                            if (a.State == b.State)
                                                                                if (a.ZipCode == b.ZipCode)
                                                                                    if (SerializerHelper.SequenceEqualUnordered<PatronNoteDTO, Guid>(a.PatronNotes, b.PatronNotes, PatronNotesEqualityComparer.Instance, x => x.Id))
                                                                                        return true;

                return false;
            }

            public int GetHashCode(PatronDTO obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// A note matches only when id, text, order, pin state, author name and deletion flag all
        /// agree.
        /// </summary>
        internal class PatronNotesEqualityComparer : IEqualityComparer<PatronNoteDTO>
        {
            public static PatronNotesEqualityComparer Instance = new PatronNotesEqualityComparer();
            public bool Equals(PatronNoteDTO a, PatronNoteDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Id == b.Id)
                    if (a.Text == b.Text)
                        if (a.Order == b.Order)
                            if (a.IsPinned == b.IsPinned)
                                if (a.EmployeeName == b.EmployeeName)
                                    if (a.IsDeleted == b.IsDeleted)
                                        return true;

                return false;
            }

            public int GetHashCode(PatronNoteDTO obj)
            {
                // Id is required to be equal by Equals, so equal notes always share a hash.
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Events match on Title, Description and their shift lists, with shifts paired by
        /// EventShiftId regardless of order; Id is not compared.
        /// </summary>
        internal class EventEqualityComparer : IEqualityComparer<EventDTO>
        {
            public static EventEqualityComparer Instance = new EventEqualityComparer();
            public bool Equals(EventDTO a, EventDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Title == b.Title)
                    if (a.Description == b.Description)
                        if (SerializerHelper.SequenceEqualUnordered<EventShiftDTO, Guid?>(a.EventShifts, b.EventShifts, ShiftsEqualityComparer.Instance, x => x.EventShiftId))
                            return true;
                return false;
            }

            public int GetHashCode(EventDTO obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// A party member matches on patron id, display name, status, deletion and new flags, the
        /// last two letting pending additions and removals show up as changes.
        /// </summary>
        internal class PartyPatronEqualityComparer : IEqualityComparer<PartyPatronDTO>
        {
            public static PartyPatronEqualityComparer Instance = new PartyPatronEqualityComparer();
            public bool Equals(PartyPatronDTO a, PartyPatronDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.PatronId == b.PatronId)
                    if (a.Name == b.Name)
                        if (a.PartyPatronStatusId == b.PartyPatronStatusId)
                            if (a.IsDeleted == b.IsDeleted)
                                if (a.IsNew == b.IsNew)
                                    return true;
                return false;
            }

            public int GetHashCode(PartyPatronDTO obj)
            {
                // PatronId is nullable; members without one all hash to 0 and are then separated
                // by Equals.
                return obj.PatronId.GetHashCode();
            }
        }

        /// <summary>
        /// A table assignment matches on table id, assignment status and deletion flag only.
        /// </summary>
        internal class PartyTableEqualityComparer : IEqualityComparer<PartyTableDTO>
        {
            public static PartyTableEqualityComparer Instance = new PartyTableEqualityComparer();
            public bool Equals(PartyTableDTO a, PartyTableDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.TableId == b.TableId)
                    if (a.PartyTableStatusId == b.PartyTableStatusId)
                        if (a.IsDeleted == b.IsDeleted)
                            return true;
                return false;
            }

            public int GetHashCode(PartyTableDTO obj)
            {
                // TableId is required equal by Equals, so equal assignments share a hash.
                return obj.TableId.GetHashCode();
            }
        }

        /// <summary>
        /// Employees match on name, contact, role, birth date, comments, social, address, active
        /// state and permissions; Id is not compared.
        /// </summary>
        internal class EmployeeEqualityComparer : IEqualityComparer<EmployeeDTO>
        {
            public static EmployeeEqualityComparer Instance = new EmployeeEqualityComparer();
            public bool Equals(EmployeeDTO a, EmployeeDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Name == b.Name)
                    if (a.PhoneNumber == b.PhoneNumber)
                        if (a.Gender == b.Gender)
                            if (a.Email == b.Email)
                                if (a.EmployeeRole == b.EmployeeRole)
                                    if (a.DateOfBirth == b.DateOfBirth)
                                        if (a.Comments == b.Comments)
                                            if (a.Facebook == b.Facebook)
                                                if (a.GooglePlus == b.GooglePlus)
                                                    if (a.Twitter == b.Twitter)
                                                        if (a.Instagram == b.Instagram)
                                                            if (a.Address == b.Address)
                                                                if (a.City == b.City)
                                                                    if (a.State == b.State)
                                                                        if (a.IsActive == b.IsActive)
                                                                            if (a.ZipCode == b.ZipCode)
                                                                                if (a.Permissions == b.Permissions)
                                                                                    return true;

                return false;
            }

            public int GetHashCode(EmployeeDTO obj)
            {
                // Hashes by Id alone, a property Equals does not read.
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Attributes are treated as identities: only Id is compared, so two attributes with the
        /// same Id match whatever else they hold.
        /// </summary>
        internal class PartyAttributeEqualityComparer : IEqualityComparer<PartyAttributeDTO>
        {
            public static PartyAttributeEqualityComparer Instance = new PartyAttributeEqualityComparer();
            public bool Equals(PartyAttributeDTO a, PartyAttributeDTO b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null || b == null)
                    return false;
                if (a.Id == b.Id)
                    return true;

                return false;
            }

            public int GetHashCode(PartyAttributeDTO obj)
            {
                // Hashing by the same Id that Equals compares keeps equal attributes in one
                // bucket.
                return obj.Id.GetHashCode();
            }
        }

    }
}
