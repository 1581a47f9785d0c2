using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// This is the ViewModel for the message box dialog
    /// </summary>
    class MessageBoxKioskViewModel : BaseViewModel
    {
        /// <summary>
        /// Created only in auto-hide mode; otherwise stays null.
        /// </summary>
        DispatcherTimer timer;

        #region Data

        string _visualStateName;
        string _message;
        bool? _dialogResult;

        RelayCommand _clickedYesCommand;
        RelayCommand _clickedNoCommand;
        RelayCommand<JObject> _clickedButtonCommand;

        #endregion Data
        #region Public Properties

        /// <summary>
        /// Get/set the message to display in the message box
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message)
                    return;

                _message = value;
                RaisePropertyChanged("Message");
            }
        }
        
        /// <summary>
        /// Get/set the dialog result of showing the message box.
        /// Normally, message boxes with 2 options have a 'cancel' button
        /// which dismisses the dialog and automatically sets the dialog
        /// result to false. But message boxes with only an 'OK' or 'YES'
        /// button must manually set the dialog result to true.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (value == _dialogResult)
                    return;

                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// Get/set the name of the visual state to use when the message box is showing
        /// </summary>
        public string VisualStateName
        {
            get 
            { 
                return _visualStateName; 
            }
            set
            {
                if (value == _visualStateName)
                    return;

                _visualStateName = value;
                RaisePropertyChanged("VisualStateName");
            }
        }

        /// <summary>
        /// The request shown; the clicked button is stored in its ResultButton.
        /// </summary>
        public DialogDTO Dto { get; private set; }

        #endregion Public Properties

        #region Constructor
        /// <summary>
        /// Shows the request's message with its buttons; a request without buttons hides itself.
        /// </summary>
        public MessageBoxKioskViewModel(DialogDTO dto)
        {
            Dto = dto;
            Message = dto.Message;
            VisualStateName = "OkState";
            if (dto.Buttons == null || dto.Buttons.Count == 0)
                SetAutoHideMode();
        }

        /// <summary>
        /// Initializes a new instance of the MessageBoxViewModel class
        /// </summary>
        public MessageBoxKioskViewModel(object newParams)
        {
            if (newParams is MessageBoxDialogParams)
            {
                var newDialogParams = (MessageBoxDialogParams)newParams;
                Message = newDialogParams.Message;
                switch (newDialogParams.DialogType)
                {
                    case MessageBoxDialogParams.MessageBoxType.Ok: VisualStateName = "OkState"; break;
                    case MessageBoxDialogParams.MessageBoxType.YesNo: VisualStateName = "YesNoState"; break;
                    case MessageBoxDialogParams.MessageBoxType.YesNoCancel: VisualStateName = "YesNoCancelState"; break;
                    // AutoHide and any unknown type both show the OK layout and close themselves
                    // after the timer fires.
                    case MessageBoxDialogParams.MessageBoxType.AutoHide:
                    default: 
                        VisualStateName = "OkState";
                        SetAutoHideMode();
                        break;
                }

            }
            else
            {
                VisualStateName = "OkState";
                Message = "Messagebox dialog params error. Can't display error message.";
            }
            
        }

        /// <summary>
        /// This DispatcherTimer constructor starts the timer at once. After 2.5 seconds it stops
        /// itself and sets DialogResult to false, which a bound view can use to close.
        /// </summary>
        void SetAutoHideMode()
        {
            timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 2500), DispatcherPriority.Normal, delegate
            {
                timer.Stop();
                DialogResult = false;
            }, Dispatcher.CurrentDispatcher);// Start the timer  
        }

   

        #endregion Constructor

        #region Commands

        /// <summary>
        /// Created lazily and cached, so bindings always get the same command instance.
        /// </summary>
        public ICommand ClickedYesCommand
        {
            get
            {
                return _clickedYesCommand
                    ?? (_clickedYesCommand = new RelayCommand(() => DialogResult = true));
            }
        }

        public ICommand ClickedNoCommand
        {
            get
            {
                return _clickedNoCommand
                    ?? (_clickedNoCommand = new RelayCommand(() => DialogResult = false));
            }
        }

        /// <summary>
        /// The parameter is one of Dto.Buttons; it becomes Dto.ResultButton and closes the box.
        /// </summary>
        public ICommand ClickedButtonCommand
        {
            get
            {
                return _clickedButtonCommand
                    ?? (_clickedButtonCommand = new RelayCommand<JObject>(button =>
                    {
                        Dto.ResultButton = button;
                        DialogResult = Dto.Result;
                    }));
            }
        }
        #endregion Commands
    }
}
