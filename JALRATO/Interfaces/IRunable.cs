using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A command that runs from its URL (<see cref="CmdArg"/>).</summary>
    public interface IRunable
    {
        Task RunAsync(CmdArg args);
    }
}
