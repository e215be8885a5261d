using System.Globalization;

namespace JALRATO.Helper.Extension
{
    /// <summary>Amounts as the user reads them.</summary>
    public static class AmountExtensions
    {
        /// <summary>An amount as the user reads it: thousands grouped, up to 4 decimals ("1,250.5").</summary>
        public static string ToBusinessAmountStr(this decimal pAmount)
        {
            return pAmount.ToString("#,##0.####", CultureInfo.InvariantCulture);
        }
    }
}
