/*
 * Accepts every element and every reference, so a pick using this filter is never narrowed by type
 * or category.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace MelmeTra.RmeSwif
{
    class AllElementsSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return true;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return true;
        }

    }
}
