using System;

namespace JALRATO.Helper.Exceptions
{
    /// <summary>An error the program explains to the user: a business rule stopped the work.</summary>
    [Serializable]
    public class LanletecException : Exception
    {
        public LanletecException(string pMessage) : base(pMessage) { }
    }

    /// <summary>A warning that stops the work.</summary>
    [Serializable]
    public class WarningException : LanletecException
    {
        public WarningException(string pMessage) : base(pMessage) { }
    }

    /// <summary>Ends a running script without an error.</summary>
    [Serializable]
    public class ExitScriptException : Exception
    {
        public ExitScriptException(string pMessage) : base(pMessage) { }
    }

    public static class ExceptionThower
    {
        public static void BusinessRuleStop(string pMessage) => throw new LanletecException(pMessage);
        public static void BusinessRuleStop(string pFormat, params object[] pArgs) => throw new LanletecException(string.Format(pFormat, pArgs));
        public static void WarningAndStop(string pMessage) => throw new WarningException(pMessage);
        public static void NotDirty(string pMessage) => throw new WarningException(pMessage);
    }
}
