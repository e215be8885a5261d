namespace JALRATO.Security
{
    /// <summary>
    /// Who may run what. The program keeps no access rules (no table or setting holds any), so nothing narrows access:
    /// a signed-in user may run every command of every class, and nobody else may run any. The callers narrow it themselves
    /// where they must (a list refuses MailMerge/Pivot before it asks here; an empty URL is refused before).
    /// </summary>
    public static class Permission
    {
        /// <summary>Whether the signed-in user may run <paramref name="pAction"/> on <paramref name="pClassName"/> (a class name or URL's first segment).</summary>
        public static bool CanAccess(string pClassName, string pAction)
        {
            return Csla.ApplicationContext.User?.Identity?.IsAuthenticated == true;
        }
    }
}
