// Stand-in for the MvvmValidation library (ValidationResult), which no package registry serves.
// The errors found for one target or for all of them, as (target, message) pairs in rule order.
using System.Collections.Generic;
using System.Linq;

namespace MvvmValidation
{
    public class ValidationResult
    {
        internal ValidationResult(IEnumerable<KeyValuePair<string, string>> errors)
        {
            Errors = errors.ToList();
        }

        internal IList<KeyValuePair<string, string>> Errors { get; }

        public bool IsValid => Errors.Count == 0;

        /// <summary>
        /// "" when valid, the message when there is one, otherwise a numbered list "1. a\n2. b".
        /// </summary>
        public override string ToString()
        {
            return new NumberedListValidationResultFormatter().Format(this);
        }
    }
}
