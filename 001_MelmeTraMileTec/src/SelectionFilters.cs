using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

namespace MelmeTra.MileTec
{
    /// <summary>Lets only sprinkler heads (family instances of the sprinkler category) be picked.</summary>
    public class SprinklerSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return element is FamilyInstance && element.Category != null
                && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }

    /// <summary>Lets only plumbing fixtures (family instances of the plumbing fixture category) be picked.</summary>
    public class FamilyInsFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return element is FamilyInstance && element.Category != null
                && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }

    /// <summary>Lets only pipes be picked.</summary>
    public class PipeSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element element)
        {
            return element is Pipe;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
