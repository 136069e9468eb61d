// Stand-in for Revit's API (RevitAPI.dll): a family instance's offset above its level
// (RBS_OFFSET_PARAM, tied to its location point), and deleting an element given itself.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class FamilyInstance
    {
        bool IsOffset(string n) => n == "RBS_OFFSET_PARAM" && Location is LocationPoint;
        double LevelElevation => (Document?.GetElement(LevelId) as Level)?.Elevation ?? 0;
        double Offset => ((LocationPoint)Location).Point.Z - LevelElevation;

        internal override void SetValue(string n, object v)
        {
            if (!IsOffset(n)) { base.SetValue(n, v); return; }
            XYZ p = ((LocationPoint)Location).Point;
            ((LocationPoint)Location).Point = new XYZ(p.X, p.Y, LevelElevation + (double)v);
        }
        internal override bool IsLengthParameter(string n) => IsOffset(n) || base.IsLengthParameter(n);
    }

    public partial class Document
    {
        public ICollection<ElementId> Delete(Element element) => Delete(element.Id);
    }
}
