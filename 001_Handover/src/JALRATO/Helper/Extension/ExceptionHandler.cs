/*
 * Extension methods that route an exception to a toast, an alert and/or the text log; each one
 * ignores a null exception, except LogAndAlert.
 */
using System;
using JALRATO.Services;
using JALRATO.Services.UI;

namespace JALRATO.Helper.Extension
{
    public static class ExceptionHandler
    {

        public static void ShowToast(this Exception ex)
        {
            if (ex == null) return;
            AlertService.Toast(ex.Message);
        }
        public static void LogAndToast(this Exception ex)
        {
            if (ex == null) return;
            TextLogger.Log(ex);
            AlertService.Toast(ex.Message);
        }
        public static void LogAndAlert(this Exception ex)
        {
            // There is no null check here: the exception goes straight to AlertService.ShowError,
            // and this method does not call TextLogger.
            AlertService.ShowError(ex);
        }
        public static void LogAndContinue(this Exception ex)
        {
            if (ex == null) return;
            TextLogger.Log(ex);
        }
    }
}
