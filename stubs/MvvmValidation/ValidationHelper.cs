// Stand-in for the MvvmValidation library (ValidationHelper), which no package registry serves.
// Rules are kept per target property. Each rule remembers its last result; the errors of a target
// are the messages of its rules that last failed. Whenever a target's errors change,
// ResultChanged is raised with the target's property name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MvvmValidation
{
    public class ValidationHelper
    {
        private class Rule
        {
            internal PropertyValidationTarget Target;
            internal Func<RuleResult> Validate;
        }

        private readonly List<Rule> _rules = new List<Rule>();
        private readonly Dictionary<Rule, RuleResult> _lastResults = new Dictionary<Rule, RuleResult>();

        public event EventHandler<ValidationResultChangedEventArgs> ResultChanged;

        public void AddRule(Expression<Func<object>> target, Func<RuleResult> validateDelegate)
        {
            _rules.Add(new Rule { Target = new PropertyValidationTarget(target), Validate = validateDelegate });
        }

        public void AddRule(Expression<Func<object>> target1, Expression<Func<object>> target2, Func<RuleResult> validateDelegate)
        {
            _rules.Add(new Rule { Target = new PropertyValidationTarget(target1, target2), Validate = validateDelegate });
        }

        /// <summary>
        /// A required value is invalid when it is null or an empty string. An instance method, as
        /// callers without the MvvmValidation namespace in scope call it too.
        /// </summary>
        public void AddRequiredRule(Expression<Func<object>> target, string errorMessage)
        {
            var getValue = target.Compile();
            AddRule(target, () =>
            {
                var value = getValue();
                return RuleResult.Assert(value != null && !(value is string text && text.Length == 0), errorMessage);
            });
        }

        /// <summary>
        /// Runs the rules of one property and returns that property's errors.
        /// </summary>
        public ValidationResult Validate(Expression<Func<object>> target)
        {
            var name = PropertyValidationTarget.GetName(target);
            Run(_rules.Where(r => r.Target.IsMatch(name)).ToList());
            return GetResult(name);
        }

        public ValidationResult ValidateAll()
        {
            Run(_rules.ToList());
            return GetResult();
        }

        public Task<ValidationResult> ValidateAllAsync()
        {
            return Task.Run(() => ValidateAll());
        }

        /// <summary>
        /// Forgets every result, so all targets are valid again until validated.
        /// </summary>
        public void Reset()
        {
            var before = Snapshot(_lastResults.Keys.ToList());
            _lastResults.Clear();
            RaiseChanges(before);
        }

        public void RemoveAllRules()
        {
            Reset();
            _rules.Clear();
        }

        internal ValidationResult GetResult(string target)
        {
            return new ValidationResult(Errors().Where(e => e.Key == target));
        }

        internal ValidationResult GetResult()
        {
            return new ValidationResult(Errors());
        }

        private void Run(List<Rule> rules)
        {
            var before = Snapshot(rules);
            foreach (var rule in rules)
                _lastResults[rule] = rule.Validate();
            RaiseChanges(before);
        }

        /// <summary>
        /// Every error in rule order, once for each target of the failed rule.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> Errors()
        {
            foreach (var rule in _rules)
            {
                if (!_lastResults.TryGetValue(rule, out var result) || result.IsValid)
                    continue;
                foreach (string target in rule.Target.UnwrapTargets())
                    yield return new KeyValuePair<string, string>(target, result.Error);
            }
        }

        /// <summary>
        /// The current error text of every target the given rules touch.
        /// </summary>
        private Dictionary<string, string> Snapshot(IEnumerable<Rule> rules)
        {
            return rules.SelectMany(r => r.Target.UnwrapTargets()).Cast<string>().Distinct()
                .ToDictionary(t => t, t => GetResult(t).ToString());
        }

        private void RaiseChanges(Dictionary<string, string> before)
        {
            foreach (var target in before)
            {
                if (GetResult(target.Key).ToString() != target.Value)
                    ResultChanged?.Invoke(this, new ValidationResultChangedEventArgs(target.Key));
            }
        }
    }
}
