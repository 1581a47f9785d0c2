/*
 * Runs the slider that creates or edits a patron. Bound properties read and write a working
 * PatronDTO, and a second copy taken at load time lets closing and saving detect unsaved edits.
 * Init must be called for each patron before the form is used: it loads the data, resets paging,
 * appends a trailing placeholder note and clears validation results. Saving first validates and
 * copies the form's selections and notes into the DTO. A background worker then either hands the
 * patron to a wizard through the messenger, or posts or puts it and sends each changed note to the
 * server. Account history is shown eight rows per page, newest first, by GetGridData, which
 * NavigationCommand and JumpPage drive.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class PatronDetailsViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Working copy that most bound properties read and write directly; Init replaces it, so
        /// properties never cache values of their own.
        /// </summary>
        private PatronDTO patron;
        /// <summary>
        /// Snapshot used to detect edits on close and save, and as the baseline for ToServerModel
        /// and the note diff. For an existing patron it is filled by SerializerHelper.Map; for a
        /// new patron it stays an empty PatronDTO.
        /// </summary>
        private PatronDTO orgPatron;
        /// <summary>
        /// Page size of the account history grid, shared by the Skip/Take slice and the MaxPage,
        /// FromItem and UntilItem arithmetic in GetGridData.
        /// </summary>
        private int _step = 8;
        /// <summary>
        /// Non-null only when Init received a Wizard value; SavePatron then sends the patron to the
        /// wizard through the messenger instead of calling the server.
        /// </summary>
        private string _wizard;
        /* worker */
        private BackgroundWorker _workerSavePatron = null;
        /// <summary>
        /// Created on first use; its DoWork runs SavePatron off the calling thread, and its IsBusy
        /// flag lets SavePatronCommand ignore a second click while a save is running.
        /// </summary>
        private BackgroundWorker WorkerSavePatron
        {
            get
            {
                if (_workerSavePatron == null)
                {
                    _workerSavePatron = new BackgroundWorker();
                    _workerSavePatron.DoWork += (sender, args) => SavePatron();
                }
                return _workerSavePatron;
            }
        }
        /// <summary>
        /// Copies the metadata lists once and registers validation rules. A blank PatronDTO is
        /// assigned so bound getters have something to read before Init loads a real patron.
        /// </summary>
        public PatronDetailsViewModel(KioskModel model)
        {
            _model = model;
            Genders = _model.Data.Metadata.Genders;
            MemberStatuses = _model.Data.Metadata.MemberStatuses;
            PatronStatuses = _model.Data.Metadata.PatronStatuses;
            ConfigureValidationRules();
            patron = new PatronDTO();
        }
        /// <summary>
        /// Plain auto-property with no change notification, so RaiseProperties raises Header
        /// explicitly after Init sets it.
        /// </summary>
        public string Header { get; set; }
        private string _picture;
        public string Picture
        {
            get { return _picture; }
            set
            {
                _picture = value;
                RaisePropertyChanged(() => Picture);
            }
        }
        public string Name
        {
            get { return patron.Name; }
            set
            {
                patron.Name = value;
                RaisePropertyChanged(() => Name);
                // Name is the only field with a rule, and it is re-validated on every set. Init
                // assigns Name for wizard input, so Init ends with Validator.Reset to clear those
                // results.
                Validator.Validate(() => Name);
            }
        }
        public string NickName
        {
            get { return patron.NickName; }
            set
            {
                patron.NickName = value;
                RaisePropertyChanged(() => NickName);
            }
        }
        public long? Gender
        {
            get { return patron.Gender; }
            set
            {
                // The view binds a long? while the DTO stores int?, so the value is narrowed by an
                // explicit cast here and in SelectedPatronStatus.
                patron.Gender = (int?)value;
                RaisePropertyChanged(() => Gender);
            }
        }
        public string PhoneNumber
        {
            get { return patron.PhoneNumber; }
            set
            {
                patron.PhoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
            }
        }
        public string Email
        {
            get { return patron.Email; }
            set
            {
                patron.Email = value;
                RaisePropertyChanged(() => Email);
            }
        }
        public double? Credit
        {
            get { return patron.Credit; }
            set
            {
                patron.Credit = value;
                RaisePropertyChanged(() => Credit);
            }
        }
        /// <summary>
        /// Unlike most properties this one is held outside the DTO. IsValid copies its Id into
        /// patron.MemberStatusId, and RaiseProperties re-selects it from MemberStatuses after each
        /// load.
        /// </summary>
        private MetadataBaseDTO _selectedMemberStatus;
        public MetadataBaseDTO SelectedMemberStatus
        {
            get { return _selectedMemberStatus; }
            set
            {
                _selectedMemberStatus = value;
                RaisePropertyChanged(() => SelectedMemberStatus);
            }
        }
        public long? SelectedPatronStatus
        {
            get { return patron.PatronStatusId; }
            set
            {
                patron.PatronStatusId = (int?)value;
                RaisePropertyChanged(() => SelectedPatronStatus);
            }
        }
        private List<EmployeeDTO> _promoters;
        public List<EmployeeDTO> Promoters
        {
            get { return _promoters; }
            set
            {
                _promoters = value;
                RaisePropertyChanged(() => Promoters);
            }
        }
        public EmployeeDTO Promoter
        {
            get { return patron.Promoter; }
            set
            {
                patron.Promoter = value;
                RaisePropertyChanged(() => Promoter);
            }
        }
        public int? Rank
        {
            get { return patron.Rank; }
            set
            {
                patron.Rank = value;
                RaisePropertyChanged(() => Rank);
            }
        }
        public DateTime? DateOfBirth
        {
            // Only the date part is exposed, so the time and offset stored in the DTO never reach
            // the view.
            get { return patron.DateOfBirth.HasValue ? patron.DateOfBirth.Value.Date : (DateTime?)null; }
            set
            {
                // The picked date is stored with a zero offset.
                patron.DateOfBirth = value.HasValue ? new DateTimeOffset(value.Value, new TimeSpan()) : (DateTimeOffset?)null;
                RaisePropertyChanged(() => DateOfBirth);
                // Age is computed from DateOfBirth and has no setter, so it is refreshed here
                // whenever the date changes.
                RaisePropertyChanged(() => Age);
            }
        }
        /// <summary>
        /// Completed years between DateOfBirth and today. Results outside 1 to 149 come back as
        /// null, so a child under one year shows no age.
        /// </summary>
        public int? Age
        {
            get
            {
                if (patron.DateOfBirth.HasValue)
                {
                    var dobDateTime = patron.DateOfBirth.Value.DateTime;
                    var age = DateTime.Today.Year - dobDateTime.Year;
                    // Subtracting years alone counts a birthday not yet reached this year. When
                    // today is before the date of birth plus that many years, one year is taken
                    // off: a year difference of 30 with the birthday still ahead gives 29.
                    if (DateTime.Today < dobDateTime.AddYears(age))
                        age--;
                    if (age > 0 && age < 150)
                        return age;
                    else
                        return null;
                }
                return null;
            }
        }
        public string Comments
        {
            get { return patron.Comments; }
            set
            {
                patron.Comments = value;
                RaisePropertyChanged(() => Comments);
            }
        }
        public string Facebook
        {
            get { return patron.Facebook; }
            set
            {
                patron.Facebook = value;
                RaisePropertyChanged(() => Facebook);
            }
        }
        public string GooglePlus
        {
            get { return patron.GooglePlus; }
            set
            {
                patron.GooglePlus = value;
                RaisePropertyChanged(() => GooglePlus);
            }
        }
        public string Twitter
        {
            get { return patron.Twitter; }
            set
            {
                patron.Twitter = value;
                RaisePropertyChanged(() => Twitter);
            }
        }
        public string Instagram
        {
            get { return patron.Instagram; }
            set
            {
                patron.Instagram = value;
                RaisePropertyChanged(() => Instagram);
            }
        }
        /// <summary>
        /// Street is the view-side name of the DTO's Address field.
        /// </summary>
        public string Street
        {
            get { return patron.Address; }
            set
            {
                patron.Address = value;
                RaisePropertyChanged(() => Street);
            }
        }
        public string City
        {
            get { return patron.City; }
            set
            {
                patron.City = value;
                RaisePropertyChanged(() => City);
            }
        }
        public string State
        {
            get { return patron.State; }
            set
            {
                patron.State = value;
                RaisePropertyChanged(() => State);
            }
        }
        public string ZipCode
        {
            get { return patron.ZipCode; }
            set
            {
                patron.ZipCode = value;
                RaisePropertyChanged(() => ZipCode);
            }
        }
        /// <summary>
        /// Holds the patron's notes followed by one placeholder entry flagged IsLast, which
        /// AddNewNote appends. The placeholder is never saved; IsValid and SavePatron filter it
        /// out.
        /// </summary>
        private ObservableCollection<PatronNoteDTO> _patronNotes;
        public ObservableCollection<PatronNoteDTO> PatronNotes
        {
            get { return _patronNotes; }
            set
            {
                _patronNotes = value;
                RaisePropertyChanged(() => PatronNotes);
            }
        }
        /// <summary>
        /// Only the current page of history, rebuilt by GetGridData; the full list stays in
        /// patron.AccountHistory.
        /// </summary>
        private List<PatronAccountHistoryDTO> _accountHistory;
        public List<PatronAccountHistoryDTO> AccountHistory
        {
            get { return _accountHistory; }
            set
            {
                _accountHistory = value;
                RaisePropertyChanged(() => AccountHistory);
            }
        }
        public PatronSummaryDTO Summary
        {
            get { return patron.Summary; }
            set
            {
                patron.Summary = value;
                RaisePropertyChanged(() => Summary);
            }
        }
        public List<MetadataBaseDTO> Genders { get; set; }
        public List<MetadataBaseDTO> MemberStatuses { get; set; }
        public List<MetadataBaseDTO> PatronStatuses { get; set; }
        /// <summary>
        /// Starts null, is set to 0 at the top of Init, and then to a PatronSliderMode value that
        /// tells the view and ShowPartyDetailsCommand which flow opened the slider.
        /// </summary>
        private int? _sliderMode = null;
        public int? SliderMode
        {
            get { return _sliderMode; }
            set
            {
                _sliderMode = value;
                RaisePropertyChanged(() => SliderMode);
            }
        }
        private int? _count = 0;
        public int? Count
        {
            get { return _count; }
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }
        private int? _page = 1;
        public int? Page
        {
            get { return _page; }
            set
            {
                _page = value;
                RaisePropertyChanged(() => Page);
                // The backing field is written directly so the mirror stays in step without
                // running the JumpPage setter, which would fetch the grid again.
                _jumpPage = value;
                RaisePropertyChanged(() => JumpPage);
            }
        }
        private int? _maxPage = 1;
        public int? MaxPage
        {
            get { return _maxPage; }
            set
            {
                _maxPage = value;
                RaisePropertyChanged(() => MaxPage);
            }
        }
        private int? _fromItem = 1;
        public int? FromItem
        {
            get { return _fromItem; }
            set
            {
                _fromItem = value;
                RaisePropertyChanged(() => FromItem);
            }
        }
        private int? _untilItem = 1;
        public int? UntilItem
        {
            get { return _untilItem; }
            set
            {
                _untilItem = value;
                RaisePropertyChanged(() => UntilItem);
            }
        }
        /// <summary>
        /// Entering a page number jumps there only when it is between 1 and MaxPage. A null or
        /// out-of-range value is dropped without changing the stored value.
        /// </summary>
        private int? _jumpPage = 1;
        public int? JumpPage
        {
            get { return _jumpPage; }
            set
            {
                if (value > 0 && value <= MaxPage)
                {
                    Page = value;
                    // Page has already moved _page, which GetGridData reads when its work runs.
                    GetGridData();
                    _jumpPage = value;
                    RaisePropertyChanged(() => JumpPage);
                }
            }
        }
        /// <summary>
        /// The work is first queued on the UI dispatcher and then started as a task, so it runs
        /// after the current call returns and reads _page and _count at that moment. Count is set
        /// before MaxPage and UntilItem because both read _count. FromItem is set before UntilItem,
        /// which reads _fromItem.
        /// </summary>
        private void GetGridData()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Count = patron.AccountHistory.Count();
                    // Sorting before slicing keeps page 1 as the newest entries.
                    var newestFirst = patron.AccountHistory.OrderByDescending(x=> x.HistoryDateTime);
                    // Rows before the current page are skipped: page 3 with step 8 skips 16 rows
                    // and takes up to 8. The ?? 0 fallback covers a null _page.
                    AccountHistory = newestFirst.Skip((_page - 1) * _step ?? 0).Take(_step).ToList<PatronAccountHistoryDTO>();
                    // Rounds up by adding step minus one before integer division: 20 rows give (20
                    // + 7) / 8 = 3 pages, 16 rows give 2, and 0 rows give 0.
                    MaxPage = (_count + (_step - 1)) / _step;
                    // First row number on the page, counted from 1: page 2 gives 9.
                    FromItem = ((_page - 1) * _step) + 1;
                    // The last row number is capped by the total, so page 3 of 20 rows shows 17 to
                    // 20. With no rows this gives 0, below FromItem's 1.
                    UntilItem = Math.Min((int)(_fromItem + _step - 1), (int)_count);
                });
            }));
        }
        /// <summary>
        /// Prepares the slider for one patron. With no id a new patron is started, prefilled from
        /// sliderParams when those carry a Name. With an id the patron comes from
        /// sliderParams.PatronData when present (wizard flow), otherwise from the model. All state
        /// is reset first so a reused instance carries nothing over.
        /// </summary>
        public void Init(Guid? patronId = null, dynamic sliderParams = null)
        {
            // Everything left from the previous patron is cleared before branching; orgPatron
            // stays empty for new patrons, so any entered value counts as a change on close.
            SliderMode = 0;
            patron = new PatronDTO();
            orgPatron = new PatronDTO();
            AccountHistory = new List<PatronAccountHistoryDTO>();
            _wizard = null;
            if (patronId == null)
            {
                Header = ResourcesHelper.Get("Dict_NewPatron");
                patron.IsNew = true;
                // The wizard fields are read only when a Name is supplied. Otherwise _wizard stays
                // null and the slider opens as a plain New form.
                if (sliderParams != null && sliderParams.Name != null)
                {
                    Name = (string)sliderParams.Name;
                    PhoneNumber = (string)sliderParams.PhoneNumber;
                    _wizard = (string)sliderParams.Wizard;
                }
                SliderMode = (_wizard == null) ? (int?)PatronSliderMode.New : (int?)PatronSliderMode.NewWizard;
            }
            else
            {
                Header = ResourcesHelper.Get("Dict_EditDetails");
                if (sliderParams != null)
                {
                    if (sliderParams.PatronData != null)
                    {
                        // The wizard passes the patron as JSON; it is deserialized with the
                        // serializer exposed by a fresh PatronDTO rather than fetched from the
                        // server.
                        patron = ((JObject)sliderParams.PatronData).ToObject<PatronDTO>(patron.jsonSerializer);
                        _wizard = (string)sliderParams.Wizard;
                        SliderMode = (int?)PatronSliderMode.Wizard;
                    }
                    else
                    {
                        patron = _model.GetPatron(patronId.Value);
                        SliderMode = (int?)PatronSliderMode.Normal;
                    }
                }
                else
                {
                    patron = _model.GetPatron(patronId.Value);
                    SliderMode = (int?)PatronSliderMode.Normal;
                }
                // The fetch is queued, so it reads Page only after RaiseProperties below has reset
                // it to 1.
                GetGridData();
                // Takes the snapshot after loading and before any edit, so later comparisons see
                // only user changes.
                SerializerHelper.Map(patron, orgPatron);
            }
            RaiseProperties();
            // Queued on the dispatcher, so the placeholder is added after RaiseProperties has
            // built the PatronNotes collection.
            AddNewNote();
            SetPicture();
            /* reset all rules results */
            Validator.Reset();
            IsBusy = false;
        }
        /// <summary>
        /// Announces every DTO-backed property at once, because replacing the patron object changes
        /// them all without running their setters. It also rebuilds the notes collection from the
        /// DTO, re-selects the member status by id and returns the grid to page 1.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged(() => Header);
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => NickName);
            RaisePropertyChanged(() => Gender);
            RaisePropertyChanged(() => PhoneNumber);
            RaisePropertyChanged(() => Email);
            RaisePropertyChanged(() => Credit);
            RaisePropertyChanged(() => SelectedPatronStatus);
            RaisePropertyChanged(() => Promoter);
            RaisePropertyChanged(() => DateOfBirth);
            RaisePropertyChanged(() => Age);
            RaisePropertyChanged(() => Comments);
            RaisePropertyChanged(() => Facebook);
            RaisePropertyChanged(() => GooglePlus);
            RaisePropertyChanged(() => Twitter);
            RaisePropertyChanged(() => Instagram);
            RaisePropertyChanged(() => Street);
            RaisePropertyChanged(() => City);
            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => ZipCode);
            RaisePropertyChanged(() => Rank);
            RaisePropertyChanged(() => Summary);
            PatronNotes = new ObservableCollection<PatronNoteDTO>(patron.PatronNotes);
            // Null when the DTO's MemberStatusId matches no metadata entry; IsValid then writes
            // back a null id.
            SelectedMemberStatus = MemberStatuses.FirstOrDefault(x => x.Id == patron.MemberStatusId);
            Page = 1;
        }

        private RelayCommand<String> _navigationCommand;
        public ICommand NavigationCommand
        {
            get
            {
                // "+" moves forward only while Page is below MaxPage, and "-" moves back only
                // while Page is above 1. The grid is always reloaded, even when the page did not
                // change or the sign is neither.
                return _navigationCommand ?? (_navigationCommand = new RelayCommand<String>((String sign) =>
                {
                    if (sign == "+")
                    {
                        /* has Max Page */
                        if (Page < MaxPage)
                        {
                            Page = Page + 1;
                        }
                    }
                    if (sign == "-")
                    {
                        if (Page > 1)
                        {
                            Page = Page - 1;
                        }
                    }
                    GetGridData();
                }));
            }
        }
        /// <summary>
        /// Closes directly only when the form is valid and the patron equals the snapshot.
        /// Otherwise the user is asked whether to discard. IsValid(false) runs first so the form's
        /// selections and notes are copied into the DTO without a toast.
        /// </summary>
        public override void OnClosing()
        {
            // When validation fails the comparison is skipped, and an invalid form always triggers
            // the prompt.
            if (!IsValid(false) || !EqualityHelper.PatronEqualityComparer.Instance.Equals(patron, orgPatron))
            {
                DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_DiscardChanges"), DiscardChanges);
            }
            else
            {
                _model.CloseSlider();
            }
        }
        /// <summary>
        /// Callback for the discard prompt: the slider closes only on a non-null, positive answer;
        /// anything else leaves it open with the edits intact.
        /// </summary>
        private void DiscardChanges(DialogDTO obj)
        {
            if (obj != null && obj.Result)
            {
                _model.CloseSlider();
            }
        }
        private void AddNewNote()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // The placeholder marks the end of the list; AddNoteCommand inserts new notes just
                // before it.
                PatronNotes.Add(new PatronNoteDTO { IsLast = true });
            }));
        }
        private RelayCommand _addNoteCommand;
        public ICommand AddNoteCommand
        {
            get
            {
                return _addNoteCommand ?? (_addNoteCommand = new RelayCommand(() =>
                {
                    // Up to six entries whose IsDeleted is not true are allowed; notes already
                    // flagged deleted free a slot.
                    if (PatronNotes.Count(x=> x.IsDeleted != true) == 6)
                    {
                        return;
                    }
                    // Inserting at Count - 1 keeps the placeholder last. The note gets a
                    // client-side Guid and IsNew so SavePatron posts it rather than updating it.
                    PatronNotes.Insert(PatronNotes.Count - 1, new PatronNoteDTO { Id = Guid.NewGuid(), TimeStamp = DateTimeOffset.Now, IsNew = true });
                }));
            }
        }
        private RelayCommand<PatronNoteDTO> _deleteNoteCommand;
        public ICommand DeleteNoteCommand
        {
            get
            {
                return _deleteNoteCommand ?? (_deleteNoteCommand = new RelayCommand<PatronNoteDTO>((note) =>
                {
                    // A note not yet on the server is just dropped from the list. A stored note is
                    // only flagged, so SavePatron can issue the matching delete call.
                    if (note.IsNew == true)
                    {
                        PatronNotes.Remove(note);
                    }
                    else
                    {
                        note.IsDeleted = true;
                    }
                }));
            }
        }
        private RelayCommand _savePatronCommand;
        public ICommand SavePatronCommand
        {
            get
            {
                return _savePatronCommand ?? (_savePatronCommand = new RelayCommand(() =>
                {
                    // IsValid must run before the comparison: it copies member status, notes,
                    // phone number and gender into the DTO, and without that those edits would not
                    // count as changes.
                    if (IsValid())
                    {
                        if (!EqualityHelper.PatronEqualityComparer.Instance.Equals(patron, orgPatron))
                        {
                            // Ignores the command while a save is in progress. IsBusy is set
                            // before starting and is cleared in SavePatron's finally block.
                            if (!WorkerSavePatron.IsBusy)
                            {
                                IsBusy = true;
                                WorkerSavePatron.RunWorkerAsync();
                            }
                        }
                        else
                        {
                            _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                        }
                    }
                }));
            }
        }
        /// <summary>
        /// Runs on the worker thread. On success the slider is closed through the UI dispatcher
        /// with "Update Patrons". Any exception is logged and reported as a failure toast, leaving
        /// the slider open so the user can retry.
        /// </summary>
        private void SavePatron()
        {
            try
            {
                if (_wizard != null)
                {
                    App.Messenger.NotifyColleagues("Live Slider", new LiveWizardDTO
                    {
                        Type = _wizard,
                        Value = patron
                    });
                }
                else
                {
                    Guid? id = null;
                    // The payload is built against the snapshot, so the server model can be
                    // derived from the differences between the two copies.
                    var serverModel = patron.ToServerModel(orgPatron);
                    if (patron.IsNew == true)
                    {
                        dynamic pres = _model.PostPatron(serverModel);
                        // A new patron's id is taken from the post response, because the note
                        // calls below need the server id.
                        id = pres.Id;
                    }
                    else
                    {
                        _model.PutPatron(patron.Id, serverModel);
                        id = patron.Id;
                    }
                    // Sends only notes that differ from the snapshot under the notes comparer,
                    // skipping the placeholder. Except also drops duplicates, so each differing
                    // note is sent at most once.
                    foreach (var comment in PatronNotes.Where(x => x.IsLast != true).Except(orgPatron.PatronNotes, EqualityHelper.PatronNotesEqualityComparer.Instance))
                    {
                        // Only text, order and pinned state go into the body; the note id travels
                        // in the call's arguments.
                        JObject noteJson = JObject.FromObject(new { comment.Text, comment.Order, comment.IsPinned });
                        // IsNew is tested first, so new notes are always posted. DeleteNoteCommand
                        // removes new notes outright, so a new note never reaches the delete
                        // branch.
                        if (comment.IsNew == true)
                        {
                            _model.PostPatronNote(id.Value, noteJson);
                        }
                        else if (comment.IsDeleted == true)
                        {
                            _model.DeletePatronNote(id.Value, comment.Id);
                        }
                        else
                        {
                            _model.PutPatronNote(id.Value, comment.Id, noteJson);
                        }
                    }
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    _model.CloseSlider("Update Patrons");
                }));
            }
            catch (Exception e)
            {
                // Errors from the wizard message, the patron call or any note call all land here.
                // Notes sent before the failure stay sent.
                Logger.WriteMessage("PatronDetailsViewModel.SavePatron()", e);
                _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
            }
            finally
            {
                // Runs on success and failure alike, re-enabling the form and letting
                // SavePatronCommand start another save.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Validates every rule and, only when all pass, copies view-held state into the DTO.
        /// Callers rely on that copy before comparing or saving. showMsg false suppresses the
        /// failure toast.
        /// </summary>
        private bool IsValid(bool showMsg = true)
        {
            /* Validate all properties */
            ValidationResult validationResult = Validator.ValidateAll();
            if (!validationResult.IsValid)
            {
                if (showMsg)
                {
                    _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                }
                return false;
            }
            patron.MemberStatusId = (int?)SelectedMemberStatus?.Id;
            // The placeholder entry is excluded so it is neither compared nor saved.
            patron.PatronNotes = PatronNotes != null ? PatronNotes.Where(x => x.IsLast != true).ToList() : null;
            // A cleared phone box is stored as null rather than an empty string.
            if (patron.PhoneNumber == string.Empty)
            {
                patron.PhoneNumber = null;
            }
            // Resolves the full gender entry from its id; no match leaves null.
            patron.GenderDTO = Genders.FirstOrDefault(x => x.Id == patron.Gender);
            return true;
        }
        /// <summary>
        /// Name is the only field with a rule; it is checked on every Name set and in IsValid's
        /// ValidateAll.
        /// </summary>
        private void ConfigureValidationRules()
        {
            Validator.AddRequiredRule(() => Name, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Name")));
        }
        /// <summary>
        /// Reloads the full history from the model by patron id and rebuilds the current grid page
        /// from it.
        /// </summary>
        private void GetAccountHistory()
        {
            patron.AccountHistory = _model.GetPatronAccountHistory(patron.Id);
            GetGridData();
        }
        /// <summary>
        /// A stored picture is fetched at 140 by 140. With none, one of two fixed literals is
        /// assigned, picked by whether Gender equals GenderTypes.Female.
        /// </summary>
        private void SetPicture()
        {
            if (patron.Picture != null)
            {
                Picture = _model.GetImageFromStorage("patronsimages", patron.Picture, 140, 140);
            }
            else if(patron.Gender == GenderTypes.Female)
            {
                Picture = "iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6N0E1REM2OEU3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6N0E1REM2OEY3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo3QTVEQzY4QzdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo3QTVEQzY4RDdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PhuLh7QAAAl8SURBVHja3FxbbFTXFd0ev8cz2Iwf2MRPSIIdhCFQEhJSJaQkNBASKY9WylPK4ysRX5FStT99SJH60Y+0Ur7SRlWbfqRpUWgKKnkghUIwOAkGB4MJfj/w2B6PZ8YzHttjd687Z5zxYOM759w7c6dbWjLInnPPXXPOPmvvc/bJev7dMUqD2Rk/YDQxbmc0MqoZDkaJ+AkLMLzi5wDjMqNT/DzHCKa64zkpfNZdjEcYexi7GPk6PuMSgDUz9sf9Lsw4wzjBOMY4+/9AWC3jRcYzYhQZaSD8foFfilH3N8afGX1mvZDNpHa3MT5gdDN+bQJZy1mjeFa3ePadmUAYiPqY8TXjaRO/kNXeCc/+SvTlTisSBkf9tnDEBxhZlH7LEn05K/pWYhXCnmJcYhxK8SKSjJ8+JPr4VDoJK2S8y/g7o4qsb1Wir38UfU/pKlnPOCx8lpLNTk/RlHeEgl43hQITNBsKUGRuhuYjc5Sdm0+5eYVky8mlHP5Z4Cgme3EFFbmqyGbLln3kS4ztjCfEAmE6YdBTHzEqpUkKB8k7fI28Iz007fes+HeR2bCGmPlGRaeZyPKGZiqrYd2bJeUu8UV/yXgsWf2WLGEQnUfilHhSNj3lpdHuizTJRC0szEuPyjkmcbjzHIX841Sz+YeyzaxjfCZIO2EGYQ8y/iXCmqQM0wsv6Bm6SsyUYU7JO9zFUzOH1jfu4oEmNdIcQno8qpc0vU7/bjENpcjq+eYT8gx2GkpWzNBuf/sXtDAvPWLtYtbcbRRhDWJkSU3DgUun2Km7TV3+MMV72z7XvhxJc4h33KBKGNj/J6NcphfurjbtZVJh/vFBjTSFkYZ3/Mdqs2g1wt6WlQ6+0T4a6TqfUqEV8AzTyLVvVEO738sS9iTjFZmnYvXqbz+ZFnU61n9J03YK9rJ496QIQw7qHZmnLbBj7794UsWfKBmmpLu7TbWZd+j7PJwuwn7LqJBb6r+jcHAyrTGQZ/Aq+dxKKbEKwYEuwraL8EFqdI32tFsicBzoOEUzQb9KE+Bghx7C3pINyidYmIaDPksQFpmdod4LJ1RcAzj41WqE3cfYJ+c7IpqMsJJNczCvuPjsT1QJiYS9IdvyBAfTCKqtZpA34/0dsh9HvPWLlQiDyj0otzSx7+ptJ6saRj5mgKQ9IaKdGwh7RdZ3QWUrOlhTDdkN39iAii97NZEwDL1nZFtUGPIps8nr3Soff1ZwtEgYIvU6mZZmQn4eYUOWJ8zPI2w+Miv7ceyv7oon7IBsS+GpScoEm2cf5h8bVGniQDxh+2RbQf49U8wv78dgD8cIcwh1L/fNRSIZQ1jQp3TwBhw5QNhOhvQWDHxYpthcOKTycXC0E4Q1q7QSnvJmDGHYqlO0ZhDWpNKCFdX9Sramola1iSYQVq8W5IYzhrCy2ibVJhpsQmPIL9dpShTqtQLHWsqyZWs75QZMyRoQ5lJpQWHTISWWb19D1U33ajrMAPfhAmF2lRay5M84pMQCE9epuLKBSio3kG+0X7U5OwhzqrRQvK7O0oTBx4Z841R1+05V4QpzgjAlqV5SudHyzh7bbzl5BZRfVKzcFghTUp6FThdPS5ulCZsLR7fdnKW3KEdXeNOAmg+zUaHDZWnCsrJzFldM1egKhCnvWjjLayxNWOwMGqalonlAmHIyy3XLbWTLzrEsYTgMMz9vSJJgAIT1GBGjgTQrWV6hI04rRihgTJKzC4QZkl92lFZbirDS6qW1FDgYo5BxjVkHCLtgRAeLSiosI2ILHCXageJ4mwn6qOf856pNXwBhKEZQnuDwYfbiMksQ5nBVacp+zZLFKItqNt+npIHBVUxWfG1ER60SVzrLajS5U7vlgcWUDqaj4t4pDp4FYorzuGoncSbMCgK2omGrNsJiGrGueQ9V3rqdcguKyDPQqbJpczym9GH/Vh1ZUxNuqt+2lwrXlKYvM8Ghz7qNNx6YLK/fQpt2P6lN0b72L2RTUh/HE4ZCTekDVehAWU2j5sfKau9YVnbgWDgqOsxO5ayo9vn5NVvuJ6drPXV/9Z9k8/t9gqNFwnAe/H3Zjmbn5mkVGTgfNt7XkdhTqtv6AE+LHVRR32wqYYlSYjnSKm/bQVWb7tJkBo6s68wYvy84WlLYgEKrN0m2YIvJGrp8RttFsrPEiMxMU5j/jZdAfRCg+TrfGE26ew0nq6RqI2vB9br+1l5crmFBSyqGohnZlSOVecENUQI5XRQ9qy6XEeBvqrS2iTbsfESbGpiaBUUlmsNdsjabsPEL31TddI9E4iBbiwhWCesOC25uIAz2O/nwqEAjKN9erCXrcFqmbuuDSzqDs6fITRm7KjZrK6FJohnT8K0lejPhD06qSgwclcRJmeo7di/Gc7Fao8GO0wbHi06q2LBNtqJNjx1N1KjLjcWfM/bK+jIsAK7qTYv/h78a7myl2emA4W+zdv1G2aIsXYs/RW8roNUIQ3H5n0iyqGFRyPrGaehKCwUnR81T9OYG/OCgVQ9hsJ9RtI4w6bP6UPyegSvkGfrOlOq1lVI4BptbcEB6CRtnvEbRGumbGk7EjPV+S3MzIZoOeFO6E46koEn5kdcEB7oJg31I0YLyl5f7JbKYY32XyGeCptJr19k3YkXOyS80stn3xLtTsoTBcH0BqiEWAzQcAB65dl4ToOk270g3y5d+KqvbTI61VVocq5gqR/nd6zeVT6vNOIpWdp3hKVc+2PGlEbvHxk5Lliw4Vu6mNk0LNmzfpyUQJWxUvOtNzxPokQ5d/rGBg1fPHJmyGlk3RBscjnW1HtN8apK5OWxcHoxX9CqEwVq4M1g1Q2RxQ+g1fLWVrpw+rEUWOm4vCApF0KKn/WTEKRLiqL4PUAYYhDIii8v//fBmejAgRpbuZH+yah4N/4gxQhliyHuN91+ma+eOJhbSu8W7JLUzIhP+4CaRe8SKklEGHzzacxH/RNndLpK41U42CY86lN0ifMgo4wXhPRbY95LEvTsqhMWcJUTtTxjDGcDVdcZPKVppK30U0YhtHoRPSOT/AS7Dim5M9A0ngj9QbcyofTGviApw89MnFiLrU9GnQ6KPZBXCYobNTtTkYIv5iMgppVz8i2ejDw+JPhlmZp1ROsV4nKIlhS8wnqPoBbdmGi7E/SvjL2TAiaRUExYzpDJ+I4CazB9T9FotLOl5im1jNyX+4tuWVAzfVJ6CaxHA1QZ24Vsa6furlTEasW3uFL+fFUp8QsR6iVcrn6U0XK38PwEGAPg2QWX75YlYAAAAAElFTkSuQmCC";
            }
            else
            {
                Picture = "iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6OUEyMTU4MUY3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6OUEyMTU4MjA3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo5QTIxNTgxRDdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo5QTIxNTgxRTdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PvwRb1UAAAgCSURBVHja3FxZbJRVFD7TTqftdNpOd0hpoRgINZFF2YwkBtxBNCpqglsC+AThyQejL4oJiQ8+IAlPqDGKD7gFRQ2LEEWQFlkLVCp0b4GZlu7Tfer5Zm7LMJZ2Zv5z//nrSb5Mmpmee+/333vuOee/59pe291CcRAnYzGjlDGXMY8xg+FiuNUnpJvRrj4bGX8zqtTnKYbP7I7bTWxrKeMpxkrGckZyBP+TrQCZz1gd8l0/4yTjKOMXRrkZg7BpnmHFjDcY69Us0imYdV8xPmfU62okQZPehYy9jBrGNhPIItXGNtUm2l40FQgDUfsZZxgvanwgk40JbZ9WfVlkRcJgqHcoQ7wGS53iLzbVl3LVN7dVCFvHuMzYKrGJ9Pe0U/vNGhro7ZLc2LaqPq6LJ2GpjN2MrxnTpUaXnOamzLxiam2opOYr5TTiH5ZSPV319RPVd1MJm8U4wdgoNZrhwX7qammkwb5usiUk0vS5Sykh0U41Zw4xaX7JpbpB9b3ELD8M/tQ+xrRo/sk/PEQdvNR62j002M/+5sgIJSYlUwKTEyBsaICGmLS+zlZKzcwlmy0hAF+Hl7x1Fym/ZL705vQn45lo/bdoCYPT+UOIJx6R9DIJdReO8uzpiej3PW037/i7tf4ypWbkUHpOoSRpBYxfFWlHdSzJVWqbdkUzq25eO0fVZw5ETNZ4gplXe/awIr1bkjSXGtNK6Rm2TC1DZ8Q2iZdYLdsfX6dcJNHpqafu1mbKn72A3AWzKCnFJaHWqVbNo4wyidCoRCnKi6YX9RW/sc2q1epoOVJd5J5WwvZtQWCjMCheFeNWG1mSYP+7aMmCzdJNFmSgt5s8NRUB90NAMMZvJ1tFkxG2Q+0oUYkZZIXKraYq3ihuSO2eH8dK2AuMTbEY6HaTCYPcuHpaStVGNfaoCEMOalcsrbXUXZLeySISX0dLwGcTkl10Ow8XEWEfMvJjack/PBi3aLul/rKUqnzFQUSE3a/Ch9hircSkuBEG29npFcsdgoMHIiFsu5GgHPFfPKXx0nHq93VKZXLen4ywFYwnDCWhbPFNhcFhvl51Skrd6nAvIZywt4wbXy/FW7pam6RsKZ7+u3cjbDZjraHQhe1Hp7ch7oTZAjNdLDv+fGgqKFTrJiO2C3aj4eIxsoIgTBIIlUI5ejOcMDyU9Ua0IkOK7IQVBP1AqltQXlEcjRGGbMRMo46jlaT9Ro2kumIVmI8Rtsbw7jTYZynC2pqvSqtcE0rYE0a1Id1sJUEaHNkMQXl8lDCX8u4NSVKyk6wmwmEaOHKBsCWYIIa3kjiGRBPtloICZUtAmMjrGKvZsMAI7Q5plfNBWKlI55JSLEWWnW2q3SHep1IQNktCU4rLbSnCsou0HBgqSVA+hmFxZuZbirDcont1qC0CYdkSmpJS0ixFWIenTsvEBWEi/oC3tsJafpiBF8cTLSQQli6haWRkxFouhZ68XDoIG/g/Gv1Eh55dG4SJnFzLyCuyFGGp6Tk61HaBMJGAy5GazrMsyxJkoR/OzFwdqn0grFPsqWbkWoKwwnnLdam+BcKapbQ5LOBa4K2V063NJ2wEYbVywW5C/AmTDbjDpRojrBTbmSyQE3M4M3WqrwRhF6S0ZeQWMWmOuBKWU6y16OQCCMNbT5Gz3fbkVLpn8eqAi2HmC12EZdmFc6n4vofJXVCiqxlwdMqu3AqUuiyR0JqclkkzF6wi/9AgNVeV68itj+tGFJY+qLuZs+Bq1EofFDe+9iTdBvj2zDbHdh4c9fQhP2kK6MwJg8whbH8oYSjUFK8xtDvMycKa8AKmXnE0RhhSDXvEbUuaOQG5w5mhu4k9iqM7zlKg0Eq0qCcta5opyxJVIhrFr7ihcMJwPv1HaduS5i7Qu0PyLNa8JL+nkLP74bHMR9Kt5RbprV7OKpyjUz2W4fY7dv+wHxyTdjF0ZjBQW5kzQ+sD+Vn5qHclDPKOtC3T9vhHhnUG/ODgvf/4l+P8EBUCn04FwgZ8XcHaSz0CDv6KhDDI2wzPVCBN0xFRj+KAIiWslbFZomXJ8r/x5FbjlUB1r7BsVhxETBjkGwoWlBuStqYqrYT1dbdR7fkjNDQgdhjmMzV2ipYwCK4vOBez1RwepO6wcmQdguL6f07uk6iiw1i3TJhUmGxFUbCyyxurfRG8RmFCwQxDUWvb9WuxqvCqsfqMEDYaAeD8ftTv3jviUAbYVHkiUNgQpfSoMVZP9sNInRiUMKP6vjfSHvT3dASWium+md8fKKivPn0gUHiKfkxy74VPja0sEv3RVFIdYTxNwWL5CavTkW1tuPRHXM9boEJ3tEoX6XIU1CMbjEDdmZkXQKLdgWzzs2psJE3YKGmPULAKf9yoGrVGWBZ93e1kFcGDw10+wNist9k8Ka6stXOWrdV60QcEDSCBjuL5haHbO6pxDRhdM+U8s/gcBe8aI92EkWroIX5yOzs8tRvgPPaY4D4I+llbKMb7E41ErmhwY0PF7y8xWdenAFEwaC9TsNI25gBUItTHFVM4ULoT7pAFiRpSfcNp8b1GlUnlRtpVVICbnw5ZiKzDqk9bVR/JKoSNCl52oiZnhdpJ45FX86u20YfHVJ/ERFdF+3Hl36Ck8HXGqxS84FanIMr/kvEFCZ5IMouwUcHZ7w8UUJP5JAWv1cKJN6OnVnA2N/Ti2zIzpq+ZdyaUKeBqA6eyLfPo9tXKmI14X5auvkcpGjzxNhXrhV+tXE5xuFr5XwEGANJrbOT2eaUKAAAAAElFTkSuQmCC";
            }
        }
        private RelayCommand _auditSliderCommand;
        public ICommand AuditSliderCommand
        {
            get
            {
                return _auditSliderCommand ?? (_auditSliderCommand = new RelayCommand(() =>
                {
                    // A new patron has no server record yet, so the audit trail is not opened.
                    if (patron.IsNew == true)
                    {
                        return;
                    }
                    // From = PatronDetails is passed to the audit slider in its parameters.
                    var sliderParams = JObject.FromObject(new { From = SliderTypes.PatronDetails });
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.AuditTrail,
                        EntityId = patron.Id,
                        SliderParams = sliderParams
                    });
                }));
            }
        }
        private RelayCommand _reportSliderCommand;
        public ICommand ReportSliderCommand
        {
            get
            {
                return _reportSliderCommand ?? (_reportSliderCommand = new RelayCommand(() =>
                {
                    // Reports also need a saved patron; new patrons are ignored.
                    if (patron.IsNew == true)
                    {
                        return;
                    }
                    // Id and name come from the snapshot, so the report uses the stored name even
                    // if the form holds unsaved edits.
                    var sliderParams = JObject.FromObject(new { ReportId = ReportTypes.Patron, PatronId = orgPatron.Id, PatronName = orgPatron.Name });
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.ReportGenerator,
                        SliderParams = sliderParams
                    });
                }));
            }
        }

        private RelayCommand<Guid> _showPartyDetailsCommand;
        public ICommand ShowPartyDetailsCommand
        {
            get
            {
                return _showPartyDetailsCommand ?? (_showPartyDetailsCommand = new RelayCommand<Guid>((partyId) =>
                {
                    // In Wizard mode the party id goes to the live view model with sliderType 6
                    // instead of opening a new slider, and the method returns early.
                    if (SliderMode == (int)PatronSliderMode.Wizard)
                    {
                        var showPartyMessage = new { sliderType = 6, partyId };
                        App.Messenger.NotifyColleagues("Notify Live ViewModel", showPartyMessage);
                        return;
                    }
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.PartyDetails,
                        EntityId = partyId
                    });
                }));
            }
        }
    }
}
