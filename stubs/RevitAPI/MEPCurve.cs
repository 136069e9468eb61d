// Stand-in for Revit's API (RevitAPI.dll): runs (pipes, ducts, cable trays, conduits, wires) and
// their types. Sizes are parameters of the run (feet inside, millimetres in the model file).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public class MEPCurveType : ElementType { }

    /// <summary>A straight run with a connector at each end: 0 at its start, 1 at its end.</summary>
    public class MEPCurve : Element
    {
        public ConnectorManager ConnectorManager => new ConnectorManager(this, EndConnectors());
        public virtual double Diameter => Size(DiameterParameter);
        public virtual double Width => Size(WidthParameter);
        public virtual double Height => Size(HeightParameter);
        /// <summary>
        /// This stub only reads the reference level; in Revit, MEPCurve.ReferenceLevel can also be
        /// set.
        /// </summary>
        public Level ReferenceLevel => Document.GetElement(LevelId) as Level;
        internal virtual BuiltInParameter DiameterParameter => BuiltInParameter.RBS_CURVE_DIAMETER_PARAM;
        internal virtual BuiltInParameter WidthParameter => BuiltInParameter.RBS_CURVE_WIDTH_PARAM;
        internal virtual BuiltInParameter HeightParameter => BuiltInParameter.RBS_CURVE_HEIGHT_PARAM;
        internal virtual Domain Domain => Domain.DomainPiping;
        double Size(BuiltInParameter p) => GetValue(p.ToString()) is double d ? d : 0;
        Curve Curve => ((LocationCurve)Location).Curve;

        internal List<Connector> EndConnectors()
        {
            XYZ a = Curve.GetEndPoint(0), b = Curve.GetEndPoint(1), d = (b - a).Normalize();
            ConnectorDef def = new ConnectorDef
            {
                Domain = Domain, Radius = Diameter / 2, Width = Width, Height = Height,
                Shape = Width > 0 && Diameter == 0 ? ConnectorProfileType.Rectangular : ConnectorProfileType.Round
            };
            return new List<Connector> { new Connector(this, 0, a, -d, def), new Connector(this, 1, b, d, def) };
        }

        /// <summary>The run with its end (0 start, 1 end) at the point; gives that end's connector.</summary>
        internal Connector MoveEnd(int end, XYZ point)
        {
            if (!Curve.GetEndPoint(end).IsAlmostEqualTo(point))
                ((LocationCurve)Location).Curve = end == 0 ? Line.CreateBound(point, Curve.GetEndPoint(1)) : Line.CreateBound(Curve.GetEndPoint(0), point);
            return EndConnectors()[end];
        }

        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes => new[]
        {
            new KeyValuePair<string, BuiltInParameter>("diameter", DiameterParameter),
            new KeyValuePair<string, BuiltInParameter>("width", WidthParameter),
            new KeyValuePair<string, BuiltInParameter>("height", HeightParameter),
        };
        internal override bool HasParameter(string n) => n == "CURVE_ELEM_LENGTH" || SizeAttributes.Any(s => s.Value.ToString() == n) || base.HasParameter(n);
        internal override object GetValue(string n) => n == "CURVE_ELEM_LENGTH" ? Curve.Length : base.GetValue(n);
        internal override bool IsReadOnlyParameter(string n) => n == "CURVE_ELEM_LENGTH";
        internal override bool IsLengthParameter(string n) => n == "CURVE_ELEM_LENGTH" || SizeAttributes.Any(s => s.Value.ToString() == n) || base.IsLengthParameter(n);
        /// <summary>As in Revit, a new size changes the run's geometry too.</summary>
        internal override void SetValue(string n, object v) { base.SetValue(n, v); if (SizeAttributes.Any(s => s.Value.ToString() == n)) Changing(); }

        /// <summary>A new run takes the sizes its type gives (diameter, width, height attributes of the type).</summary>
        internal static T Make<T>(Document doc, XYZ start, XYZ end, ElementType type) where T : MEPCurve, new()
        {
            T run = new T { TypeIdValue = type?.Id ?? ElementId.InvalidElementId };
            run.Location = new LocationCurve { Curve = Line.CreateBound(start, end) };
            if (doc.ActiveView?.LevelId != null) run.LevelId = doc.ActiveView.LevelId;
            if (type != null)
                foreach (var s in run.SizeAttributes)
                    if (type.Values.TryGetValue(s.Value.ToString(), out object v)) run.Values[s.Value.ToString()] = v;
            doc.AddElement(run);
            return run;
        }
    }

    public partial class Document
    {
        /// <summary>The connectors of any element that has them (runs and family instances).</summary>
        internal static IEnumerable<Connector> ConnectorsOf(Element e) =>
            e is MEPCurve c ? c.EndConnectors() : e is FamilyInstance f ? f.Connectors : Enumerable.Empty<Connector>();
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeType : MEPCurveType
    {
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes => new Pipe().SizeAttributes;
    }

    public class Pipe : MEPCurve
    {
        public PipeType PipeType => Document.GetElement(TypeIdValue) as PipeType;
        internal override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_PIPE_DIAMETER_PARAM;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_PipeCurves;
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes =>
            new[] { new KeyValuePair<string, BuiltInParameter>("diameter", DiameterParameter) };
    }

    public class FlexPipeType : MEPCurveType { }

    public class FlexPipe : MEPCurve
    {
        internal override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_PIPE_DIAMETER_PARAM;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_FlexPipeCurves;
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes =>
            new[] { new KeyValuePair<string, BuiltInParameter>("diameter", DiameterParameter) };
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctType : MEPCurveType
    {
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes => new Duct().SizeAttributes;
    }

    public class Duct : MEPCurve
    {
        public DuctType DuctType => Document.GetElement(TypeIdValue) as DuctType;
        internal override Domain Domain => Domain.DomainHvac;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_DuctCurves;
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTrayType : MEPCurveType
    {
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes => new CableTray().SizeAttributes;
    }

    public partial class CableTray : MEPCurve
    {
        internal override BuiltInParameter WidthParameter => BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM;
        internal override BuiltInParameter HeightParameter => BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM;
        internal override Domain Domain => Domain.DomainCableTrayConduit;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_CableTray;
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes => new[]
        {
            new KeyValuePair<string, BuiltInParameter>("width", WidthParameter),
            new KeyValuePair<string, BuiltInParameter>("height", HeightParameter),
        };
    }

    public class ConduitType : MEPCurveType { }

    public class Conduit : MEPCurve
    {
        internal override BuiltInParameter DiameterParameter => BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM;
        internal override Domain Domain => Domain.DomainCableTrayConduit;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Conduit;
        internal override IEnumerable<KeyValuePair<string, BuiltInParameter>> SizeAttributes =>
            new[] { new KeyValuePair<string, BuiltInParameter>("diameter", DiameterParameter) };
    }

    public class WireType : ElementType { }

    public class Wire : MEPCurve
    {
        internal override Domain Domain => Domain.DomainElectrical;
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Wire;
    }
}
