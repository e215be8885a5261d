/*
 * Messages and errors go to the IAlertService registered in ServicesContainer, which is looked up
 * again at each call. With none registered, every call does nothing.
 */
using System;

namespace JALRATO.Services.UI
{
    /// <summary>Shows messages to the user; the app registers how.</summary>
    public interface IAlertService
    {
        void Alert(string pMessage);
        void ShowError(Exception pException);
        void Toast(string pMessage);
    }

    /// <summary>Facade over the registered <see cref="IAlertService"/>.</summary>
    public static class AlertService
    {
        private static IAlertService Service => ServicesContainer.Get<IAlertService>();

        public static void Alert(string pMessage, params object[] pArgs)
        {
            Service?.Alert(Format(pMessage, pArgs));
        }

        public static void ShowError(Exception pException)
        {
            Service?.ShowError(pException);
        }

        public static void Toast(string pMessage, params object[] pArgs)
        {
            Service?.Toast(Format(pMessage, pArgs));
        }

        private static string Format(string pMessage, object[] pArgs)
        {
            // Without arguments the message passes as it is, so braces in it are not read as
            // placeholders; with arguments, a null message formats as empty.
            return pArgs == null || pArgs.Length == 0 ? pMessage : string.Format(pMessage ?? string.Empty, pArgs);
        }
    }
}
