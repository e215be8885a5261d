using System;
using JALRATO.Services.UI;

namespace JALRATO.Helper.Extension
{
    /// <summary>Extensions the pages call on errors.</summary>
    public static class ExceptionExtensions
    {
        /// <summary>Shows the error to the user (and logs it).</summary>
        public static void ShowError(this Exception pException) => AlertService.ShowError(pException);
    }
}
