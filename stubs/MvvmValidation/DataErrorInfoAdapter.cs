// Stand-in for the MvvmValidation library (DataErrorInfoAdapter), which no package registry
// serves. Serves IDataErrorInfo from a ValidationHelper's current results, so a binding shows the
// errors found by the last validation of its property.
namespace MvvmValidation
{
    public class DataErrorInfoAdapter
    {
        private readonly ValidationHelper _validator;

        public DataErrorInfoAdapter(ValidationHelper validator)
        {
            _validator = validator;
        }

        public string this[string columnName] => _validator.GetResult(columnName).ToString();

        public string Error => _validator.GetResult().ToString();
    }
}
