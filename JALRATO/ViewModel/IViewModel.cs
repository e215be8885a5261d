using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.ViewModel
{
    /// <summary>The model behind a page: takes the page's parameters and loads its data.</summary>
    public interface IViewModel
    {
        Task LoadAsync();
        void SetParamaters(Dictionary<string, string> pParam);
    }
}
