// Stand-in for the MvvmValidation library (the target of a rule), which no package registry
// serves. A rule is written for one or more properties, named by expressions like () => Name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmValidation.Internal;

namespace MvvmValidation
{
    internal class PropertyValidationTarget : IValidationTarget
    {
        private readonly string[] _names;

        internal PropertyValidationTarget(params Expression<Func<object>>[] properties)
        {
            _names = properties.Select(GetName).ToArray();
        }

        public IEnumerable<object> UnwrapTargets()
        {
            return _names;
        }

        public bool IsMatch(object target)
        {
            return _names.Contains(target as string);
        }

        /// <summary>
        /// The property name of () => Name or () => this.Name; value types arrive boxed, wrapped
        /// in a conversion.
        /// </summary>
        internal static string GetName(Expression<Func<object>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property.", nameof(property));
            return member.Member.Name;
        }
    }
}
