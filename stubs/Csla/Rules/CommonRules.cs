// Stand-in for CSLA .NET 5, written from its callers in 003/004 (Settings, APTM, RED add them from
// their class schema): the two common rules they use, Required and RegExMatch.
using System;
using System.Text.RegularExpressions;
using Csla.Core;

namespace Csla.Rules.CommonRules
{
    /// <summary>Broken when the value is null or its text is empty or blank.</summary>
    [Serializable]
    public class Required : BusinessRule
    {
        public Required(IPropertyInfo primaryProperty) : base(primaryProperty ?? throw new ArgumentNullException(nameof(primaryProperty))) { }

        protected override void Execute(IRuleContext context)
        {
            var value = context.InputPropertyValues[PrimaryProperty];
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                context.AddErrorResult(PrimaryProperty.FriendlyName + " required");
        }
    }

    /// <summary>Broken when the value's text (empty for null) does not match the regular expression.</summary>
    [Serializable]
    public class RegExMatch : BusinessRule
    {
        public RegExMatch(IPropertyInfo primaryProperty, string expression) : base(primaryProperty ?? throw new ArgumentNullException(nameof(primaryProperty)))
        {
            Expression = expression ?? string.Empty;
        }

        public string Expression { get; }

        protected override void Execute(IRuleContext context)
        {
            var value = context.InputPropertyValues[PrimaryProperty]?.ToString() ?? string.Empty;
            if (!Regex.IsMatch(value, Expression))
                context.AddErrorResult(PrimaryProperty.FriendlyName + " does not match the pattern " + Expression);
        }
    }
}
