namespace JALRATO.Services.Info
{
    /// <summary>What kind of client the program runs as.</summary>
    public class AppInfo
    {
        /// <summary>The Handover program is a phone app, never a web client.</summary>
        public bool IsWebClient()
        {
            return false;
        }
    }
}
