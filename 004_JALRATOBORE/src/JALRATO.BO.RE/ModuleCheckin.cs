namespace JALRATO.BO.RE
{
    /// <summary>
    /// To make the cache invalidate so that the latest master data is available to the application
    /// </summary>
    public class ModuleCheckin
    {
        /// <summary>
        /// Its only effect is the RED.InvalidateCache call below.
        /// </summary>
        public static void CheckIn()
        {
            RED.InvalidateCache();
        }
    }

}
