using System.Data;
using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>A business object whose key is taken from a numbering sequence when a new one is saved.</summary>
    public interface ISupportAutoReference
    {
        Task TakeNextReferenceAsync();
    }

    /// <summary>A business object that prints: its data as a data set and the layout (report template) to print it with.</summary>
    public interface ISupportDocumentDataSet
    {
        Task<DataSet> GetDataSetAsync();
        Task<string> GetTemplateCodeAsync();
    }
}
