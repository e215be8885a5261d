using JALRATO.Interfaces;

namespace JALRATO.Helper
{
    /// <summary>The program's vocabulary: translations come from the registered <see cref="ITranslationService"/>.</summary>
    public static class Voca
    {
        private static ITranslationService _service;

        public static void Register(ITranslationService pService)
        {
            _service = pService;
        }

        public static string Translate(string pKey)
        {
            return Translate(pKey, string.Empty, string.Empty);
        }

        /// <summary>Translates <paramref name="pKey"/> into the language <paramref name="c"/> ("" the user's).</summary>
        public static string Translate(string pKey, string c)
        {
            return Translate(pKey, c, string.Empty);
        }

        /// <summary>Translates <paramref name="pKey"/> into <paramref name="pLanguage"/>; with no service the key itself, or <paramref name="pDefault"/> when given.</summary>
        public static string Translate(string pKey, string pLanguage, string pDefault)
        {
            if (string.IsNullOrEmpty(pKey)) return string.Empty;
            var text = _service?.Translate(pKey, pLanguage);
            return string.IsNullOrEmpty(text) ? (string.IsNullOrEmpty(pDefault) ? pKey : pDefault) : text;
        }
    }

    /// <summary>key.Translate(): <see cref="Voca.Translate(string)"/>.</summary>
    public static class VocaExtensions
    {
        public static string Translate(this string pKey) => Voca.Translate(pKey);

        public static System.Threading.Tasks.Task<string> TranslateAsync(this string pKey) => System.Threading.Tasks.Task.FromResult(Voca.Translate(pKey));
    }

    /// <summary>Localizes a text made at run time.</summary>
    public static class Loca
    {
        public static string lize(string pText)
        {
            return Voca.Translate(pText);
        }
    }
}
