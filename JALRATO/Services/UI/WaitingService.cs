namespace JALRATO.Services.UI
{
    /// <summary>Shows that the program is working (a title and a detail line) until it is done; the app registers how.</summary>
    public interface IWaitingPanel
    {
        void Wait(string Title, string Message);
        void Done();
    }

    /// <summary>Facade over the registered <see cref="IWaitingPanel"/>: with none, nothing is shown.</summary>
    public static class WaitingService
    {
        public static void Wait(string pTitle, string pMessage = "") => ServicesContainer.Get<IWaitingPanel>()?.Wait(pTitle, pMessage);

        public static void Done() => ServicesContainer.Get<IWaitingPanel>()?.Done();
    }
}
