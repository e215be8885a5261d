using System;
using System.Collections.Generic;

namespace JALRATO.Helper.Extension
{
    /// <summary>Texts filled from the running context (<see cref="Ctx"/>).</summary>
    public static class ContextTextExtensions
    {
        /// <summary>
        /// The text with its {placeholders} filled from the running context: {$Entity} (or {Entity}), {UserCode},
        /// {EmplCode}, {UserGroup}, {Today} (yyyymmdd); other placeholders stay as written.
        /// </summary>
        public static string DecorateWithDictionary(this string pText)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["$Entity"] = Ctx.EntityInfo.CurrentBECode,
                ["Entity"] = Ctx.EntityInfo.CurrentBECode,
                ["UserCode"] = Ctx.UserInfo.CurrentUserCode,
                ["EmplCode"] = Ctx.UserInfo.EmplCode,
                ["UserGroup"] = Ctx.UserInfo.CurrentUserGroup,
                ["Today"] = DateTime.Today.ToSunDate().ToString()
            };
            return pText.DecorateWithDictionary(values);
        }
    }
}
