/*
 * Routes dialog requests from anywhere in the app to listeners of App.MSG_Show_Dialog on the
 * shared Messenger. DialogService fills one static DialogServiceRequest with a view model type,
 * parameters and callbacks, then broadcasts it. DialogDTO describes a message box's text and
 * buttons as JSON objects and records which button was clicked. It also turns that button into a
 * true/false Result. MessageBoxKioskViewModel shows a DialogDTO's Buttons and stores the clicked
 * one back in ResultButton.
 */
using System;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers.Controls;
using RenvoVel.Model;

namespace RenvoVel.Helpers
{
    public static class DialogService
    {
        /// <summary>
        /// One request object, created lazily and reused by every call. Each call overwrites only
        /// the properties it sets, so the rest keep the previous call's values; ShowMessage, for
        /// example, leaves Callback and Model untouched.
        /// </summary>
        static DialogServiceRequest _dialogServiceRequest;
        /// <summary>
        /// The general path: the caller picks the view model type and receives the request through
        /// CallbackFunc. DialogCallback is not changed here.
        /// </summary>
        internal static void ShowDialog(Type viewModelType, Action<DialogServiceRequest> CallbackFunc, KioskModel model = null, object RequestParameter = null)
        {
            if (_dialogServiceRequest == null)
            {
                _dialogServiceRequest = new DialogServiceRequest();
            }
            _dialogServiceRequest.ViewModel = viewModelType;
            _dialogServiceRequest.RequestParam = RequestParameter;
            _dialogServiceRequest.Model = model;
            _dialogServiceRequest.Callback = CallbackFunc;
            // Receivers get the same shared instance on every call, so a reference kept past one
            // dialog will show the values of later requests.
            App.Messenger.NotifyColleagues(App.MSG_Show_Dialog, _dialogServiceRequest);
        }

        /// <summary>
        /// Shows an OK-only box with no callback. Under C# overload rules, new DialogDTO(message)
        /// binds to the single-string constructor.
        /// </summary>
        public static void ShowMessage(string message)
        {
            if (_dialogServiceRequest == null)
            {
                _dialogServiceRequest = new DialogServiceRequest();
            }

            _dialogServiceRequest.ViewModel = typeof(MessageBoxKioskViewModel);
            _dialogServiceRequest.RequestParam = new DialogDTO(message);
            _dialogServiceRequest.DialogCallback = null;
            App.Messenger.NotifyColleagues(App.MSG_Show_Dialog, _dialogServiceRequest);
        }

        public static void ShowMessageYesNo(string message, Action<DialogDTO> CallbackFunc)
        {
            if (_dialogServiceRequest == null)
            {
                _dialogServiceRequest = new DialogServiceRequest();
            }

            _dialogServiceRequest.ViewModel = typeof(MessageBoxKioskViewModel);
            // Yes, then No; the callback gets the DTO, whose Result is true only when Yes was
            // clicked.
            _dialogServiceRequest.RequestParam = new DialogDTO(message, DialogButtons.Yes, DialogButtons.No);
            _dialogServiceRequest.DialogCallback = CallbackFunc;
            App.Messenger.NotifyColleagues(App.MSG_Show_Dialog, _dialogServiceRequest);
        }

        public static void ShowDialog(DialogDTO requestParameter, Action<DialogDTO> CallbackFunc = null)
        {
            if (_dialogServiceRequest == null)
            {
                _dialogServiceRequest = new DialogServiceRequest();
            }

            // Any DialogDTO goes through MessageBoxKioskViewModel; a DTO with no buttons makes
            // that box close itself after 2.5 seconds.
            _dialogServiceRequest.ViewModel = typeof(MessageBoxKioskViewModel);
            _dialogServiceRequest.RequestParam = requestParameter;
            _dialogServiceRequest.DialogCallback = CallbackFunc;
            App.Messenger.NotifyColleagues(App.MSG_Show_Dialog, _dialogServiceRequest);
        }
    }

    public class DialogServiceRequest
    {
        public Type ViewModel { get; set; }

