/*
 * Translates keys through the embedded vocabulary for one language and falls back to a sentence
 * form of the key when no entry exists. The async and reload members add no behavior of their own.
 */
using System;
using JALRATO.Helper;
using System.Threading.Tasks;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using System.Threading;
using JALRATO.Interfaces;
using static JALRATO.Helper.Transform.Convert;

namespace Handover.Localization
{
	public class AppVoca : JALRATO.Interfaces.ITranslationService
	{

		Task ITranslationService.ReloadUserVocabularyAsync()
		{
			return Task.CompletedTask;
		}

		string ITranslationService.Translate(string pKey, string Language)
		{

			if (string.IsNullOrEmpty(pKey)) { return ""; }
			if (string.IsNullOrEmpty(Language)) { Language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; }

			// An entry whose value equals its own key counts as untranslated, so the key is turned
			// into a sentence instead.
			if (EmbededVoca.GetVocaByLanguage(Language).TryGetValue(pKey, out string val))
			{
				return pKey == val ? pKey.ToSentence() : val;
			}

			// A key with exactly one dot and a non-empty tail, such as "Unit.Name", is retried
			// through Leaf() with an empty language, so the retry always uses the UI culture
			// rather than the language that was asked for.
			if (pKey.MatchesRegExp(@"^[A-z,0-9]+\.[^\.]+$"))
			{
				if (!string.IsNullOrEmpty(pKey.Leaf().Trim()))
				{
					return ((ITranslationService)this).Translate(pKey.Leaf(), "");
				}
				else
				{
					return pKey.ToSentence();

				}


			}
			return pKey.ToSentence();


		}

		Task<string> ITranslationService.TranslateAsync(string pKey, string Language)
		{
			return Task.FromResult(((ITranslationService)this).Translate(pKey, Language));
		}
	}

}
