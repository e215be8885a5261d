using System;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.PS
{
    /// <summary>The current entity's settings (pbs_RFMSC, PBS_TB "ENT"): its registered tax id names its media folder.</summary>
    [Serializable]
    public class EntitySettings : EntityRow
    {
        protected override string PBS_TB => "ENT";

        public string RegistratedTaxID => Data.GetString(nameof(RegistratedTaxID).GuessFieldName()).Trim();

        public static EntitySettings GetEntitySettings() => Get<EntitySettings>();

        public static Task<EntitySettings> GetEntitySettingsAsync() => Task.FromResult(GetEntitySettings());
    }
}
