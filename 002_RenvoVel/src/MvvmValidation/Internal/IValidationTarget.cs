/*
 * Internal validation target contract: it expands into underlying objects and tests whether an
 * object matches.
 */
using System.Collections.Generic;

namespace MvvmValidation.Internal
{
    internal interface IValidationTarget
    {
        IEnumerable<object> UnwrapTargets();
        bool IsMatch(object target);
    }
}
