using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>Shows a message the user acknowledges before the work goes on; the app registers how.</summary>
    public interface IConfirmService
    {
        Task<bool> ConfirmAsync(string pMessage);
    }

    /// <summary>Facade over the registered <see cref="IConfirmService"/>: with none, the message goes to the alert service.</summary>
    public static class ConfirmService
    {
        public static Task<bool> ConfirmAsync(string pMessage)
        {
            var service = ServicesContainer.Get<IConfirmService>();
            if (service != null) return service.ConfirmAsync(pMessage);
            AlertService.Alert(pMessage);
            return Task.FromResult(true);
        }
    }
}
