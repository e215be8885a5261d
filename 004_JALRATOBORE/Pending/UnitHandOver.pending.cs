using System;
using Csla;

namespace JALRATO.BO.RE
{
    // PLACEHOLDER, to be deleted when src\CORE.RE.tortelor\HandOverStatus.cs comes into the build (the query screens,
    // issue 7's second half): HOCHK.GenerateHOAsync takes a HandOverStatus.UnitHandOver, and that file needs
    // JALRATO.CORE.BaseQueryBO, which is not written yet. Only the members HOCHK uses, as HandOverStatus.cs has them.
    public class HandOverStatus
    {
        [Serializable]
        public class UnitHandOver : BusinessBase<UnitHandOver>
        {
            public string PropertyId { set; get; } = "";
            public string HandOverProfile { get; set; } = "";

            private PROInfo _unitInfo;
            public PROInfo UnitInfo
            {
                get
                {
                    if (_unitInfo == null) _unitInfo = PROInfoList.GetPROInfo(PropertyId);
                    return _unitInfo;
                }
            }

            public static UnitHandOver GetUnitHandOverFor(PROInfo info)
            {
                UnitHandOver ret = DataPortal.Create<UnitHandOver>();
                if (info != null)
                {
                    ret._unitInfo = info;
                    ret.PropertyId = info.PropertyId;
                    ret.HandOverProfile = info.GetHandOverProfile();
                }
                return ret;
            }
        }
    }
}
