namespace JALRATO.Helper
{
    /// <summary>How yes/no values are kept as text.</summary>
    public static class SPConstants
    {
        public const string YES = "Y";
        public const string NO = "N";
    }
}
