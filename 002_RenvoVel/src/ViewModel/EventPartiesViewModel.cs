/*
 * Backs a paged, filtered and sorted grid of parties, either for one chosen event date or for all
 * upcoming nights. Every change of date, page, filter or sort leads into GetParties. GetParties
 * numbers the request and queues the fetch through the dispatcher onto a background task. It
 * writes rows and paging counters only if no newer request has started. The fields _isFutureMode,
 * _eventId and _venueEvent are shared by both modes: choosing a date clears future mode and the
 * cached event, while GetFutureParties sets future mode and clears the date.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Threading.Tasks;
using System.Windows;

using System.Windows.Input;
using System.Windows.Threading;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
  internal class EventPartiesViewModel : ValidatableViewModelBase
  {
    /// <summary>
    /// Event that the last date fetch resolved; null in future mode or until a fetch fills it in.
    /// </summary>
    private Guid? _eventId;
    private EventDTO _venueEvent;
    private List<PartyDTO> _parties;
    /// <summary>
    /// True while listing all upcoming parties; choosing a date sets it back to null rather than
    /// false, and only the value true is ever tested.
    /// </summary>
    private bool? _isFutureMode;
    private List<EmployeeDTO> _promoters;
    private List<PartyStatusDTO> _partyStatuses;
    private DateTime? _selectedDateEvent;

    // filter
    private string _filterTitle;
    private int? _filterMinimum;
    private int? _filterSpending;
    private int? _filterSize;
    private EmployeeDTO _filterPromoter;
    private int? _filterVisits;
    private PartyStatusDTO _filterStatus;
    private RelayCommand _runFilterCommand;
    //sort
    private bool? _sortTitle;
    private bool? _sortMinimum;
    private bool? _sortSpending;
    private bool? _sortSize;
    private bool? _sortReferrer;
    private bool? _sortStatus;
    private RelayCommand<string> _sortGridCommand;

    //paging
    private int _step = 12;
    /// <summary>
    /// Total matching rows reported by the server, which also sizes the page count; it starts at 0
    /// and is passed by ref into each fetch.
    /// </summary>
    private int? _count = 0;
    /// <summary>
    /// Number of the latest GetParties call; only the fetch holding this number may write results
    /// or clear IsBusy.
    /// </summary>
    private int _request;
    private int? _page = 1;
    private int? _jumpPage = 1;
    private int? _maxPage = 1;
    private int? _fromItem = 1;
    private int? _untilItem = 1;
    private RelayCommand<string> _navigationCommand;

    /// <summary>
    /// Promoter and status lists for the filter drop-downs load on a background task, so they stay
    /// null for a moment after construction. Other view models can force a refetch by sending the
    /// "Update Event Parties" message.
    /// </summary>
    public EventPartiesViewModel(KioskModel model)
    {
      _model = model;
      _model.Data.Main.Info = "";
      ConfigureValidationRules();
      Task.Factory.StartNew(() => {
        Promoters = _model.GetEmployees(EmployeeGroups.Promoter);
        PartyStatuses = _model.Data.Metadata.PartyStatuses;
      });

      App.Messenger.Register("Update Event Parties", () =>
      {
        GetParties();
      });
    }

    /// <summary>
    /// Runs when the view is shown: it reloads with the date kept in the shared model, or falls
    /// back to all upcoming parties when no date is kept.
    /// </summary>
    public override void OnAdded()
    {
      Page = 1;
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
        Task.Factory.StartNew(() => {
          // Forgets the date shown before, so that the same date as last time is fetched again.
          if (_model.Data.Events.SelectedDateEvent != null) { _selectedDateEvent = null; }
          SelectedDateEvent = (DateTime?)_model.Data.Events.SelectedDateEvent;
          if (!SelectedDateEvent.HasValue) { GetFutureParties(); }
        });
      }));
    }

    public DateTime? SelectedDateEvent {
      get {
        return _selectedDateEvent;
      }
      set {
        // Equal dates return early, which is why OnAdded clears the backing field first.
        if (_selectedDateEvent == value) { return; }
        _selectedDateEvent = value;
        RaisePropertyChanged(() => SelectedDateEvent);
        // Only a real date triggers a fetch; setting null, as GetFutureParties does, just updates
        // the binding.
        if (_selectedDateEvent.HasValue)
        {
          _isFutureMode = null;
          Page = 1;
          _eventId = null;
          _venueEvent = null;
          GetParties();
        }
      }
    }

    public List<PartyDTO> Parties { get { return _parties; } set { _parties = value; RaisePropertyChanged(() => Parties); } }

    public List<EmployeeDTO> Promoters { get { return _promoters; } set { _promoters = value; RaisePropertyChanged(() => Promoters); } }
    public List<PartyStatusDTO> PartyStatuses { get { return _partyStatuses; } set { _partyStatuses = value; RaisePropertyChanged(() => PartyStatuses); } }
    #region Pagination
    public int? Count { get { return _count; } set { _count = value; RaisePropertyChanged(() => Count); } }
    /// <summary>
    /// Keeps JumpPage in step with the current page without going through JumpPage's own setter,
    /// which would fetch again.
    /// </summary>
    public int? Page { get { return _page; } set { _page = value; RaisePropertyChanged(() => Page); _jumpPage = value; RaisePropertyChanged(() => JumpPage); } }
    public int? MaxPage { get { return _maxPage; } set { _maxPage = value; RaisePropertyChanged(() => MaxPage); } }
    public int? FromItem { get { return _fromItem; } set { _fromItem = value; RaisePropertyChanged(() => FromItem); } }
    public int? UntilItem { get { return _untilItem; } set { _untilItem = value; RaisePropertyChanged(() => UntilItem); } }
    public int? JumpPage
    {
      get { return _jumpPage; }
      set {
        // Out-of-range entries, such as 0 or a page past MaxPage, are ignored and the old page
        // stays. A valid page is fetched at once.
        if (value > 0 && value <= MaxPage) {
          Page = value;
          GetParties();
          _jumpPage = value;
          RaisePropertyChanged(() => JumpPage);
        }
      }
    }
    #endregion
    #region Filters
    public string FilterTitle { get { return _filterTitle; } set { _filterTitle = value; RaisePropertyChanged(() => _filterTitle); } }
    public int? FilterMinimum { get { return _filterMinimum; } set { _filterMinimum = value; RaisePropertyChanged(() => FilterMinimum); } }
    public int? FilterSpending { get { return _filterSpending; } set { _filterSpending = value; RaisePropertyChanged(() => FilterSpending); } }
    public int? FilterSize { get { return _filterSize; } set { _filterSize = value; RaisePropertyChanged(() => FilterSize); } }
    /// <summary>
    /// Picking a promoter or status refilters at once, while the typed filters wait for
    /// RunFilterCommand.
    /// </summary>
    public EmployeeDTO FilterPromoter { get { return _filterPromoter; } set { _filterPromoter = value; RaisePropertyChanged(() => FilterPromoter); RunFilter(); } }
    public int? FilterVisits { get { return _filterVisits; } set { _filterVisits = value; RaisePropertyChanged(() => FilterVisits); } }
    public PartyStatusDTO FilterStatus { get { return _filterStatus; } set { _filterStatus = value; RaisePropertyChanged(() => FilterStatus); RunFilter(); } }
    public ICommand RunFilterCommand => _runFilterCommand ?? (_runFilterCommand = new RelayCommand(() => {
      // A filter request is ignored while a fetch is still running.
      if (IsBusy) return;
      RunFilter();
    }));
    #endregion
    #region Sort
    public bool? SortTitle { get { return _sortTitle; } set { if (_sortTitle == value) { return; } _sortTitle = value; RaisePropertyChanged(() => SortTitle); } }
    public bool? SortMinimum { get { return _sortMinimum; } set { if (_sortMinimum == value) { return; } _sortMinimum = value; RaisePropertyChanged(() => SortMinimum); } }
    public bool? SortSpending { get { return _sortSpending; } set { if (_sortSpending == value) { return; } _sortSpending = value; RaisePropertyChanged(() => SortSpending); } }
    public bool? SortSize { get { return _sortSize; } set { if (_sortSize == value) { return; } _sortSize = value; RaisePropertyChanged(() => SortSize); } }
    public bool? SortReferrer { get { return _sortReferrer; } set { if (_sortReferrer == value) { return; } _sortReferrer = value; RaisePropertyChanged(() => SortReferrer); } }
    public bool? SortStatus { get { return _sortStatus; } set { if (_sortStatus == value) { return; } _sortStatus = value; RaisePropertyChanged(() => SortStatus); } }
    /// <summary>
    /// The parameter names the clicked column, "1" for Title through "6" for Status. Every other
    /// column's flag is cleared so GetSort sees a single sort key, and the clicked column's flag is
    /// left as bound.
    /// </summary>
    public ICommand SortGridCommand => _sortGridCommand ?? (_sortGridCommand = new RelayCommand<string>((index) => {
      if (index != "1") { SortTitle = null; }
      if (index != "2") { SortMinimum = null; }
      if (index != "3") { SortSpending = null; }
      if (index != "4") { SortSize = null; }
      if (index != "5") { SortReferrer = null; }
      if (index != "6") { SortStatus = null; }
      GetParties();
    }));
    #endregion
    #region Pagination
    /// <summary>
    /// Moves one page forward or back within 1..MaxPage; at either end the page stays put, but the
    /// current page is still fetched again.
    /// </summary>
    public ICommand NavigationCommand => _navigationCommand ?? (_navigationCommand = new RelayCommand<string>((sign) =>
        {
          if (sign == "+" && Page < MaxPage) { Page = Page + 1; }
          if (sign == "-" && Page > 1) { Page = Page - 1; }
          GetParties();
        }));
    #endregion
    #region Methods
    private void GetParties() {
      // Set on the calling thread before the work is queued, and cleared by the latest request
      // once the page and its counters have been updated (or its fetch failed).
      IsBusy = true;
      // Numbers the request: a fetch overtaken by a newer request leaves the grid to it.
      int request = ++_request;
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        Task.Factory.StartNew(() =>
        {
          try {
            // Count and event id are copied to locals because the model call writes back through
            // ref, and the fields must change only if this request is still the latest.
            int? count = _count;
            Guid? eventId = _eventId;
            List<PartyDTO> parties;
            if (_isFutureMode == true) {
              // The skip is (page - 1) * 12 rows; page 3 skips 24 and takes 12.
              parties = _model.GetFuturePartiesForGrid(ref count, GetFilters(), GetSort(), ((_page - 1) * _step), _step);
            }
            else {
              // eventId is passed by ref so the call can fill in the event it resolved for the
              // chosen date; ShowDetailsCommand later loads the event from it.
              parties = _model.GetPartiesForGrid(ref eventId, ref count, SelectedDateEvent, GetFilters(), GetSort(), ((_page - 1) * _step), _step);
            }
            // A newer request has started, so these rows are stale and dropped.
            if (request != _request) { return; }
            Parties = parties; _eventId = eventId; _count = count;
            // Ceiling division: 25 rows give (25 + 11) / 12 = 3 pages; on page 3 FromItem is 25
            // and UntilItem is min(36, 25) = 25. With no rows, MaxPage is 0 and UntilItem is 0.
            MaxPage = (_count + _step - 1) / _step; FromItem = (_page - 1) * _step + 1; UntilItem = Math.Min((FromItem + _step - 1).Value, _count.Value);
            // Count is raised by hand because _count was set directly.
            RaisePropertyChanged(() => Count);
          }
          catch (Exception e) {
            Logger.WriteMessage("EventPartiesViewModel.GetParties()", e);
            // A failed fetch leaves the previous rows and counters in place and reports the
            // failure with a toast.
            _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
          }
          finally {
            if (request == _request) { IsBusy = false; }
          }
        });
      }));
    }
    /// <summary>
    /// Setting SelectedDateEvent to null here fetches nothing, so the single GetParties call below
    /// is the only fetch.
    /// </summary>
    private void GetFutureParties() {
      _isFutureMode = true;
      Page = 1;
      // The rows span many nights, so the event of a date chosen before is dropped.
      _eventId = null;
      _venueEvent = null;
      SelectedDateEvent = null;
      GetParties();
    }
    /// <summary>
    /// Builds one filter expression of clauses joined with " and ", for example contains(Title,
    /// 'O''Neil') and Size ge 4. Single quotes in the title are doubled so they stay inside the
    /// string literal. Returns null when no filter is set.
    /// </summary>
    private string GetFilters() {
      List<string> filters = new List<string>();
      if (!string.IsNullOrEmpty(_filterTitle)) {
        filters.Add($"contains(Title, '{_filterTitle.Replace("'", "''")}')");
      }
      if (_filterMinimum.HasValue) {
        filters.Add($"MinimumSpending ge {_filterMinimum}");
      }
      if (_filterSpending.HasValue) {
        filters.Add($"Spending ge {_filterSpending}");
      }
      if (_filterSize.HasValue) {
        filters.Add($"Size ge {_filterSize}");
      }
      if (_filterPromoter != null) {
        filters.Add($"ReferredById eq {_filterPromoter.Id}");
      }
      if (_filterVisits.HasValue) {
        filters.Add($"Visits ge {_filterVisits}");
      }
      if (_filterStatus != null) {
        filters.Add($"PartyStatusId eq {_filterStatus.Id}");
      }
      return filters.Count == 0 ? null : string.Join(" and ", filters);
    }
    /// <summary>
    /// Only the first non-null flag in column order counts; true sorts descending, false ascending,
    /// and all null means no sort.
    /// </summary>
    private string GetSort() {
      if (SortTitle != null) { return "Title" + (SortTitle == true ? " desc" : ""); }
      if (SortMinimum != null) { return "MinimumSpending" + (SortMinimum == true ? " desc" : ""); }
      if (SortSpending != null) { return "Spending" + (SortSpending == true ? " desc" : ""); }
      if (SortSize != null) { return "Size" + (SortSize == true ? " desc" : ""); }
      if (SortReferrer != null) { return "ReferredByName" + (SortReferrer == true ? " desc" : ""); }
      if (SortStatus != null) { return "PartyStatusId" + (SortStatus == true ? " desc" : ""); }
      return null;
    }
    /// <summary>
    /// Resets to the first page because the filtered result may have fewer pages than the current
    /// page number.
    /// </summary>
    private void RunFilter() {
      Page = 1;
      GetParties();
    }
    #endregion

    #region Cross ViewModel Communication
    public ICommand PartyInfoCommand => _partyInfoCommand ?? (_partyInfoCommand = new RelayCommand<PartyDTO>((party) =>
    {
    }));
    public ICommand FuturePartiesCommand => _futurePartiesCommand ?? (_futurePartiesCommand = new RelayCommand(() =>
    {
      GetFutureParties();
    }));
    private RelayCommand<PartyDTO> _partyInfoCommand;
    private RelayCommand _futurePartiesCommand;
    private RelayCommand<PartyDTO> _showDetailsCommand;
    /// <summary>
    /// Opens the party details slider with the party id and its parent event. A null party gives a
    /// null id and uses the cached event, if any.
    /// </summary>
    public ICommand ShowDetailsCommand => _showDetailsCommand ?? (_showDetailsCommand = new RelayCommand<PartyDTO>((party) =>
    {
      Guid? partyId = party?.Id;
      //parent Event
      if (_venueEvent == null && _eventId.HasValue)
      {
        // The event is loaded once per date and cached; choosing a date or switching to future
        // mode clears the cache.
        _venueEvent = _model.GetEvent(_eventId.Value);
      }
      // A row of all upcoming parties belongs to its own night; the row carries no event id, so
      // the event is found through the party.
      var venueEvent = _isFutureMode == true && party != null ? _model.GetEvent(_model.GetParty(party.Id).EventId.Value) : _venueEvent;
      //passed slider params
      var SliderParams = JObject.FromObject(new { VenueEvent = venueEvent });
      App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.PartyDetails, EntityId = partyId, SliderParams = SliderParams });
    }));
    #endregion
    #region Validation
    /// <summary>
    /// Runs all validation rules and shows their combined message as a failure toast when any rule
    /// fails.
    /// </summary>
    private bool IsValid { get { var result = Validator.ValidateAll(); if (!result.IsValid) { _model.AddToast(result.ToString(), ToastsTypes.FailToast); return false; } else { return true; } } }
    private void ConfigureValidationRules()
    {
    }
    #endregion
  }
}
