using System.Threading.Tasks;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.ViewModel
{
    public class ValidatableViewModelBase : BaseViewModel, System.ComponentModel.IDataErrorInfo, MvvmValidation.IValidatable
    {
        protected MvvmValidation.ValidationHelper Validator { get; private set; }

        private MvvmValidation.DataErrorInfoAdapter DataErrorInfoAdapter { get; set; }

        /// <summary>
        /// The Validator must exist before the adapter and the hook, because both use it.
        /// </summary>
        public ValidatableViewModelBase() : base()
        {
            Validator = new MvvmValidation.ValidationHelper(); // validator instance
            DataErrorInfoAdapter = new MvvmValidation.DataErrorInfoAdapter(Validator); // adapter for IDataErrorInfo

            HookUpValidationNotification();
        }

        /// <summary>
        /// Explicit implementation, so it is callable only through IValidatable.
        /// </summary>
        Task<MvvmValidation.ValidationResult> MvvmValidation.IValidatable.Validate()
        {
            return Validator.ValidateAllAsync();
        }

        /// <summary>
        /// Returns the Validator's error text for the named property through the adapter.
        /// </summary>
        public string this[string columnName] => DataErrorInfoAdapter[columnName];

        public string Error => DataErrorInfoAdapter.Error;

        // Hook up change notification for the validation results 
        // so that the validation errors in the presentation layer (View) 
        // will appear immediately (without causing a binding error).

        private void HookUpValidationNotification()
        {
            Validator.ResultChanged += (o, e) =>
            {
                // raise change notification 
                string target = e.Target as string;
                // Results without a property name raise no notification.
                if (!string.IsNullOrEmpty(target))
                    RaisePropertyChanged(target);
            };
        }
    }
}
