// Stand-in for Revit's API (RevitAPI.dll): families, their types and placed instances, connectors.
// A family file (.rfa) is read in the stand-in's own plain XML form, see stubs/README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 3, Reference = 4, Logical = 5, MasterSurface = 6, NonEnd = 7, BlankEnd = 8, AnyEnd = 9, EndSurface = 10 }
    public enum FlowDirectionType { Bidirectional, In, Out }
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
    public enum ConnectorProfileType { Invalid, Round, Rectangular, Oval }

    /// <summary>A connector as its family (or a fitting) defines it, in the owner's own coordinates.</summary>
    internal class ConnectorDef
    {
        public XYZ Origin = XYZ.Zero, Direction = XYZ.BasisZ;
        public FlowDirectionType Flow = FlowDirectionType.Bidirectional;
        public Domain Domain = Domain.DomainPiping;
        public double Radius, Width, Height;
        public ConnectorProfileType Shape = ConnectorProfileType.Round;

        public static ConnectorDef Read(XElement c) => new ConnectorDef
        {
            Origin = XYZ.Parse((string)c.Attribute("origin") ?? "0,0,0"),
            Direction = XYZ.Parse((string)c.Attribute("direction") ?? "0,0,1").Normalize(),
            Flow = (FlowDirectionType)Enum.Parse(typeof(FlowDirectionType), (string)c.Attribute("flow") ?? "Bidirectional"),
            Domain = (Domain)Enum.Parse(typeof(Domain), "Domain" + ((string)c.Attribute("domain") ?? "Piping")),
            Radius = ((double?)c.Attribute("diameter") ?? 0) / Units.MillimetresPerFoot / 2,
            Width = ((double?)c.Attribute("width") ?? 0) / Units.MillimetresPerFoot,
            Height = ((double?)c.Attribute("height") ?? 0) / Units.MillimetresPerFoot,
            Shape = c.Attribute("width") != null ? ConnectorProfileType.Rectangular : ConnectorProfileType.Round,
        };
        public XElement Write()
        {
            XElement c = new XElement("Connector", new XAttribute("origin", Origin.ToText()), new XAttribute("direction", Direction.ToText()),
                new XAttribute("flow", Flow.ToString()), new XAttribute("domain", Domain.ToString().Substring(6)));
            if (Shape == ConnectorProfileType.Rectangular)
            {
                c.SetAttributeValue("width", Math.Round(Width * Units.MillimetresPerFoot, 6));
                c.SetAttributeValue("height", Math.Round(Height * Units.MillimetresPerFoot, 6));
            }
            else c.SetAttributeValue("diameter", Math.Round(Radius * 2 * Units.MillimetresPerFoot, 6));
            return c;
        }
    }

    public class Family : Element
    {
        internal readonly List<ConnectorDef> ConnectorDefs = new List<ConnectorDef>();
        public Category FamilyCategory => CategoryId == BuiltInCategory.INVALID ? null : new Category(CategoryId);
        /// <summary>As in Revit, a family itself has no category (a category filter finds its types and instances).</summary>
        public override Category Category => null;
        public IEnumerable<FamilySymbol> Symbols =>
            Document.Elements.Values.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).ToList();
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Symbols.Select(s => s.Id));

        internal override void Read(XElement x)
        {
            base.Read(x);
            foreach (XElement c in x.Elements("Connector")) ConnectorDefs.Add(ConnectorDef.Read(c));
        }
        internal override XElement Write()
        {
            XElement x = base.Write();
            foreach (ConnectorDef c in ConnectorDefs) x.Add(c.Write());
            return x;
        }

        /// <summary>Reads a family file: the family is named by the file, its types are its Type children.</summary>
        internal static Family Load(Document doc, string path)
        {
            XElement x = XElement.Load(path);
            Family f = new Family();
            f.Read(x);
            f.Name = System.IO.Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
            doc.AddElement(f);
            var types = x.Elements("Type").Select(t => (string)t.Attribute("name")).ToList();
            if (types.Count == 0) types.Add(f.Name);
            foreach (string t in types)
                doc.AddElement(new FamilySymbol { Name = t, FamilyId = f.Id, CategoryId = f.CategoryId });
            return f;
        }
    }

    public class FamilySymbol : ElementType
    {
        internal ElementId FamilyId = ElementId.InvalidElementId;
        public Family Family => Document.GetElement(FamilyId) as Family;
        /// <summary>
        /// Every type starts active here, so a missing Activate call goes unnoticed. In Revit a
        /// loaded type that is not yet placed is inactive and must be activated before it is used.
        /// </summary>
        public bool IsActive { get; private set; } = true;
        public void Activate() { IsActive = true; }
        public override Category Category => CategoryId != BuiltInCategory.INVALID ? base.Category : Family?.FamilyCategory;
        internal override void Read(XElement x)
        {
            base.Read(x);
            FamilyId = new ElementId((int)x.Attribute("family"));
        }
        internal override XElement Write() { XElement x = base.Write(); x.SetAttributeValue("family", FamilyId.IntegerValue); return x; }
    }

    public class MEPModel
    {
        internal FamilyInstance Owner;
        public ConnectorManager ConnectorManager => Owner.Connectors.Count == 0 ? null : new ConnectorManager(Owner, Owner.Connectors);
    }
    public class MechanicalFitting : MEPModel { }

    public partial class FamilyInstance : Element
    {
        /// <summary>Connectors of a fitting the stand-in made itself (no family of its own).</summary>
        internal readonly List<ConnectorDef> OwnConnectors = new List<ConnectorDef>();
        public FamilySymbol Symbol => Document.GetElement(TypeIdValue) as FamilySymbol;
        public override Category Category => CategoryId != BuiltInCategory.INVALID ? base.Category : Symbol?.Category;
        public MEPModel MEPModel => IsFitting ? new MechanicalFitting { Owner = this } : new MEPModel { Owner = this };
        internal bool IsFitting => OwnConnectors.Count > 0;
        public Element Host => Document.GetElement(HostId);
        internal ElementId HostId = ElementId.InvalidElementId;
        public XYZ FacingOrientation => Point.BasisZ.CrossProduct(Point.BasisX).Negate();
        public XYZ HandOrientation => Point.BasisX;
        public Transform GetTransform() => Point.Transform;
        LocationPoint Point => (LocationPoint)Location;

        internal List<Connector> Connectors
        {
            get
            {
                var defs = IsFitting ? OwnConnectors : Symbol?.Family?.ConnectorDefs ?? new List<ConnectorDef>();
                Transform t = IsFitting ? Transform.Identity : Point.Transform;
                return defs.Select((d, i) => new Connector(this, i, t.OfPoint(d.Origin), t.OfVector(d.Direction), d)).ToList();
            }
        }

        internal override void Read(XElement x)
        {
            base.Read(x);
            if (x.Attribute("host") != null) HostId = new ElementId((int)x.Attribute("host"));
            foreach (XElement c in x.Elements("Connector")) OwnConnectors.Add(ConnectorDef.Read(c));
        }
        internal override XElement Write()
        {
            XElement x = base.Write();
            if (HostId != ElementId.InvalidElementId) x.SetAttributeValue("host", HostId.IntegerValue);
            foreach (ConnectorDef c in OwnConnectors) x.Add(c.Write());
            return x;
        }

        internal override bool HasParameter(string n) => IsOffset(n) || base.HasParameter(n) || (Symbol?.Family?.Values.ContainsKey(n) ?? false);
        internal override object GetValue(string n) => IsOffset(n) ? Offset : Values.ContainsKey(n) ? Values[n] : Symbol?.Family?.GetValue(n) ?? base.GetValue(n);
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        internal readonly List<Connector> Items;
        internal ConnectorSet(List<Connector> items) { Items = items; }
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(Items);
        public IEnumerator<Connector> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConnectorSetIterator
    {
        readonly List<Connector> items; int at = -1;
        internal ConnectorSetIterator(List<Connector> items) { this.items = items; }
        public bool MoveNext() => ++at < items.Count;
        public object Current => items[at];
        public void Reset() => at = -1;
    }

    public class ConnectorManager
    {
        internal ConnectorManager(Element owner, List<Connector> connectors) { Owner = owner; Connectors = new ConnectorSet(connectors); }
        public Element Owner { get; }
        public ConnectorSet Connectors { get; }
        public ConnectorSet UnusedConnectors => new ConnectorSet(Connectors.Items.Where(c => !c.IsConnected).ToList());
        public Connector Lookup(int index) => Connectors.Items.FirstOrDefault(c => c.Id == index);
    }

    /// <summary>
    /// A connector of an element: made afresh from its owner each time, its connections kept on
    /// the owner, so it follows the owner when it moves or turns.
    /// </summary>
    public class Connector
    {
        readonly ConnectorDef def;
        internal Connector(Element owner, int index, XYZ origin, XYZ direction, ConnectorDef def)
        {
            Owner = owner; Id = index; Origin = origin; this.def = def;
            XYZ z = direction.Normalize();
            XYZ x = Math.Abs(z.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
            CoordinateSystem = new Transform { Origin = origin, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
        }
        public Element Owner { get; }
        public int Id { get; }
        public XYZ Origin { get; }
        public Transform CoordinateSystem { get; }
        /// <summary>
        /// This stub always reports End, while Revit also reports other kinds, such as Curve.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        public FlowDirectionType Direction => def.Flow;
        public Domain Domain => def.Domain;
        public ConnectorProfileType Shape => def.Shape;
        /// <summary>
        /// Setting this writes into the definition that every instance of the family shares, so a
        /// change made through one instance shows on all of them. In Revit the size belongs to the
        /// one element.
        /// </summary>
        public double Radius { get => def.Radius; set => def.Radius = value; }
        public double Width => def.Width;
        public double Height => def.Height;

        public ConnectorSet AllRefs => new ConnectorSet(LinkedConnectors().ToList());
        public bool IsConnected => Owner.Links.TryGetValue(Id, out var l) && l.Count > 0;
        public bool IsConnectedTo(Connector other) => Owner.Links.TryGetValue(Id, out var l) && l.Contains(new KeyValuePair<int, int>(other.Owner.Id.IntegerValue, other.Id));

        public void ConnectTo(Connector other)
        {
            Owner.Changing("connection");
            other.Owner.Changing("connection");
            Owner.Link(Id, other.Owner.Id.IntegerValue, other.Id);
            other.Owner.Link(other.Id, Owner.Id.IntegerValue, Id);
        }
        public void DisconnectFrom(Connector other)
        {
            Owner.Changing("connection");
            other.Owner.Changing("connection");
            if (Owner.Links.TryGetValue(Id, out var a)) a.Remove(new KeyValuePair<int, int>(other.Owner.Id.IntegerValue, other.Id));
            if (other.Owner.Links.TryGetValue(other.Id, out var b)) b.Remove(new KeyValuePair<int, int>(Owner.Id.IntegerValue, Id));
        }

        IEnumerable<Connector> LinkedConnectors()
        {
            if (!Owner.Links.TryGetValue(Id, out var l)) yield break;
            foreach (var to in l)
            {
                Element e = Owner.Document.GetElement(new ElementId(to.Key));
                Connector c = e == null ? null : Document.ConnectorsOf(e).FirstOrDefault(k => k.Id == to.Value);
                if (c != null) yield return c;
            }
        }
    }
}
