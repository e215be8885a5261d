using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object that can be saved.</summary>
    public interface IEditable
    {
        Task<IEditable> SaveBOAsync();
    }

    /// <summary>The read-only summary of a business object: code, description, lookup and status.</summary>
    public interface IInfo
    {
        string Code { get; }
        string Description { get; }
        string Lookup { get; }
        string Status { get; }
    }

    /// <summary>An object documents can be linked to: its document type and reference ("TYPE#key").</summary>
    public interface IDocLink
    {
        string GetDocLinkRef();
        string GetDocType();
    }

    /// <summary>A business object that exists once per entity (settings).</summary>
    public interface ISingleton
    {
    }

    /// <summary>A business object that lists its kind with filters.</summary>
    public interface ISupportQueryInfoList
    {
        Task<IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters);
    }
}
