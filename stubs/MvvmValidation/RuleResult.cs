// Stand-in for the MvvmValidation library (RuleResult), which no package registry serves.
// The outcome of one validation rule: valid, or invalid with an error message.
namespace MvvmValidation
{
    public class RuleResult
    {
        private RuleResult(string error)
        {
            Error = error;
        }

        internal string Error { get; }

        internal bool IsValid => Error == null;

        public static RuleResult Valid()
        {
            return new RuleResult(null);
        }

        public static RuleResult Invalid(string error)
        {
            return new RuleResult(error ?? string.Empty);
        }

        public static RuleResult Assert(bool condition, string errorMessage)
        {
            return condition ? Valid() : Invalid(errorMessage);
        }
    }
}
