using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A dashboard gadget: shows the data it is named for, loaded when it appears.</summary>
    public interface IGadget
    {
        string DataName { get; set; }
        Task OnLoading();
    }

    /// <summary>A gadget that reads the database and refreshes with parameters.</summary>
    public interface IDBGadget : IGadget
    {
        Task RefreshGadgetAsync(List<string> pParameters);
    }

    /// <summary>An editor of one property of a bound object.</summary>
    public interface IEditor
    {
        string TranslationContext { get; set; }
        Task OnBinding();
        Task ReloadEditorValue();
        void SetErrorMessage(string Message);
        void SetReadOnly(bool pReadOnly);
    }

    /// <summary>A view holding variables that the gadgets inside it read.</summary>
    public interface IVariableBag
    {
        /// <summary>The variables by name (a "$" name is a system key, such as "$LocalLayout").</summary>
        Dictionary<string, string> GetVariables();
    }
}
