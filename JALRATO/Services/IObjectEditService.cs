using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Services
{
    /// <summary>Lets the user edit an object's properties.</summary>
    public interface IObjectEditService
    {
        Task<object> EditObjectAsync(object pObj, Dictionary<string, string> options);
    }
}
