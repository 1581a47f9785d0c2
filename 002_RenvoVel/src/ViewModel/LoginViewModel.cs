/*
 * Drives a kiosk login screen. A phone number is registered through the model, which leads to a
 * code-entry step; a verified code yields a token that is stored before logging in and moving to
 * the venues page. Phone, culture and tokens live in the shared model's system data, while the
 * code, the login mode and the focus flags are held here. OnAdded picks the starting step from the
 * stored tokens. Commands run network calls on a background task guarded by IsBusy so clicks are
 * ignored while a call is pending, and failures are reported through DialogService.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.CSharp.RuntimeBinder;
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class LoginViewModel : ValidatableViewModelBase
    {
        #region Fields
        private string _code;
        /// <summary>
        /// Null after a reset and 1 once the code-entry step is reached.
        /// </summary>
        private int? _loginMode;

        /// <summary>
        /// Set to true so a bound view can move keyboard focus; this class never sets either flag
        /// back to false.
        /// </summary>
        private bool _setFocusCode;

        private bool _setFocusPhone;
        private string _offlineBtnContent;

        private RelayCommand _registerDeviceCommand;
        private RelayCommand _clearCommand;
        private RelayCommand _verifyDeviceCommand;
        private RelayCommand _unregisterDeviceCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Rules are registered once here so that the PhoneNumber setter and IsValid can validate
        /// against them.
        /// </summary>
        public LoginViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
        }

        public override void OnAdded()
        {
            // если токен действителен то сразу логинимся
            if (_model.Data.System.Token != null)
            {
                // A stored Token skips every step and navigates at once, without any network call.
                App.Messenger.NotifyColleagues("Goto Application Page", App.ApplicationPageEnum.Venues);
                Logger.User = PhoneNumber;
                return;
            }

            // если хардвер зарегистрирован то сразу на страницу ввода кода
            if (Verified)
            {
                // Only TokenJWT is present, so the code step opens with an empty code;
                // VerifyDeviceCommand will log in without using it.
                LoginMode = 1;
                Code = string.Empty;
                return;
            }

            SetFocusPhone = true;
        }
        #endregion

        #region Properties
        public string PhoneNumber
        {
            get => _model.Data.System.PhoneNumber;
            // Writes through to shared data and revalidates immediately so errors show while
            // typing; nothing is saved here.
            set
            {
                _model.Data.System.PhoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
                Validator.Validate(() => PhoneNumber);
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        public JArray Languages => _model.Languages;

        public string Language
        {
            get => _model.Data.System.CultureInfo;
            // Saves system data right away and refreshes WillTakeEffect, since the notice depends
            // on the new value.
            set
            {
                _model.Data.System.CultureInfo = value;
                RaisePropertyChanged(() => Language);
                _model.SyncAndSaveData<SystemModel>(false);
                RaisePropertyChanged(() => WillTakeEffect);
            }
        }

        public string WillTakeEffect
        {
            get
            {
                // Null when the culture in the loaded resources matches the stored one; otherwise,
                // after the user picks culture X, the notice comes from key
                // Dict_WillTakeEffectAfterRestart_X.
                if (ResourcesHelper.Get("Dict_CultureInfo") == _model.Data.System.CultureInfo) return null;
                return ResourcesHelper.Get($"Dict_WillTakeEffectAfterRestart_{Language}");
            }
        }

        public int? LoginMode
        {
            get => _loginMode;
            set
            {
                _loginMode = value;
                RaisePropertyChanged(() => LoginMode);
            }
        }

        public bool SetFocusCode
        {
            get => _setFocusCode;
            set
            {
                _setFocusCode = value;
                RaisePropertyChanged(() => SetFocusCode);
            }
        }

        public bool SetFocusPhone
        {
            get => _setFocusPhone;
            set
            {
                _setFocusPhone = value;
                RaisePropertyChanged(() => SetFocusPhone);
            }
        }

        /// <summary>
        /// Has no setter, so UnregisterDeviceCommand raises its change by hand after clearing
        /// TokenJWT.
        /// </summary>
        public bool Verified
        {
            get => _model.Data.System.TokenJWT != null;
        }

        public string OfflineBtnContent
        {
            get => _offlineBtnContent;
            set
            {
                _offlineBtnContent = value;
                RaisePropertyChanged(() => OfflineBtnContent);
            }
        }
        #endregion

        #region Actions & methods
        private void RegisterDevice(string phoneNumber)
        {
            // Оставляем только цифры. Удаляем, например, скобки и тире, если они есть
            phoneNumber = new string(phoneNumber.Where(x => char.IsDigit(x)).ToArray());

            dynamic result = null;
            try
            {
                result = _model.RegisterDevice(phoneNumber);
            }
            catch
            {
                DialogService.ShowMessage(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"));
                return;
            }
            // A null result counts as success and moves to the code step, the same as status "ok".
            if (result == null || result.Status == "ok")
            {
                LoginMode = 1;
                SetFocusCode = true;
                return;
            }
            if (result != null)
            {
                ShowError(result.Message);
            }
        }
        private void VerifyDevice(string phoneNumber, string code)
        {
            // Blank input returns silently, with no message.
            if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(code)) return;
            // Оставляем только цифры. Удаляем, например, скобки и тире, если они есть
            phoneNumber = new string(phoneNumber.Where(x => char.IsDigit(x)).ToArray());

            dynamic result = null;
            try
            {
                result = _model.VerifyDevice(phoneNumber, code);
            }
            catch
            {
                DialogService.ShowMessage(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"));
                return;
            }
            if (result != null && result.Token != null)
            {
                // The token is kept in memory before Login; this class saves system data only when
                // Login succeeds.
                _model.Data.System.TokenJWT = (string)result.Token;
                Login();
                Logger.User = phoneNumber;
                return;
            }
            if (result != null)
            {
                ShowError(result.Message);
            }
        }
        /// <summary>
        /// Expects a JSON string with a "message" field. Known values map to localized keys, with
        /// "Invalid member" and "Invalid code" sharing one key, and any other value shows the raw
        /// message. If parsing fails or the field is missing (indexing returns null, so ToString
        /// throws), the generic Dict_Err_Error text stays.
        /// </summary>
        private static void ShowError(dynamic message)
        {
            var error = "Dict_Err_";
            string messageText = ResourcesHelper.Get($"{error}Error");
            try
            {
                var status = JObject.Parse((string)message)["message"].ToString();
                switch (status)
                {
                    case "Invalid member":
                        messageText = ResourcesHelper.Get($"{error}InvalidMemberCode");
                        break;
                    case "Never expired":
                        messageText = ResourcesHelper.Get($"{error}NeverExpired");
                        break;
                    case "No more available tries":
                        messageText = ResourcesHelper.Get($"{error}NoAvailableTries");
                        break;
                    case "Invalid code":
                        messageText = ResourcesHelper.Get($"{error}InvalidMemberCode");
                        break;
                    default:
                        if (status != null) messageText = message.ToString();
                        break;
                }

            }
            catch
            {
                // ignored
            }

            DialogService.ShowMessage(messageText);
        }

        /// <summary>
        /// The outcome is one of three: an "ok" result saves system data and navigates; another
        /// non-null result goes to ShowError; null shows the generic error. Any exception,
        /// including one from saving, shows the no-connection message.
        /// </summary>
        private void Login()
        {
            dynamic result = null;
            try
            {
                result = _model.Login();
                if (result != null && result.Status == "ok")
                {
                    _model.SyncAndSaveData<SystemModel>(false);
                    App.Messenger.NotifyColleagues("Goto Application Page", App.ApplicationPageEnum.Venues);
                    return;
                }

                if (result != null)
                {
                    ShowError(result.Message);
                    return;
                }

                DialogService.ShowMessage(ResourcesHelper.Get("Dict_Err_Error"));
            }
            catch
            {
                DialogService.ShowMessage(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"));
            }
        }
        #endregion

        #region Commands
        public ICommand RegisterDeviceCommand
        {
            get
            {
                // IsBusy is checked and set on the calling thread before the background task
                // starts, so a second click meanwhile is ignored; an invalid phone only clears the
                // flag.
                return _registerDeviceCommand ?? (_registerDeviceCommand = new RelayCommand(() =>
                 {
                     if (IsBusy) return;
                     IsBusy = true;
                     Task.Run(() =>
                     {
                         if (IsValid) RegisterDevice(PhoneNumber);
                         IsBusy = false;
                     });
                 }));
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                // Resets to the phone step but keeps TokenJWT, unlike UnregisterDeviceCommand.
                return _clearCommand ?? (_clearCommand = new RelayCommand(() =>
                {
                    if (IsBusy) return;
                    PhoneNumber = null;
                    Code = null;
                    LoginMode = null;
                }));
            }
        }

        public ICommand VerifyDeviceCommand
        {
            get
            {
                return _verifyDeviceCommand ?? (_verifyDeviceCommand = new RelayCommand(() =>
                 {
                     if (IsBusy) return;
                     IsBusy = true;
                     Task.Run(() =>
                     {
                         // A stored TokenJWT skips code verification and logs in directly.
                         if (Verified)
                         {
                             Login();
                             Logger.User = PhoneNumber;
                         }
                         else if (IsValid && !string.IsNullOrWhiteSpace(Code))
                         {
                             VerifyDevice(PhoneNumber, Code);
                         }
                         IsBusy = false;
                     });
                 }));
            }
        }

        public ICommand UnregisterDeviceCommand
        {
            get
            {
                return _unregisterDeviceCommand ?? (_unregisterDeviceCommand = new RelayCommand(() =>
                {
                    if (IsBusy) return;
                    PhoneNumber = null;
                    Code = null;
                    LoginMode = null;
                    // Clearing and saving TokenJWT makes the next OnAdded start at phone entry,
                    // unless a Token is stored.
                    _model.Data.System.TokenJWT = null;
                    _model.SyncAndSaveData<SystemModel>(false);
                    RaisePropertyChanged(() => Verified);
                }));
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Runs every rule, which also refreshes the errors shown for each property.
        /// </summary>
        private bool IsValid => Validator.ValidateAll().IsValid;

        private void ConfigureValidationRules()
        {
            // The field name is formatted into the message; the ?? keeps string.Format from
            // receiving a null format string.
            Validator.AddRequiredRule(() => PhoneNumber, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequiredLTR") ?? string.Empty, ResourcesHelper.Get("Dict_PhoneNumber")));
            // Skipped for null so that only the required rule reports a missing number. Length
            // counts raw characters, so "(1)-2" passes with five characters even though only two
            // are digits.
            Validator.AddRule(() => PhoneNumber, () => PhoneNumber != null ? RuleResult.Assert(PhoneNumber.Length >= 5, ResourcesHelper.Get("Dict_Valid_InvalidInput")) : RuleResult.Valid());
        }
        #endregion
    }
}
