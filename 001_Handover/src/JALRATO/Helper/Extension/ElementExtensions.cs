using System.Collections.Generic;
using Xamarin.Forms;

namespace JALRATO.Helper.Extension
{
    public static partial class ElementExtensions
    {
        //Parent
        //Childrens
        //Find
        /// <summary>
        /// Search the first parent of a specific child. Could be a direct paternity or can climb in the Element hierarchy until it founds a parent
        /// of the given class
        /// </summary>
        public static T GetParentOf<T>(this Element control) where T : Element
        {
            // The start control matches only by exact type. Parents also match when they derive
            // from T.
            if (control.GetType() == typeof(T))
                return control as T;

            var pparent = control.Parent;
            if (pparent == null)
                return null;

            var targetoparent = pparent as T;
            if (targetoparent != null)
                return targetoparent;

            // Climbs one level per call and returns null once an element with no parent is
            // reached.
            return pparent.GetParentOf<T>();


        }
        /// <summary>
        /// Search inside a tree all elements that matches a certain type. Could mean: All descendants inside a list of View/Layout/ListView/RelativeLayout etc
        /// </summary>
        public static List<T> GetChildrenItems<T>(this VisualElement pView)
        {
            var l = new List<T>();
            VisitElement(pView, ref l);
            return l;
        }


        /// <summary>
        /// Accepts the numeric codes "1" to "3" and the names. Anything else, including null, falls
        /// back to Start.
        /// </summary>
        private static TextAlignment ToTextAlignment(this string pALigment)
        {
            switch (pALigment)
            {
                case "1":
                case "Near":
                    return TextAlignment.Start;
                case "3":
                case "Far":
                    return TextAlignment.End;
                case "2":
                case "Center":
                    return TextAlignment.Center;
                case "Default":
                default:
                    return TextAlignment.Start;
            }
        }

    }
}
