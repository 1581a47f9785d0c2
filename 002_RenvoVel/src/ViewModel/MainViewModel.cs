using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RenvoVel.Model;
using RenvoVel.ViewModel;
using File = System.IO.File;

namespace RenvoVel.ViewModel
{
   internal partial class MainViewModel : BaseViewModel
   {
      private void RegisterSliders()
      {
         // Handles "Open Slider" messages. Type picks the panel (1 to 11); any other value is
         // ignored. Each panel view model is a single shared instance, reused on every open.
         App.Messenger.Register<SliderDTO>("Open Slider", x =>
         {
            if (x.Type == 1)
            {
               // An open panel is left as it is: it is not reloaded, and IsBusy is not touched.
               if (Sliders.Contains(PartyDetailsVM))
                  return;
               // IsBusy is set right away on the calling thread, before any loading starts. It is
               // not cleared here.
               PartyDetailsVM.IsBusy = true;

               // This outer dispatch queues both the start of the load and Sliders.Add on the UI
               // dispatcher. The task is started before the panel is added, so loading can run
               // alongside the add.
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Only this panel sends Init back to the UI dispatcher. The task just
                     // forwards the call, so the load itself runs on the UI thread.
                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new Action(() =>
                     {
                        PartyDetailsVM.Init(x.EntityId, x.SliderParams);
                     }));
                  });
                  // The panel is added on the UI thread. It appears even while the task may still
                  // be loading.
                  Sliders.Add(PartyDetailsVM);
               }));
               }
            else if (x.Type == 2)
            {
               if (Sliders.Contains(PatronDetailsVM))
                  return;
               PatronDetailsVM.IsBusy = true;

 
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Promoters is fetched only while it is null, so the list is loaded on the
                     // first open and reused after that.
                     if (PatronDetailsVM.Promoters == null)
                     {
                        PatronDetailsVM.Promoters = _model.GetEmployees(16L);
                     }

                     // Init runs on a thread-pool thread. It runs after Promoters is set, within
                     // the same task.
                     PatronDetailsVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(PatronDetailsVM);
               }));
            }
            else if (x.Type == 3)
            {
               if (Sliders.Contains(EventDetailsVM))
                  return;
               EventDetailsVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Init runs on a thread-pool thread, not the dispatcher, so any UI-bound
                     // state it changes is set off the UI thread.
                     EventDetailsVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(EventDetailsVM);
               }));
            }
            else if (x.Type == 4)
            {
               if (Sliders.Contains(PartyTablesVM))
                  return;
               PartyTablesVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // TableAreas must be assigned before Init in the same task, so Init sees the
                     // current areas. Init takes no entity id.
                     PartyTablesVM.TableAreas = _model.Data.TableAreas; 
                     PartyTablesVM.Init(x.SliderParams);
                  });
                  Sliders.Add(PartyTablesVM);
               }));
            }
            else if (x.Type == 5)
            {
               if(Sliders.Contains(EmployeeDetailsVM))
                  return;
               EmployeeDetailsVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     EmployeeDetailsVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(EmployeeDetailsVM);
               }));
            }
            else if (x.Type == 6)
            {
               if(Sliders.Contains(AuditTrailVM))
                  return;
               AuditTrailVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     AuditTrailVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(AuditTrailVM);
               }));
            }
            else if (x.Type == 7)
            {
               if(Sliders.Contains(PartyActivitiesVM))
                  return;
               PartyActivitiesVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     PartyActivitiesVM.Init(x.EntityId, x.SliderParams);
                  });
                  Sliders.Add(PartyActivitiesVM);
               }));
            }
            else if (x.Type == 8)
            {
               if(Sliders.Contains(EmployeePermissionsVM))
                  return;
               EmployeePermissionsVM.IsBusy = true;
               Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
               {
                  Task.Factory.StartNew(() =>
                  {
                     // Init for types 8 to 11 takes only SliderParams. EntityId from the message
                     // is not used.
                     EmployeePermissionsVM.Init(x.SliderParams);
                  });
                  Sliders.Add(EmployeePermissionsVM);
               }));
            }
            else if (x.Type == 9)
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
                  Sliders.Add(ReportGeneratorVM);
               }));
            }
            else if (x.Type == 10)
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
                  Sliders.Add(RecurringPartyVM);
               }));
            }
            else if (x.Type == 11)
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
                  Sliders.Add(SearchPatronVM);
               }));
            }
         });
      }
   }
}
