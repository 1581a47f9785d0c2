/*
 * A contract for objects that validate asynchronously, returning a non-null
 * Task<ValidationResult>.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace MvvmValidation
{
    public interface IValidatable
    {
        [NotNull]
        Task<ValidationResult> Validate();
    }
}
