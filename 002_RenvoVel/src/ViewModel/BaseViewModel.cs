/*
 * Base view model with change notification from ObservableObject, a shared KioskModel reference,
 * and commands created on first use. Subclasses override the empty OnAdded, OnRemoved and
 * OnClosing hooks and Dispose(bool). The discard command simply runs OnClosing. SetLastView
 * records the module name in settings and saves them. DataGlobals exposes the model's globals as
 * dynamic. This class never assigns _model, so it must be set before SetLastView or DataGlobals is
 * used.
 */
using RenvoVel.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using RenvoVel.Model;
using RenvoVel.ViewModel;
using RenvoVel.View;
using System.Dynamic;
using System.Reflection;

using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;

namespace RenvoVel.ViewModel
{
    public class BaseViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Other classes read this field too; the main window reaches it through its DataContext.
        /// </summary>
        internal KioskModel _model;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #region commands and helpers

        MvvmFoundation.Wpf.RelayCommand _discardChangesCommand = null;
        /// <summary>
        /// Built on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand DiscardChangesCommand => _discardChangesCommand ?? (_discardChangesCommand = new RelayCommand(() =>
        {
            OnClosing();
        }));

        private bool _allowViewModelChange = true;

        public bool AllowViewModelChange
        {
            get { return _allowViewModelChange; }
            set
            {
                // An unchanged value returns early, so no change notification is raised.
                if (value == _allowViewModelChange) return;
                _allowViewModelChange = value;
                RaisePropertyChanged("AllowViewModelChange");
            }
        }

        public virtual void OnAdded() { }

        public virtual void OnRemoved() { }

        public virtual void OnClosing() { }

        internal void SetLastView(string module)
        {
            // Creates LastView when it is missing, so setting Module cannot hit a null reference.
            if (_model.Data.SystemSettings.LastView == null) _model.Data.SystemSettings.LastView = new LastViewModel();
            _model.Data.SystemSettings.LastView.Module = module;
            _model.SyncAndSaveData<SettingsModel>(forWindowClosing: false);
        }

        MvvmFoundation.Wpf.RelayCommand<object> _clearCbxCommand = null;
        /// <summary>
        /// The parameter is used through dynamic, so any object with SelectedIndex and
        /// IsDropDownOpen works. A missing member fails only at runtime. An index of -1 clears the
        /// selection.
        /// </summary>
        public ICommand ClearCbxCommand => _clearCbxCommand ?? (_clearCbxCommand = new RelayCommand<object>((cbx) =>
        {
            ((dynamic)cbx).SelectedIndex = -1;
            ((dynamic)cbx).IsDropDownOpen = false;
        }));
        #endregion


        bool _isBusy;
        public bool IsBusy { get => _isBusy; set { if (_isBusy == value) return; _isBusy = value; this.RaisePropertyChanged(() => IsBusy); } }


        /// <summary>
        /// Typed dynamic, so callers' member accesses on the globals are resolved at runtime.
        /// </summary>
        public dynamic DataGlobals
        { get
            {
                return _model.Data.Globals;
            }
            set
            {
                _model.Data.Globals = value;
            }
        }
    }
}
