/*
 * Declares only the CTRStatus enumeration, whose members carry explicit integer values.
 */
using System.Dynamic ;
using System.Security.Principal ;

using Csla ;
using Csla.Data ;

using JALRATO.Interfaces ;
using JALRATO.CORE ;
using static JALRATO.ServicesContainer ;
using JALRATO.Helper ;
using JALRATO.Helper.Transform ;
using JALRATO.Helper.Extension ;
using JALRATO.Database ;
using JALRATO.Database.DW ;
using JALRATO.Database.Transaction ;
using JALRATO.Database.Cache ;
using JALRATO.Database.Context ;
using JALRATO.BO.Serializer ;
using JALRATO.BO.EAM ;
using JALRATO.BO.Security ;
using JALRATO.Helper.XmlParser ;
using JALRATO.Services ;
using JALRATO.BO.CustomFunctions ;
using JALRATO.BO.Rules ;
using JALRATO.BO.RE.Extensions ;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Release, Issued, Suspended and Closed each use one bit (2, 4, 8, 16). Transaction is 12, the
    /// bitwise sum of Issued (4) and Suspended (8), and Draft is 0 with no bits set.
    /// </summary>
    public enum CTRStatus
    {
        // default
        Draft = 0 ,
        // default start
        Release = 2 ,
        Issued = 4 ,
        Suspended = 8 ,
        // default end
        Transaction = 12 ,
        // default + transaction
        Closed = 16 ,// closed = 2 ^ 4
    }
}
