using System;

namespace JALRATO.BO.CommonLookups
{
    /// <summary>A colour flag ("Urgent", "Done" ...) and the colour it shows (a colour name or "#RRGGBB").</summary>
    [Serializable]
    public class ColorLKUInfo
    {
        internal ColorLKUInfo(string pCode, string pColor)
        {
            Code = pCode ?? string.Empty;
            Color = pColor ?? string.Empty;
        }

        public string Code { get; }
        public string Color { get; }

        public override string ToString() => Code;
    }

    /// <summary>
    /// The colour flags of the entity, kept as the lookup values of category "COLOR" (<see cref="LOOKUPInfoList"/>): the code
    /// is the flag, the alternative lookup (else the description) the colour. A flag that is not kept is itself the colour.
    /// </summary>
    public static class ColorLKUInfoList
    {
        public const string LookupCategory = "COLOR";

        public static ColorLKUInfo GetColorLKUInfo(string pCode)
        {
            var info = LOOKUPInfoList.GetLOOKUPInfo(LookupCategory, pCode);
            if (info == null) return new ColorLKUInfo(pCode, pCode);
            return new ColorLKUInfo(pCode, string.IsNullOrEmpty(info.LookupAlt) ? info.Descriptn : info.LookupAlt);
        }
    }
}
