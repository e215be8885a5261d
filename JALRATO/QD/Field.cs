using System;

namespace JALRATO.QD
{
    /// <summary>
    /// A field of a query definition, named by its path from the query's alias ("CTR/CONTRACT_ID" or "CTR\CONTRACT_ID"),
    /// with the filter it puts on the query (<see cref="FilterFrom"/>, in the filter language of <see cref="QD"/>).
    /// </summary>
    [Serializable]
    public class Field
    {
        public string QueryCode { get; set; }
        public string FieldPath { get; set; }
        public string Caption { get; set; }
        public string FilterFrom { get; set; }
        /// <summary>A filter the user can not change.</summary>
        public bool IsFixFilter { get; set; }

        public static Field GetField(string pQueryCode, string pFieldPath, string pCaption = "", string pFilterFrom = "", bool pIsFixFilter = false)
        {
            return new Field
            {
                QueryCode = pQueryCode ?? string.Empty,
                FieldPath = (pFieldPath ?? string.Empty).Replace('/', '\\'),
                Caption = pCaption ?? string.Empty,
                FilterFrom = pFilterFrom ?? string.Empty,
                IsFixFilter = pIsFixFilter
            };
        }
    }
}
