using System.Collections.Generic;

namespace JALRATO.Interfaces
{
    /// <summary>
    /// A business object that names its own captions on its page: a caption for a property ("" = the default one,
    /// "!" = hidden), its tool tip, and whether the property is highlighted.
    /// </summary>
    public interface ISupportDynamicCaption
    {
        string GetCaption(string key);
        string GetToolTips(string key);
        bool HighLight(string key);
    }

    /// <summary>A business object that can be locked against changes (an appointment that is done), with the message why.</summary>
    public interface ILockable
    {
        bool IsLocked();
        string LockedMessage();
    }

    /// <summary>A business object whose read-only properties a page presets from the values it is opened with.</summary>
    public interface ISupportPreset
    {
        void PresetReadonlyProperties(Dictionary<string, string> pPreset);
    }
}
