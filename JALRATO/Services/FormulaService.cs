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
            return ServicesContainer.Get<IFormulaService>()?.Evaluate(pFormula, pContext);
        }
    }
}
