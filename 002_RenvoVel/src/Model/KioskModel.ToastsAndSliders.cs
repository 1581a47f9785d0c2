/*
 * Shows toasts and closes sliders for the kiosk. Each toast gets a fresh id, is added to the toast
 * list on the WPF dispatcher, and is then passed to a close timer by that id. Sliders form a stack
 * whose last entry is the top. They can be removed one at a time, optionally followed by a
 * messenger notification queued on the dispatcher, or all at once.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System;
using RenvoVel.Helpers;
using System.Windows.Threading;
using System.Windows.Controls;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        #region Public

        public void AddToast(string text, ToastsTypes type)
        {
            // Any failure is swallowed so that adding a toast never throws to the caller,
            // including when the dispatcher call fails to load without WPF.
            try
            {
                Guid ID = Guid.NewGuid();
                dynamic toast = ToastHelper.GetToast(type);
                toast.Id = ID;
                toast.Text = text;
                ShowOnUiThread(new Action(() =>
                {
                    Data.Toasts.Add(toast);
                    // The close timer is started only after the toast is in the list, and it is
                    // keyed by the same id.
                    CloseToastTimer(ID);
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Kept apart from AddToast, so that without WPF (the model run under Mono) the failure to
        /// load it is thrown here and caught there.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowOnUiThread(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public void CloseSlider(string notifyColleaguesMsg = null, dynamic result = null)
        {
            // Count - 1 is the most recently opened slider. On an empty stack the index is -1 and
            // nothing is removed.
            var index = Data.Main.Sliders.Count - 1;

            if (index >= 0)
                Data.Main.Sliders.RemoveAt(index);

            if (notifyColleaguesMsg != null)
            {
                if (result != null)
                {
                    // BeginInvoke queues the notification, so listeners run after this method
                    // returns, once the slider is already gone.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        App.Messenger.NotifyColleagues(notifyColleaguesMsg, result);
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        App.Messenger.NotifyColleagues(notifyColleaguesMsg);
                    }));
                }
            }
        }

        public void CloseAllSliders()
        {
            // The loop runs Count times and always removes index 0. For example, three sliders
            // give three removals of the first entry, which leaves the list empty.
            for (int i = Data.Main.Sliders.Count - 1; i >= 0; i--)
            {
                Data.Main.Sliders.RemoveAt(0);
            }
        }

        public bool IsSliderOpen
        {
            get { return Data.Main.Sliders.Count > 0; }
        }
        #endregion
    }
}
