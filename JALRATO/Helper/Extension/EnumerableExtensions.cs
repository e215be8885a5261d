using System.Collections;

namespace JALRATO.Helper.Extension
{
    /// <summary>Lists held without their item type.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>The number of items of a list of any kind (0 for null).</summary>
        public static int Count(this IEnumerable pList)
        {
            if (pList == null) return 0;
            if (pList is ICollection collection) return collection.Count;
            var count = 0;
            foreach (var _ in pList) count++;
            return count;
        }
    }
}
