using System.Threading.Tasks;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Which customers a signed-in buyer is: a subscriber (its id is the e-mail it signs in with) maps to the customers
    /// (pbs_CRM_CUSTOMER_&lt;entity&gt;) that have that e-mail.
    /// </summary>
    public static class CustomerCodeMap
    {
        /// <summary>The (first, by code) customer code of the subscriber; "" when no customer has its e-mail.</summary>
        public static async Task<string> GetOneCustomerCodeAsync(string pSubscriberId)
        {
            if (string.IsNullOrWhiteSpace(pSubscriberId)) return string.Empty;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT CUSTOMER_CODE FROM pbs_CRM_CUSTOMER_{Ctx.EntityInfo.GetMasterEntityCode(typeof(CUS))} WHERE EMAIL = @EMAIL ORDER BY CUSTOMER_CODE LIMIT 1";
                cm.Parameters.AddWithValue("@EMAIL", pSubscriberId.Trim());
                return (await Task.Run(() => cm.ExecuteScalar())).DNz("");
            }
        }
    }
}
