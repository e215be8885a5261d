using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.UI;

namespace JALRATO.Interfaces
{
    /// <summary>A business object that offers scripts (buttons on its page), by name.</summary>
    public interface ISupportScripts
    {
        Dictionary<string, UITasks> GetScriptDictionary();
    }

    /// <summary>A business object that keeps a copy on the device's local SQLite database (the offline copy).</summary>
    public interface ISupportLocalStorage
    {
        Task CopyToLocalStorageAsync();
        Task DeleteInLocalStorageAsync(string pObjectId);
        Task<ISupportLocalStorage> FetchFromLocalStorageAsync(string pObjectId);
    }

    public static class LocalStorageExtensions
    {
        /// <summary>Copies the object to the local database (<see cref="ISupportLocalStorage.CopyToLocalStorageAsync"/>); the object copied.</summary>
        public static async Task<T> CopyToLocalStorageAsync<T>(this T pBO) where T : ISupportLocalStorage
        {
            await ((ISupportLocalStorage)pBO).CopyToLocalStorageAsync();
            return pBO;
        }
    }

    /// <summary>A business object that gives the values a property may take, or the URL that lists them.</summary>
    public interface ILookupProvider
    {
        Task<IEnumerable> GetLookupListForPropertyAsync(string pName);
        string GetLookupURL(string pName);
    }

    /// <summary>A query screen that opens other screens about the row the user picked (the appointment, the hand-over ...).</summary>
    public interface ISupportDrillDown
    {
        List<CmdArg> GetDrillDownCommands();
    }
}
