// Stand-in for Revit's API (RevitAPI.dll): walls, openings cut in them, and rooms.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public class HostObject : Element { }

    public class WallType : ElementType
    {
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes =>
            new[] { new KeyValuePair<string, BuiltInParameter>("width", BuiltInParameter.WALL_ATTR_WIDTH_PARAM) };
    }

    /// <summary>A straight wall on its location line: width, and height above its base level (plus base offset).</summary>
    public class Wall : HostObject
    {
        public WallType WallType => Document.GetElement(TypeIdValue) as WallType;
        public double Width => GetValue("WALL_ATTR_WIDTH_PARAM") is double d ? d : WallType?.GetValue("WALL_ATTR_WIDTH_PARAM") as double? ?? 0;
        public XYZ Orientation
        {
            get { Line l = (Line)((LocationCurve)Location).Curve; return XYZ.BasisZ.CrossProduct(l.Direction).Negate(); }
        }
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Walls;
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes => new[]
        {
            new KeyValuePair<string, BuiltInParameter>("width", BuiltInParameter.WALL_ATTR_WIDTH_PARAM),
            new KeyValuePair<string, BuiltInParameter>("height", BuiltInParameter.WALL_USER_HEIGHT_PARAM),
            new KeyValuePair<string, BuiltInParameter>("baseOffset", BuiltInParameter.WALL_BASE_OFFSET),
        };
        internal override bool HasParameter(string n) => SizeAttributes.Any(s => s.Value.ToString() == n) || base.HasParameter(n);
        internal override object GetValue(string n) => n == "WALL_ATTR_WIDTH_PARAM" ? Width : base.GetValue(n) ?? (HasParameter(n) ? (object)0.0 : null);
        internal override bool IsLengthParameter(string n) => SizeAttributes.Any(s => s.Value.ToString() == n) || base.IsLengthParameter(n);

        /// <summary>A wall along the curve on the level, the document's first wall type, 10 ft high.</summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            Wall w = new Wall { LevelId = levelId };
            w.TypeIdValue = document.Elements.Values.OfType<WallType>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
            w.Location = new LocationCurve { Curve = curve };
            w.Values["WALL_USER_HEIGHT_PARAM"] = 10.0;
            return document.AddElement(w);
        }
    }

    /// <summary>A rectangular opening cut in its host wall, between two corners.</summary>
    public class Opening : Element
    {
        internal ElementId HostId = ElementId.InvalidElementId;
        internal XYZ Min, Max;
        public Element Host => Document.GetElement(HostId);
        public bool IsRectBoundary => true;
        public IList<XYZ> BoundaryRect => new List<XYZ> { Min, Max };
        internal override ElementId DependsOn => HostId;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_SWallRectOpening;
        internal override void Read(XElement x)
        {
            base.Read(x);
            HostId = new ElementId((int)x.Attribute("host"));
            Min = XYZ.Parse((string)x.Attribute("min"));
            Max = XYZ.Parse((string)x.Attribute("max"));
        }
        internal override XElement Write()
        {
            XElement x = base.Write();
            x.SetAttributeValue("host", HostId.IntegerValue);
            x.SetAttributeValue("min", Min.ToText());
            x.SetAttributeValue("max", Max.ToText());
            x.SetAttributeValue("width", System.Math.Round(new XYZ(Max.X - Min.X, Max.Y - Min.Y, 0).GetLength() * Units.MillimetresPerFoot, 3));
            x.SetAttributeValue("height", System.Math.Round(System.Math.Abs(Max.Z - Min.Z) * Units.MillimetresPerFoot, 3));
            return x;
        }
        public override BoundingBoxXYZ get_BoundingBox(View view) => new BoundingBoxXYZ
        {
            Min = new XYZ(System.Math.Min(Min.X, Max.X), System.Math.Min(Min.Y, Max.Y), System.Math.Min(Min.Z, Max.Z)),
            Max = new XYZ(System.Math.Max(Min.X, Max.X), System.Math.Max(Min.Y, Max.Y), System.Math.Max(Min.Z, Max.Z)),
        };
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd)
        {
            Opening o = new Opening { HostId = wall.Id, Min = pntStart, Max = pntEnd, LevelId = wall.LevelId };
            return doc.AddElement(o);
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class SpatialElement : Element { }

    /// <summary>A room: its location point and the box (min, max in feet) it fills.</summary>
    public class Room : SpatialElement
    {
        internal XYZ Min = XYZ.Zero, Max = XYZ.Zero;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Rooms;
        public bool IsPointInRoom(XYZ point) =>
            point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;
        public override BoundingBoxXYZ get_BoundingBox(View view) => new BoundingBoxXYZ { Min = Min, Max = Max };
        internal override void Read(System.Xml.Linq.XElement x)
        {
            base.Read(x);
            Min = XYZ.Parse((string)x.Attribute("min"));
            Max = XYZ.Parse((string)x.Attribute("max"));
        }
        internal override System.Xml.Linq.XElement Write()
        {
            var x = base.Write();
            x.SetAttributeValue("min", Min.ToText());
            x.SetAttributeValue("max", Max.ToText());
            return x;
        }
    }
}
