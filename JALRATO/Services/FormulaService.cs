namespace JALRATO.Services
{
    /// <summary>Evaluates a formula (such as <c>SLookup('class','key','default')</c>); the app registers how.</summary>
    public interface IFormulaService
    {
        object Evaluate(string pFormula, object pContext);
    }

    /// <summary>Facade over the registered <see cref="IFormulaService"/>: null when none is registered.</summary>
    public static class FormulaService
    {
        public static object Evaluate(string pFormula, object pContext = null)
        {
            var service = ServicesContainer.Get<IFormulaService>();
            return service != null ? service.Evaluate(pFormula, pContext) : PropertyOf(pFormula, pContext);
        }

        /// <summary>With no service registered, the simplest formula still works: a property name gives the context's property.</summary>
        private static object PropertyOf(string pFormula, object pContext)
        {
            var name = (pFormula ?? string.Empty).Trim();
            if (pContext == null || !System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$")) return null;
            return pContext.GetType().GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(pContext);
        }

        /// <summary>The formula's value, or <paramref name="pDefault"/> when it gives none.</summary>
        public static object Evaluate(string pFormula, object pContext, object pDefault)
        {
            return Evaluate(pFormula, pContext) ?? pDefault;
        }
    }
}
