// Stand-in for CSLA .NET 5, written from its callers in 001/003/004: the rules engine
// (BusinessRules.AddRule / CheckRules, BusinessRule with Execute, RuleContext.Add*Result,
// the broken rules, ValidationException).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Csla.Core;

namespace Csla.Rules
{
    /// <summary>
    /// CSLA also has a Success severity, which this stub lacks.
    /// </summary>
    public enum RuleSeverity
    {
        Error,
        Warning,
        Information
    }

    public interface IBusinessRule
    {
        IPropertyInfo PrimaryProperty { get; }
        List<IPropertyInfo> InputProperties { get; }
        void Execute(IRuleContext context);
    }

    public interface IRuleContext
    {
        Dictionary<IPropertyInfo, object> InputPropertyValues { get; }
        void AddErrorResult(string description);
    }

    /// <summary>
    /// Base of a rule. Override Execute(IRuleContext) (CSLA 5 form).
    /// </summary>
    [Serializable]
    public abstract class BusinessRule : IBusinessRule
    {
        protected BusinessRule() : this(null) { }

        protected BusinessRule(IPropertyInfo primaryProperty)
        {
            PrimaryProperty = primaryProperty;
            InputProperties = new List<IPropertyInfo>();
            if (primaryProperty != null) InputProperties.Add(primaryProperty);
        }

        /// <summary>The property the rule is about; null for an object rule.</summary>
        public IPropertyInfo PrimaryProperty { get; set; }

        /// <summary>Properties whose values the rule reads (context.InputPropertyValues).</summary>
        public List<IPropertyInfo> InputProperties { get; protected set; }

        protected virtual void Execute(IRuleContext context) { }

        void IBusinessRule.Execute(IRuleContext context) => Execute(context);
    }

    public class RuleContext : IRuleContext
    {
        private readonly List<BrokenRule> _results = new List<BrokenRule>();

        internal RuleContext(string ruleName, Dictionary<IPropertyInfo, object> inputValues)
        {
            RuleName = ruleName;
            InputPropertyValues = inputValues;
        }

        public Dictionary<IPropertyInfo, object> InputPropertyValues { get; }
        internal string RuleName { get; }
        internal List<BrokenRule> Results => _results;

        public void AddErrorResult(string description) => _results.Add(new BrokenRule(RuleName, description, RuleSeverity.Error));
    }

    [Serializable]
    public class BrokenRule
    {
        internal BrokenRule(string ruleName, string description, RuleSeverity severity)
        {
            RuleName = ruleName;
            Description = description;
            Severity = severity;
        }

        public string RuleName { get; }
        public string Description { get; }
        public RuleSeverity Severity { get; }

        public override string ToString() => Description;
    }

    /// <summary>The broken rules of an object; ToString lists the messages, one a line.</summary>
    [Serializable]
    public class BrokenRulesCollection : ReadOnlyCollection<BrokenRule>
    {
        internal BrokenRulesCollection(IList<BrokenRule> rules) : base(rules) { }

        public override string ToString() => string.Join(Environment.NewLine, this.Select(r => r.Description));
    }

    /// <summary>The rules of one business object: the rule list is per type (AddBusinessRules runs once), the broken rules per object.</summary>
    [Serializable]
    public class BusinessRules
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, List<IBusinessRule>> _rulesByType = new Dictionary<Type, List<IBusinessRule>>();

        private readonly Core.BusinessBase _target;
        private readonly List<BrokenRule> _broken = new List<BrokenRule>();
        [NonSerialized] private List<IBusinessRule> _registering;

        internal BusinessRules(Core.BusinessBase target)
        {
            _target = target;
        }

        /// <summary>Adds a rule for the object's type (call it from AddBusinessRules).</summary>
        public void AddRule(IBusinessRule rule)
        {
            if (rule == null) throw new ArgumentNullException(nameof(rule));
            var rules = _registering ?? TypeRules();
            lock (_lock) if (!rules.Any(r => SameRule(r, rule))) rules.Add(rule);
        }

        /// <summary>A common rule added twice for the same property (by a base class and by its subclass) counts once.</summary>
        private static bool SameRule(IBusinessRule a, IBusinessRule b)
            => a.GetType() == b.GetType() && a.PrimaryProperty != null && a.PrimaryProperty.Name == b.PrimaryProperty?.Name
               && (a is CommonRules.Required || (a is CommonRules.RegExMatch ra && ra.Expression == ((CommonRules.RegExMatch)b).Expression));

        private List<IBusinessRule> TypeRules()
        {
            var type = _target.GetType();
            lock (_lock)
            {
                if (_rulesByType.TryGetValue(type, out var rules)) return rules;
                _registering = new List<IBusinessRule>();
                try
                {
                    _target.InvokeAddBusinessRules();
                    _rulesByType[type] = _registering;
                    return _registering;
                }
                finally
                {
                    _registering = null;
                }
            }
        }

        /// <summary>Runs every rule of the object; returns the names of the properties concerned.</summary>
        public List<string> CheckRules()
        {
            var rules = TypeRules();
            _broken.Clear();
            var names = new List<string>();
            for (var i = 0; i < rules.Count; i++) Run(rules[i], i, names);
            return names;
        }

        /// <summary>Runs the rules about one property (primary or input); returns the names of the properties concerned.</summary>
        public List<string> CheckRules(IPropertyInfo property)
        {
            var rules = TypeRules();
            var names = new List<string> { property.Name };
            for (var i = 0; i < rules.Count; i++)
            {
                var rule = rules[i];
                if (rule.PrimaryProperty?.Name == property.Name || (rule.InputProperties?.Any(p => p.Name == property.Name) ?? false))
                {
                    var ruleName = RuleName(rule, i);
                    _broken.RemoveAll(b => b.RuleName == ruleName);
                    Run(rule, i, names);
                }
            }
            return names;
        }

        private void Run(IBusinessRule rule, int index, List<string> names)
        {
            var values = new Dictionary<IPropertyInfo, object>();
            if (rule.InputProperties != null)
                foreach (var p in rule.InputProperties) values[p] = _target.ReadPropertyInternal(p);
            if (rule.PrimaryProperty != null && !values.ContainsKey(rule.PrimaryProperty))
                values[rule.PrimaryProperty] = _target.ReadPropertyInternal(rule.PrimaryProperty);
            var context = new RuleContext(RuleName(rule, index), values);
            rule.Execute(context);
            _broken.AddRange(context.Results);
            if (rule.PrimaryProperty != null && !names.Contains(rule.PrimaryProperty.Name)) names.Add(rule.PrimaryProperty.Name);
        }

        private static string RuleName(IBusinessRule rule, int index)
            => "rule://" + rule.GetType().Name + "/" + (rule.PrimaryProperty?.Name ?? "(object)") + "/" + index;

        /// <summary>No broken rule of severity Error.</summary>
        public bool IsValid => !_broken.Any(b => b.Severity == RuleSeverity.Error);

        public BrokenRulesCollection GetBrokenRules() => new BrokenRulesCollection(_broken.ToList());
    }

    /// <summary>Thrown when an object that is not valid is saved.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
