namespace JALRATO.BO.Rules
{
    /// <summary>
    /// The calculation rules of the business objects: fields a rule recalculates when another field of the object changes.
    /// No calculation rule is set up in this program, so a change recalculates nothing.
    /// </summary>
    public static class CalculationRules
    {
        /// <summary>Runs the rules of the object's class that depend on <paramref name="pPropertyName"/> (none are set up).</summary>
        public static void Calculator(object pBO, string pPropertyName)
        {
        }
    }
}
