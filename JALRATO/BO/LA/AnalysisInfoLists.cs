using System.Threading.Tasks;
using JALRATO.Interfaces;

namespace JALRATO.BO.LA
{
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

        /// <summary>The dimension's name; null when it does not exist.</summary>
        public static async Task<NDInfo> GetNDInfoAsync(string pCode)
        {
            var info = await LOOKUPInfoList.GetLOOKUPInfoAsync(LookupCategory, pCode);
            return info == null ? null : new NDInfo(info.Code, info.Descriptn);
        }
    }

    /// <summary>An analysis dimension: its code ("A0" ...) and name.</summary>
    [System.Serializable]
    public class NDInfo
    {
        public NDInfo(string pCode, string pDescription)
        {
            Code = pCode ?? string.Empty;
            Description = pDescription ?? string.Empty;
        }

        public string Code { get; }
        public string Description { get; }

        public override string ToString() => Code;
    }
}
