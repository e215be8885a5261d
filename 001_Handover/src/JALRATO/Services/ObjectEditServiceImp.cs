/*
 * Implements the object-editing service as a pass-through: EditObjectAsync ignores the options and
 * returns the given object unchanged in an already-completed task.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using JALRATO.ObjectEditService;

namespace JALRATO.Services
{
    /// <summary>
    /// 通用物件編輯服務
    /// </summary>
    public class ObjectEditServiceImp : IObjectEditService
    {
        //執行物件編輯功能，輸入一個要編輯的物件，會回傳編輯結果
        Task<object> IObjectEditService.EditObjectAsync(object pObj, Dictionary<string, string> options)
        {
            return Task.FromResult<object>(pObj);
        }
    }
}
