/*
 * A contract that turns a non-null ValidationResult into a non-null string.
 */
using JetBrains.Annotations;

namespace MvvmValidation
{
    public interface IValidationResultFormatter
    {
        [NotNull]
        string Format([NotNull] ValidationResult validationResult);
    }
}
