/*
 * Searches the kiosk model's patrons by name and phone, matching case-insensitively on substrings,
 * each time either search field is set. Each search is numbered and runs on a background task that
 * counts every match but keeps at most 500 of them. Only the newest search may publish its list
 * and counts. Init clears both fields, which empties the results, and raises the focus flag. A
 * command sends the chosen patron to the messenger to open its details slider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.View;

namespace RenvoVel.ViewModel
{
    internal class SearchPatronViewModel : ValidatableViewModelBase
    {
        #region Constructor

        public SearchPatronViewModel(KioskModel model)
        {
            _model = model;
        }

        #endregion // Constructor

        public void Init(object sliderParams = null)
        {
            // Both fields are set through their setters, so each call runs a search. The second
            // call finds both fields null and empties Patrons and the counts. It also bumps the
            // request number, so any search still running drops its result.
            ResetProperties();
            IsBusy = false;
        }

        #region Public Properties

        public string SearchName
        {
            get { return _searchName; }
            set
            {
                _searchName = value;
                RaisePropertyChanged(() => SearchName);
        
                // The setter has no equality check, so assigning the same text still starts a new
                // search.
                SearchPatron();
            }
        }

        public string SearchPhone
        {
            get { return _searchPhone; }
            set
            {
                _searchPhone = value;
                RaisePropertyChanged(() => SearchPhone);
               SearchPatron();
            }
        }


        public List<PatronDTO> Patrons
        {
            get { return _patrons; }
            set
            {
  
                _patrons = value;
                RaisePropertyChanged(() => Patrons);
            }
        }

        public int SearchCount
        {
            get
            {
                return _searchCount;
            }
            set
            {
                if (_searchCount == value)
                    return;

                _searchCount = value;
                RaisePropertyChanged(() => SearchCount);
            }
        }

        public int _searchTotal;
        public int SearchTotal
        {
            get
            {
                return _searchTotal;
            }
            set
            {
                if (_searchTotal == value)
                    return;

                _searchTotal = value;
                RaisePropertyChanged(() => SearchTotal);
            }
        }

        private bool _setFocusName;
        public bool SetFocusName
        {
            get { return _setFocusName; }
            set
            {
                _setFocusName = value;
                RaisePropertyChanged(() => SetFocusName);
            }
        }

        #endregion // Public Properties

        #region Private Properties

        private void ResetProperties()
        {
            SearchName = null;
            SearchPhone = null;
            SetFocusName = true;
        }


        private string _searchName;
        private string _searchPhone;
        private List<PatronDTO> _patrons;
   
        private int _searchCount;
        /// <summary>
        /// Holds the number of the latest search, which is compared when a background search
        /// finishes.
        /// </summary>
        private int _request;
     


        #endregion // Private Properties




        public override void OnClosing()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _model.CloseSlider(null, null);
            }));
        }

        #region Search

        private void SearchPatron()
        {
            // Numbers the search, so that one overtaken by a newer search or a reset drops its
            // result.
            int request = ++_request;
            // An empty string is not null, so it gets past this check. The task then applies no
            // filter for it. For example, a name of "" with a null phone matches every patron, up
            // to 500.
            if (SearchName == null && SearchPhone == null)
            {
                SearchTotal = 0;
                SearchCount = 0;
                Patrons = new List<PatronDTO>();
                return;
            }

            System.Threading.Tasks.Task.Run(() =>
            {
                // Checked again because a reset may have nulled both fields before the task
                // starts.
                if (SearchName == null && SearchPhone == null)
                {
                    return;
                }

                int patronCountLimit = 500; // Hard-coded maximum

                IQueryable<PatronDTO> query = _model.Data.Patrons.AsQueryable();

                if (!string.IsNullOrEmpty(_searchName))
                {
                    // The lambda reads _searchName when the query runs in Count and ToList, not
                    // when Where is called.
                    query = query.Where(x => x.Name != null && x.Name.ToLower().Contains(_searchName.ToLower()));
                }

                if (!string.IsNullOrEmpty(_searchPhone))
                {
                    query = query.Where(x => x.PhoneNumber != null && x.PhoneNumber.ToLower().Contains(_searchPhone.ToLower()));
                }

                // Counted before Take so the total covers every match. For example, 730 matches
                // give 500 patrons, a SearchTotal of 730 and a SearchCount of 500.
                int totalCount = query.Count();
                var patrons = query.Take(patronCountLimit).ToList(); // Take the Maximum records from query result
                // A newer search or a reset has raised _request since this search began, so this
                // result is stale and is discarded.
                if (request != _request)
                {
                    return;
                }
                Patrons = patrons;
                SearchTotal = totalCount;
                // This is the smaller of the total and the limit. For example, 120 matches give
                // 120, and 730 give 500.
                SearchCount = (totalCount < patronCountLimit) ? totalCount : patronCountLimit;

            });
        }

        #endregion //Search

        #region Patron Details Command
        public ICommand OpenPatronDetailsSliderCommand
        {
            get { return _openPatronDetailsSliderCommand ?? (_openPatronDetailsSliderCommand = new RelayCommand<PatronDTO>(patron =>
            {
                // Because Id is assigned to a Guid, this comparison is true only when no patron is
                // passed.
                if (patron?.Id == null)
                {
                    return;
                }
                Guid patronId = patron.Id;
                // The slider parameters carry the whole patron and a null parent slider. They are
                // sent with the patron's Id under the "Open Slider" message.
                JObject sliderParams = JObject.FromObject(new { patronDto = patron, parentSlider = (string)null });
                App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.PatronDetails, EntityId = patronId, SliderParams = sliderParams });
            })); }
        }
        private RelayCommand<PatronDTO> _openPatronDetailsSliderCommand;
        #endregion //Patron Details Command


    }
}
