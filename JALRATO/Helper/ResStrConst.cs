/*
 * Builds the program's standard messages: each method fills a fixed English format, translated
 * first through Voca, with the object or item it is about; the item names are translated too
 * before they go in.
 */
namespace JALRATO.Helper
{
    /// <summary>The program's standard messages, translated.</summary>
    public static class ResStrConst
    {
        /// <summary>
        /// The format is translated before formatting, so a translation must keep the placeholders
        /// the English format has, or values are dropped or string.Format throws.
        /// </summary>
        private static string T(string pFormat, params object[] pArgs) => string.Format(Voca.Translate(pFormat), pArgs);

        /// <summary>
        /// For a null object both placeholders come out as empty text, as string.Format writes null
        /// arguments.
        /// </summary>
        public static string NotDirty(object pBO) => T("{0} {1} has not been changed. Nothing to save", pBO?.GetType().Name, pBO);
        public static string NotSavable(object pBO) => T("{0} {1} can not be saved. Please check the data", pBO?.GetType().Name, pBO);
        /// <summary>
        /// Unlike NotDirty and NotSavable, the class here is the full type name with its namespace,
        /// from Type.ToString.
        /// </summary>
        public static string AlreadyExists(object pBO) => AlreadyExists(pBO?.GetType().ToString(), pBO?.ToString());
        public static string AlreadyExists(string pClass, string pCode) => T("{0} {1} already exists", pClass, pCode);
        public static string HaveNoAccess(string pClass, string pCode) => T("You have no access to {0} {1}", pClass, pCode);
        public static string LoadingItem(string pItem) => T("Loading {0}", Voca.Translate(pItem));
        public static string SelectItemText(string pItem) => T("Select {0}", Voca.Translate(pItem));
        public static string CreateItem(string pItem) => T("Creating {0}", Voca.Translate(pItem));
        public static string UploadingItem(string pItem) => T("Uploading {0}", Voca.Translate(pItem));
        public static string ReadItem(string pItem) => T("Reading {0}", Voca.Translate(pItem));
        public static string SearchItem(string pItem) => T("Searching {0}", Voca.Translate(pItem));
        public static string GenerateItem(string pItem) => T("Generating {0}", Voca.Translate(pItem));
        public static string SendingItem(string pItem) => T("Sending {0}", Voca.Translate(pItem));
        public static string ProcessItem(string pItem) => T("Processing {0}", Voca.Translate(pItem));
        public static string GetItem(string pItem) => T("Getting {0}", Voca.Translate(pItem));
    }
}

namespace JALRATO.Helper
{
    /// <summary>The standard messages as extensions of the item they are about.</summary>
    public static class ResStrExtensions
    {
        /// <summary>
        /// The same message as ResStrConst.LoadingItem, called on the item text itself.
        /// </summary>
        public static string LoadingItem(this string pItem) => ResStrConst.LoadingItem(pItem);
    }
}
