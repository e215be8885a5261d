using System.Collections.Generic;
using Xamarin.Forms;

namespace JALRATO.Helper.Extension
{
    /// <summary>The other half of the element helpers: walking the element tree.</summary>
    public static partial class ElementExtensions
    {
        /// <summary>Adds every element under <paramref name="pElement"/> (in tree order) that is a <typeparamref name="T"/>.</summary>
        private static void VisitElement<T>(Element pElement, ref List<T> pFound)
        {
            foreach (var child in pElement.LogicalChildren)
            {
                if (child is T item) pFound.Add(item);
                VisitElement(child, ref pFound);
            }
        }

        /// <summary>The nearest parent (or the element itself) that implements <typeparamref name="T"/>.</summary>
        public static T GetParentInterfaceOf<T>(this Element pElement) where T : class
        {
            for (var element = pElement; element != null; element = element.Parent)
                if (element is T found) return found;
            return null;
        }
    }
}
