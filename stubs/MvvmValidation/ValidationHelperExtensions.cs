// Stand-in for the MvvmValidation library (the AddRequiredRule extension), which no package
// registry serves. A required value is invalid when it is null or an empty string.
using System;
using System.Linq.Expressions;

namespace MvvmValidation
{
    public static class ValidationHelperExtensions
    {
        public static void AddRequiredRule(this ValidationHelper validator, Expression<Func<object>> propertyExpression, string errorMessage)
        {
            var getValue = propertyExpression.Compile();
            validator.AddRule(propertyExpression, () =>
            {
                var value = getValue();
                return RuleResult.Assert(value != null && !(value is string text && text.Length == 0), errorMessage);
            });
        }
    }
}
