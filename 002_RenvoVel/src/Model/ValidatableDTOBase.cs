/*
 * Base for DTOs validated with MvvmValidation. A ValidationHelper holds the rules, a
 * DataErrorInfoAdapter exposes its results through IDataErrorInfo for bindings, and each change in
 * a validation result re-raises PropertyChanged for the property it targets, so bound views query
 * errors again.
 */
namespace RenvoVel.Model
{
    using MvvmValidation;

    using System.Threading.Tasks;
    using System.ComponentModel;

    public class ValidatableDTOBase : BaseDTO, IDataErrorInfo, IValidatable
    {
        protected ValidationHelper Validator { get; private set; }

        private DataErrorInfoAdapter DataErrorInfoAdapter { get; set; }
        public ValidatableDTOBase()
        {
            Validator = new ValidationHelper();
            // The adapter wraps Validator, so it has to be built after it.
            this.DataErrorInfoAdapter = new DataErrorInfoAdapter(Validator);
            this.HookUpValidationNotification();
        }

        /// <summary>
        /// An explicit interface member, reachable only through IValidatable, that runs every rule
        /// asynchronously.
        /// </summary>
        Task<ValidationResult> MvvmValidation.IValidatable.Validate()
        {
            return Validator.ValidateAllAsync();
        }

        public string this[string columnName]
        {
            get { return DataErrorInfoAdapter[columnName]; }
        }

        public string Error
        {
            get { return DataErrorInfoAdapter.Error; }
        }
        private void HookUpValidationNotification()
        {
            this.Validator.ResultChanged += (o, e) =>
            {
                // Only results whose Target is a non-empty string name a property. Any other
                // target raises nothing.
                string propertyName = e.Target as string;
                if (!string.IsNullOrEmpty(propertyName))
                {
                    this.RaisePropertyChanged(propertyName);
                }
            };
        }
    }
}
