// Stand-in for the MvvmValidation library (its default IValidationResultFormatter), which no
// package registry serves. A message repeated for several targets (a rule on two properties) is
// listed once.
using System.Linq;

namespace MvvmValidation
{
    internal class NumberedListValidationResultFormatter : IValidationResultFormatter
    {
        public string Format(ValidationResult validationResult)
        {
            var messages = validationResult.Errors.Select(x => x.Value).Distinct().ToList();
            if (messages.Count == 1)
                return messages[0];
            return string.Join("\n", messages.Select((message, i) => (i + 1) + ". " + message));
        }
    }
}
