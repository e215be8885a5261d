using System.Threading.Tasks;

namespace JALRATO.Interfaces
{
    /// <summary>
    /// A business object whose kind (a data type held in one of its fields) picks the sub form it is edited with:
    /// the page asks for the kind before a new object is made.
    /// </summary>
    public interface IRequireDataType
    {
        /// <summary>Asks the user for the kind (when <paramref name="pType"/> does not name one); gives the sub form to use.</summary>
        Task<string> AskForDataTypeAsync(string pType);

        /// <summary>The property that holds the kind.</summary>
        string DataTypeFieldName();

        /// <summary>The sub form of this object's kind.</summary>
        string GetSubform();
    }
}
