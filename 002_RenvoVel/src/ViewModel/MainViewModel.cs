/*
 * Shell view model for one selected venue. The constructor loads and syncs the venue, subscribes
 * to hub broadcasts, builds one slider view model per panel type, and registers the slider
 * handlers. Tab changes go through SetActivePage, then the ActivePage setter, which asks the
 * current page whether it may leave, then UnloadPage and LoadPage. LoadPage builds or reuses a
 * cached page model on a pool thread, and adds it on the dispatcher only if no later request was
 * made. The "Open Slider" message pushes a slider model onto Sliders and initialises it on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.ViewModel;
using File = System.IO.File;

namespace RenvoVel.ViewModel
{
   internal partial class MainViewModel : BaseViewModel
   {
      /// <summary>
      /// Holds one main page model per type, built once and reused when its tab is opened again.
      /// </summary>
      private readonly Dictionary<Type, ObservableObject> _viewModelsCollection = new Dictionary<Type, ObservableObject>();
      /// <summary>
      /// Created lazily by the ViewModels getter, so it is never null once read.
      /// </summary>
      private ObservableCollection<ObservableObject> _viewModels;
      private string _header;
      private string _info;
      /// <summary>
      /// Name of the page whose tab is marked; it is set only after a page change was accepted.
      /// </summary>
      private string _activeTab;
      private RelayCommand<string> _setActivePageCommand;
      // Counts the page loads started; only the last one's page is added (UI thread only).
      private int _pageRequest;

      /// <summary>
      /// Built by the page builder on a worker thread once a venue is selected. The venue's local
      /// data is loaded first (it reports into Info through Data.Main) and pulled from the server
      /// under the sync progress dialog, so the slider view models built next read its metadata.
      /// </summary>
      public MainViewModel(KioskModel model)
      {
         _model = model;
         _model.Data.Main = this;
         _model.InitSwitchVenue();
         // SyncLoading is assigned before the model is handed to the dialog, so the dialog has its
         // wait text when it opens.
         _model.Data.SyncLoading = new SyncDTO(ResourcesHelper.Get("Dict_PleaseWait"));
         DialogService.ShowDialog(typeof(Helpers.Controls.SyncLoadingViewModel), null, _model);
         _model.SyncSwitchVenue();
         // The payload is cast with as, so a payload that is not a JObject arrives as null.
         // BroadcastHub then reads a null function and does nothing.
         App.Messenger.Register<object>("Broadcast Hub", x => BroadcastHub(x as JObject));

         // These slider models are built once here and reused on every open. The slider handlers
         // check Sliders.Contains against these same instances.
         PartyDetailsVM = new PartyDetailsViewModel(model);
         PatronDetailsVM = new PatronDetailsViewModel(model);
         EventDetailsVM = new EventDetailsViewModel(model);
         PartyTablesVM = new PartyTablesViewModel(model);
         EmployeeDetailsVM = new EmployeeDetailsViewModel(model);
         AuditTrailVM = new AuditTrailViewModel(model);
         PartyActivitiesVM = new PartyActivitiesViewModel(model);
         EmployeePermissionsVM = new EmployeePermissionsViewModel(model);
         ReportGeneratorVM = new ReportGeneratorViewModel(model);
         RecurringPartyVM = new RecurringPartyViewModel(model);
         SearchPatronVM = new SearchPatronViewModel(model);

         // The handlers read the slider properties when a message arrives, not when they are
         // registered.
         RegisterSliders();
         RegisterUpdates();
      }

      /// <summary>
      /// Opens the tab used last (kept by SetLastView), or the events tab the first time.
      /// </summary>
      public override void OnAdded()
      {
         // SetActivePage returns early while a slider is open, so no tab is opened in that case.
         SetActivePage(_model.Data.SystemSettings.LastView?.Module ?? App.ApplicationPageEnum.Events.ToString());
      }

      /// <summary>
      /// The hub's news of this venue: a Sync pulls the venue's data now, the way the sync timer
      /// does (skipped while a pull runs), a Notification pulls the system notifications. IpPhone
      /// and OpenTables news are the Live page's.
      /// </summary>
      private void BroadcastHub(JObject hub)
      {
         // A missing key or a null hub gives null. The comparisons below are exact and lowercase,
         // so "Sync" would not match.
         var function = (string)hub?["Function"];
         if (function == "sync")
         {
            // The pull runs on a pool thread so the messenger callback returns at once.
            // IsBroadcastSync is true only while the tick runs.
            Task.Run(() =>
            {
               DataGlobals.IsBroadcastSync = true;
               _model.SyncDataTimerTick();
               DataGlobals.IsBroadcastSync = false;
               // The broadcast time is taken from the model's clock after the pull has finished,
               // not when the message came in.
               DataGlobals.SyncBroadcastDateTime = _model.Now();
            });
         }
         else if (function == "notification")
         {
            Task.Run(() =>
            {
               // Nothing awaits this task, so a failure is logged here and is not rethrown.
               try
               {
                  _model.SyncAndSaveData<SystemNotificationDTO>();
               }
               catch (Exception e)
               {
                  Logger.WriteMessage("MainViewModel.BroadcastHub()", e);
               }
            });
         }
      }

      #region Properties

      public PartyDetailsViewModel PartyDetailsVM { get; private set; }
      public PatronDetailsViewModel PatronDetailsVM { get; private set; }
      public EventDetailsViewModel EventDetailsVM { get; private set; }
      public PartyTablesViewModel PartyTablesVM { get; private set; }
      public EmployeeDetailsViewModel EmployeeDetailsVM { get; private set; }
      public AuditTrailViewModel AuditTrailVM { get; private set; }
      public PartyActivitiesViewModel PartyActivitiesVM { get; private set; }
      public EmployeePermissionsViewModel EmployeePermissionsVM { get; private set; }
      public ReportGeneratorViewModel ReportGeneratorVM { get; private set; }
      public RecurringPartyViewModel RecurringPartyVM { get; private set; }
      public SearchPatronViewModel SearchPatronVM { get; private set; }

      /// <summary>
      /// Open slider panels as a stack: the last one is on top, and CloseSlider removes it.
      /// </summary>
      public ObservableCollection<ObservableObject> Sliders { get; } = new ObservableCollection<ObservableObject>();

      /// <summary>
      /// Returns the model's own collection, so toasts added through the model show here directly.
      /// </summary>
      public ObservableCollection<JObject> Toasts => _model.Data.Toasts;

      public string Header
      {
         get { return _header; }
         set
         {
            _header = value;
            // Each assignment raises change notice, even when the value is unchanged.
            RaisePropertyChanged(() => Header);
         }
      }

      public string Info
      {
         get { return _info; }
         set
         {
            _info = value;
            RaisePropertyChanged(() => Info);
         }
      }

      public string ActiveTab
      {
         get { return _activeTab; }
         set
         {
            _activeTab = value;
            RaisePropertyChanged(() => ActiveTab);
         }
      }

      /// <summary>
      /// The main page model shown, at index 0.
      /// </summary>
      public ObservableCollection<ObservableObject> ViewModels
      {
         get
         {
            // Lazy creation lets ActivePage and UnloadPage read Count before any page exists.
            if (_viewModels == null)
               _viewModels = new ObservableCollection<ObservableObject>();
            return _viewModels;
         }
      }

      /// <summary>
      /// The parameter is the main page's name in ApplicationPageEnum, e.g. "Settings".
      /// </summary>
      public ICommand SetActivePageCommand
      {
         get
         {
            // The command is built on first read and the same instance is returned afterwards.
            return _setActivePageCommand ?? (_setActivePageCommand = new RelayCommand<string>(page =>
            {
               SetActivePage(page);
            }));
         }
      }

      #endregion

      #region Main pages

      /// <summary>
      /// Ignored while a slider is open. A name that is no page only shows a system notice.
      /// </summary>
      private void SetActivePage(string page)
      {
         // Page changes are blocked while any slider is open; close the slider first.
         if (_model.IsSliderOpen)
            return;

         App.ApplicationPageEnum value;
         // Parsing is case-sensitive. A numeric string such as "2" also parses, and a number with
         // no named member reaches LoadPage's default branch, which adds no page.
         if (!Enum.TryParse(page, out value))
         {
            // The unparsed name itself becomes the toast text.
            _model.AddToast(page, ToastsTypes.SystemToast);
            return;
         }
         // Snapshot of the counter. LoadPage increments it only when the change is allowed, so an
         // unchanged value means the setter refused.
         var request = _pageRequest;
         // The property has only a setter. Assigning it is what triggers the unload and load.
         ActivePage = value;
         // The page shown refused the change, so the tab and the last view stay on it.
         if (request == _pageRequest)
            return;
         // Tab and last view are updated at once, even though the page model is added later on the
         // dispatcher.
         ActiveTab = page;
         SetLastView(page);
      }

      private App.ApplicationPageEnum ActivePage
      {
         set
         {
            // Only index 0 is consulted; it is the page currently shown.
            if (ViewModels.Count > 0)
            {
               var viewModel = ViewModels[0] as BaseViewModel;
               if (viewModel.AllowViewModelChange)
               {
                  // The old page is removed before the new one is requested, so the area is empty
                  // until the build finishes.
                  UnloadPage();
                  LoadPage(value);
               }
               else
                  DialogService.ShowMessage("You cannot change views!!!");
            }
            else
            {
               UnloadPage();
               LoadPage(value);
            }
         }
      }

      /// <summary>
      /// The type needs a constructor that takes the KioskModel; one instance per type is cached.
      /// </summary>
      private ObservableObject ViewModelBuilder(Type type)
      {
         // Builds run on pool threads and UnloadPage reads on the UI thread, so the cache is used
         // under its lock.
         lock (_viewModelsCollection)
         {
            if (!_viewModelsCollection.ContainsKey(type))
               _viewModelsCollection[type] = (ObservableObject)Activator.CreateInstance(type, _model);
            return _viewModelsCollection[type];
         }
      }

      private void LoadPage(App.ApplicationPageEnum page)
      {
         // Incremented on the UI thread before the build starts. For example, requests for Team
         // then Live give 1 then 2, so only Live is added.
         var request = ++_pageRequest;
         var task = Task.Run(() =>
         {
            // Each case maps an enum member to its page type. Reports uses a cached
            // ReportGeneratorViewModel created here, a separate instance from the
            // ReportGeneratorVM slider.
            switch (page)
            {
               case App.ApplicationPageEnum.Settings:
                  return ViewModelBuilder(typeof(SettingsViewModel));
               case App.ApplicationPageEnum.Patrons:
                  return ViewModelBuilder(typeof(PatronsViewModel));
               case App.ApplicationPageEnum.Events:
                  return ViewModelBuilder(typeof(EventsViewModel));
               case App.ApplicationPageEnum.Team:
                  return ViewModelBuilder(typeof(TeamViewModel));
               case App.ApplicationPageEnum.Live:
                  return ViewModelBuilder(typeof(LiveViewModel));
               case App.ApplicationPageEnum.Reports:
                  return ViewModelBuilder(typeof(ReportGeneratorViewModel));
               case App.ApplicationPageEnum.TopPage:
                  return ViewModelBuilder(typeof(TopPageMainViewModel));
               case App.ApplicationPageEnum.TablesSettings:
                  return ViewModelBuilder(typeof(TablesSettingsMainViewModel));
               // Members without a page type produce null, which the continuation ignores.
               default:
                  return null;
            }
         });

         task.ContinueWith(task1 =>
         {
            // If the build threw, reading Result throws inside this continuation, and no page is
            // added.
            if (task1.Result == null)
               return;
            // Adding happens on the dispatcher because ViewModels is bound to the view.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
               // A page asked for later replaces this one, so this one is then not added.
               if (request != _pageRequest)
                  return;
               ((BaseViewModel)task1.Result).OnAdded();
               // OnAdded runs before the model enters the collection, so the page is prepared
               // before the view shows it.
               ViewModels.Add(task1.Result);
            }));
         });
      }

      /// <summary>
      /// Cached page models are kept, not disposed, so a return visit reuses them.
      /// </summary>
      private void UnloadPage()
      {
         // Nothing is shown yet, as on the first load.
         if (ViewModels.Count == 0)
            return;
         var viewModel = ViewModels[0] as BaseViewModel;
         if (viewModel == null)
            return;
         // OnRemoved is called on every page leaving the view, cached or not.
         viewModel.OnRemoved();
         lock (_viewModelsCollection)
         {
            // Dispose applies only to a page model whose type is not in the cache. Every model
            // from ViewModelBuilder is cached, so those are kept.
            if (!_viewModelsCollection.ContainsKey(viewModel.GetType()))
            {
               viewModel.Dispose();
               viewModel = null;
            }
         }
         // Clearing leaves index 0 free for the next page LoadPage adds.
         ViewModels.Clear();
      }

      #endregion

      private void RegisterSliders()
      {
         // Each branch below follows one pattern. It returns if that panel is already in Sliders,
         // marks it busy at once, and then on the dispatcher starts Init on a task and pushes the
         // panel onto the stack.
         App.Messenger.Register<SliderDTO>("Open Slider", x =>
         {
            if (x.Type == SliderTypes.PartyDetails)
            {
               if (Sliders.Contains(PartyDetailsVM))
                  return;
               PartyDetailsVM.IsBusy = true;

               // The slider is added inside this dispatcher call because Sliders is bound to the
               // view.
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // PartyDetails posts Init back to the dispatcher. It therefore runs on the UI
                     // thread, after this dispatcher action, which has already added the panel.
                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new Action(() =>
                     {
                        PartyDetailsVM.Init(x.EntityId, x.SliderParams);
                     }));
                  });
                  Sliders.Add(PartyDetailsVM);
               }));
               }
            else if (x.Type == SliderTypes.PatronDetails)
            {
               if (Sliders.Contains(PatronDetailsVM))
                  return;
               PatronDetailsVM.IsBusy = true;

 
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Promoters are fetched once and kept for later opens of the patron panel.
                     if (PatronDetailsVM.Promoters == null)
                     {
                        PatronDetailsVM.Promoters = _model.GetEmployees(EmployeeGroups.Promoter);
                     }

                     // Here Init runs on the pool thread, unlike the party details panel.
                     PatronDetailsVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(PatronDetailsVM);
               }));
            }
            else if (x.Type == SliderTypes.EventDetails)
            {
               if (Sliders.Contains(EventDetailsVM))
                  return;
               EventDetailsVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     EventDetailsVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(EventDetailsVM);
               }));
            }
            else if (x.Type == SliderTypes.PartyTables)
            {
               if (Sliders.Contains(PartyTablesVM))
                  return;
               PartyTablesVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Table areas are copied from the model on every open, so the panel sees the
                     // current list.
                     PartyTablesVM.TableAreas = _model.Data.TableAreas; 
                     // This panel's Init takes only the slider parameters, with no entity id.
                     PartyTablesVM.Init(x.SliderParams);
                  });
                  Sliders.Add(PartyTablesVM);
               }));
            }
            else if (x.Type == SliderTypes.EmployeeDetails)
            {
               if(Sliders.Contains(EmployeeDetailsVM))
                  return;
               EmployeeDetailsVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Employee details is initialised with the entity id and the slider
                     // parameters.
                     EmployeeDetailsVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(EmployeeDetailsVM);
               }));
            }
            else if (x.Type == SliderTypes.AuditTrail)
            {
               if(Sliders.Contains(AuditTrailVM))
                  return;
               AuditTrailVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Audit trail receives the entity id of the record whose history it shows,
                     // plus the parameters.
                     AuditTrailVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(AuditTrailVM);
               }));
            }
            else if (x.Type == SliderTypes.PartyActivities)
            {
               if(Sliders.Contains(PartyActivitiesVM))
                  return;
               PartyActivitiesVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Party activities is initialised with the entity id and the slider
                     // parameters.
                     PartyActivitiesVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(PartyActivitiesVM);
               }));
            }
            else if (x.Type == SliderTypes.EmployeePermissions)
            {
               if(Sliders.Contains(EmployeePermissionsVM))
                  return;
               EmployeePermissionsVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Init takes only the slider parameters here, as it does for the report,
                     // recurring party and patron search panels below.
                     EmployeePermissionsVM.Init(x.SliderParams);
                  });
                  Sliders.Add(EmployeePermissionsVM);
               }));
            }
            else if (x.Type == SliderTypes.ReportGenerator)
            {
               if(Sliders.Contains(ReportGeneratorVM))
                  return;
               ReportGeneratorVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     ReportGeneratorVM.Init(x.SliderParams);
                  });
                  // This slider instance differs from the Reports page model cached by
                  // ViewModelBuilder.
                  Sliders.Add(ReportGeneratorVM);
               }));
            }
            else if (x.Type == SliderTypes.RecurringParty)
            {
               if(Sliders.Contains(RecurringPartyVM))
                  return;
               RecurringPartyVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     RecurringPartyVM.Init(x.SliderParams);
                  });
                  // The panel is pushed onto the stack while Init may still be running on the
                  // task.
                  Sliders.Add(RecurringPartyVM);
               }));
            }
            else if (x.Type == SliderTypes.SearchPatron)
            {
               if(Sliders.Contains(SearchPatronVM))
                  return;
               SearchPatronVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     SearchPatronVM.Init(x.SliderParams);
                  });
                  // The patron search panel becomes the top of the stack, and CloseSlider removes
                  // it first.
                  Sliders.Add(SearchPatronVM);
               }));
            }
         });
      }
   }
}
