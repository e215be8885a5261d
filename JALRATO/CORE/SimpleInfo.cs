using System;
using JALRATO.Interfaces;

namespace JALRATO.CORE
{
    /// <summary>A code and its description, as a lookup list offers it.</summary>
    [Serializable]
    public class SimpleInfo : IInfo
    {
        public string _Code;
        public string _Description;

        public string Code => _Code;
        public string Description => _Description;
        public string Lookup => string.Empty;
        public string Status => string.Empty;

        public override string ToString() => _Code;
    }
}
