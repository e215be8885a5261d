/*
 * Lets the module clear the cached customer-group list on check-in.
 */
namespace JALRATO.BO.CRM
{
    public  class ModuleCheckin
    {
        public static void CheckIn()
        {
            CustomerGroupInfoList.InvalidateCache();
        }
    }
}