        public bool? DialogResult { get; set; }
        public object Result { get; set; }
        public object RequestParam { get; set; }
        internal KioskModel Model { get; set; }
        /// <summary>
        /// Callback serves ShowDialog(Type, ...), while DialogCallback serves the three
        /// DialogDTO-based methods.
        /// </summary>
        public Action<DialogServiceRequest> Callback { get; set; }
        public Action<DialogDTO> DialogCallback { get; set; }
    }

    /// <summary>
    /// Input for MessageBoxKioskViewModel's object constructor, which maps DialogType to a visual
    /// state; any other object there shows a parameter-error message instead.
    /// </summary>
    public class MessageBoxDialogParams
    {
        public MessageBoxDialogParams(MessageBoxType MessageboxType, string newMessage)
        {
            this.DialogType = MessageboxType; 
            this.Message = newMessage;
        }

        public string Message { get; set; }
        public MessageBoxType DialogType { get; set; }
       
        public enum MessageBoxType
        {
            Ok,
            YesNo,
            YesNoCancel,
            AutoHide //no buttons 
        }
    }

    public class DialogDTO
    {
        /// <summary>
        /// Rebuilt for every DTO and reads localized names from ResourcesHelper. The constructors
        /// index this array by a DialogButtons value cast to int, so each member's number must
        /// equal the position of its entry: Cancel, Ok, Yes, No.
        /// </summary>
        JArray AllButtons = new JArray
        {
            JObject.FromObject(new { Id = DialogButtons.Cancel, Name = ResourcesHelper.Get("Dict_Cancel") }),
            JObject.FromObject(new { Id = DialogButtons.Ok, Name = ResourcesHelper.Get("Dict_OK") }),
            JObject.FromObject(new { Id = DialogButtons.Yes, Name = ResourcesHelper.Get("Dict_Yes") }),
            JObject.FromObject(new { Id = DialogButtons.No, Name = ResourcesHelper.Get("Dict_No") }),
        };

        /// <summary>
        /// Buttons keep the order given, and a repeated id is added again. An explicit null array
        /// leaves Buttons empty rather than null.
        /// </summary>
        public DialogDTO(string message, params DialogButtons[] buttons)
        {
            Message = message;
            Buttons = new JArray();
            if (buttons != null)
            {
                foreach (var buttonId in buttons)
                {
                    Buttons.Add(AllButtons[(int)buttonId]);
                }
            }
        }

        /// <summary>
        /// Only OkCancel and YesNo set Buttons, with Ok before Cancel and Yes before No. A null or
        /// other type leaves Buttons null, which switches MessageBoxKioskViewModel to auto-hide.
        /// </summary>
        public DialogDTO(string message = null, ButtonsTypes? buttonsType = null)
        {
            Message = message;
            switch (buttonsType)
            {
                case ButtonsTypes.OkCancel:
                    Buttons = new JArray { AllButtons[(int)DialogButtons.Ok], AllButtons[(int)DialogButtons.Cancel] };
                    break;
                case ButtonsTypes.YesNo:
                    Buttons = new JArray { AllButtons[(int)DialogButtons.Yes], AllButtons[(int)DialogButtons.No] };
                    break;
            }
        }

        public DialogDTO(string message)
        {
            Message = message;
            Buttons = new JArray { AllButtons[(int)DialogButtons.Ok] };
        }

        public string Header { get; set; }
        public string Message { get; set; }
        public JArray Buttons { get; set; }
        public JObject ResultButton { get; set; }
        /// <summary>
        /// Example: a clicked No gives false, and a clicked Ok or Yes gives true. No click at all
        /// leaves ResultButton null, as when the auto-hide timer closes the box, and also gives
        /// false.
        /// </summary>
        public bool Result
        {
            get
            {
                return ResultButton != null && ((int)ResultButton["Id"] == (int)DialogButtons.Yes || (int)ResultButton["Id"] == (int)DialogButtons.Ok);
            }
        }
        public object RequestParameter { get; set; }
    }
}
