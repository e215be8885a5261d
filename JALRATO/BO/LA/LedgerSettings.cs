using System;

namespace JALRATO.BO.LA
{
    /// <summary>The current entity's ledger definition (pbs_RFMSC, PBS_TB "LD"), which the local database keeps a copy of.</summary>
    [Serializable]
    public class LD : EntityRow
    {
        protected override string PBS_TB => "LD";

        public static LD GetLD() => Get<LD>();
    }

    /// <summary>The current entity's ledger extension (pbs_RFMSC, PBS_TB "LEX"), which the local database keeps a copy of.</summary>
    [Serializable]
    public class LEX : EntityRow
    {
        protected override string PBS_TB => "LEX";

        public static LEX GetLEX() => Get<LEX>();
    }
}
