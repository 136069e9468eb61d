using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace MelmeTra.MileTec
{
    /// <summary>Lets only walls be picked.</summary>
    public class RmeOpeningSelWallFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is Wall;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    /// <summary>Lets only ducts, pipes and cable trays be picked.</summary>
    public class RmeOpeningSelMEPCurveFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return RmeMEPCurve.IsMEPCurve(elem);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
