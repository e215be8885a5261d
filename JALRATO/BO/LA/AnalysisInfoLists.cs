using JALRATO.Interfaces;

namespace JALRATO.BO.LA
{
    /// <summary>
    /// The analysis categories of the entity (their code and description), kept as the lookup values of category
    /// "CATEGORY" (<see cref="LOOKUPInfoList"/>). Captions of analysis fields name them.
    /// </summary>
    public static class CATEGORYInfoList
    {
        public const string LookupCategory = "CATEGORY";

        public static bool ContainsCode(string pCode)
        {
            return !string.IsNullOrEmpty(pCode) && LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode) != null;
        }

        /// <summary>The category; an empty one with the code when it does not exist.</summary>
        public static LOOKUPInfo GetCATEGORYInfo(string pCode)
        {
            return LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode, true);
        }
    }

    /// <summary>
    /// The names of the analysis dimensions ("A0".."A9", "T0".."T9" ...), kept as the lookup values of category "ND"
    /// (<see cref="LOOKUPInfoList"/>).
    /// </summary>
    public static class NDInfoList
    {
        public const string LookupCategory = "ND";

        public static bool ContainsCode(string pCode)
        {
            return !string.IsNullOrEmpty(pCode) && LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode) != null;
        }

        /// <summary>The dimension's name; an empty one with the code when it does not exist.</summary>
        public static IInfo GetNDInfo(string pCode)
        {
            return LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode, true);
        }
    }
}
