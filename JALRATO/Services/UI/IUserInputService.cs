using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>Asks the user for a text.</summary>
    public interface IUserInputService
    {
        Task<string> GetStringMatchRegexAsync(string RegexRule, string Tips, string question, string defaultValue);
    }
}
