/*
 * A callback-style async rule: the action reports its RuleResult through the given callback.
 */
using System;

namespace MvvmValidation
{
    public delegate void AsyncRuleValidateAction(Action<RuleResult> resultCallback);
}
