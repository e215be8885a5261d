using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>Translates a text key into a language ("en", "vi"; empty = the current UI language).</summary>
    public interface ITranslationService
    {
        string Translate(string pKey, string Language);
        Task<string> TranslateAsync(string pKey, string Language);
        Task ReloadUserVocabularyAsync();
    }
}
