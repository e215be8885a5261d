using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>Runs a command URL: opens the page, list or link it names, or runs the command; the app registers how.</summary>
    public interface IRunURLService
    {
        Task RunAsync(CmdArg pArg);
    }

    /// <summary>Facade over the registered <see cref="IRunURLService"/>.</summary>
    public static class RunURLService
    {
        public static Task RunAsync(CmdArg pArg)
        {
            var service = ServicesContainer.Get<IRunURLService>();
            return service == null ? Task.CompletedTask : service.RunAsync(pArg);
        }
    }
}
