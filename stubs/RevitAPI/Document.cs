// Stand-in for Revit's API (RevitAPI.dll): the document, its model file, transactions, collectors
// and element creation. Revit is the host program and can't be had here; this plain replacement
// keeps the model in memory and reads and writes it as a plain XML file (see stubs/README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

// The host stand-in rolls back a transaction a command left open, as Revit does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RevitHost")]

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        internal readonly SortedDictionary<int, Element> Elements = new SortedDictionary<int, Element>();
        int nextId = 1;
        internal Transaction ActiveTransaction;
        internal readonly List<int> PreSelection = new List<int>();
        internal ElementId ActiveViewId = ElementId.InvalidElementId;

        public Document()
        {
            Application = new Autodesk.Revit.ApplicationServices.Application();
            Create = new Autodesk.Revit.Creation.Document(this);
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public string PathName { get; private set; } = "";
        public string Title => System.IO.Path.GetFileNameWithoutExtension(PathName);
        public bool IsModifiable => ActiveTransaction != null;
        public View ActiveView => GetElement(ActiveViewId) as View;
        public ProjectInfo ProjectInformation => Elements.Values.OfType<ProjectInfo>().FirstOrDefault();

        public Element GetElement(ElementId id) => id != null && Elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;
        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);
        public Element GetElement(string uniqueId) => int.TryParse(uniqueId, out int i) ? GetElement(new ElementId(i)) : null;

        public ICollection<ElementId> Delete(ElementId id) => Delete(new List<ElementId> { id });

        /// <summary>Deletes the elements and what depends on them (hosted openings, tags, insulation), and breaks their connections.</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            List<ElementId> gone = new List<ElementId>();
            Queue<ElementId> todo = new Queue<ElementId>(ids);
            while (todo.Count > 0)
            {
                Element e = GetElement(todo.Dequeue());
                if (e == null || gone.Contains(e.Id)) continue;
                RecordDeleted(e);
                gone.Add(e.Id);
                foreach (var link in e.Links.SelectMany(l => l.Value))
                    if (GetElement(new ElementId(link.Key)) is Element other)
                        foreach (var list in other.Links.Values) list.RemoveAll(p => p.Key == e.Id.IntegerValue);
                foreach (Element d in Elements.Values.Where(d => d.DependsOn == e.Id)) todo.Enqueue(d.Id);
                Elements.Remove(e.Id.IntegerValue);
            }
            return gone;
        }

        public bool LoadFamily(string filename, out Family family)
        {
            CheckModifiable();
            string name = System.IO.Path.GetFileNameWithoutExtension(filename.Replace('\\', '/'));
            family = null;
            if (Elements.Values.OfType<Family>().Any(f => f.Name == name)) return false;
            family = Family.Load(this, filename);
            return true;
        }

        public void Regenerate() { }

        internal void CheckModifiable()
        {
            if (ActiveTransaction == null)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        internal T AddElement<T>(T e) where T : Element
        {
            CheckModifiable();
            e.Id = new ElementId(nextId++);
            e.Document = this;
            Elements[e.Id.IntegerValue] = e;
            ActiveTransaction.Added.Add(e.Id.IntegerValue);
            return e;
        }

        internal void RecordModified(Element e, string what)
        {
            if (!Elements.ContainsKey(e.Id.IntegerValue)) return;
            CheckModifiable();
            if (ActiveTransaction.Added.Contains(e.Id.IntegerValue)) return;
            if (!ActiveTransaction.Modified.TryGetValue(e.Id.IntegerValue, out var set)) ActiveTransaction.Modified[e.Id.IntegerValue] = set = new HashSet<string>();
            set.Add(what);
        }

        void RecordDeleted(Element e)
        {
            CheckModifiable();
            if (!ActiveTransaction.Added.Remove(e.Id.IntegerValue)) ActiveTransaction.Deleted[e.Id.IntegerValue] = e;
            ActiveTransaction.Modified.Remove(e.Id.IntegerValue);
        }

        // ---- the model file ----
        public static Document Open(string path)
        {
            Document doc = new Document();
            doc.Load(XElement.Load(path));
            doc.PathName = System.IO.Path.GetFullPath(path);
            return doc;
        }

        public void Save(string path) => ToXml().Save(path);

        internal XElement ToXml()
        {
            XElement x = new XElement("Model");
            if (ActiveViewId != ElementId.InvalidElementId) x.SetAttributeValue("activeView", ActiveViewId.IntegerValue);
            if (PreSelection.Count > 0) x.SetAttributeValue("selection", string.Join(" ", PreSelection));
            foreach (Element e in Elements.Values) x.Add(e.Write());
            return x;
        }

        internal void Load(XElement x)
        {
            Elements.Clear();
            foreach (XElement ex in x.Elements())
            {
                if (!Element.Kinds.TryGetValue(ex.Name.LocalName, out Type kind)) throw new FormatException("Unknown element kind in the model file: " + ex.Name.LocalName);
                Element e = (Element)Activator.CreateInstance(kind, true);
                e.Id = new ElementId((int)ex.Attribute("id"));
                e.Read(ex);
                e.Document = this;
                Elements[e.Id.IntegerValue] = e;
            }
            nextId = Elements.Count == 0 ? 1 : Elements.Keys.Max() + 1;
            ActiveViewId = x.Attribute("activeView") != null ? new ElementId((int)x.Attribute("activeView")) : (Elements.Values.OfType<View>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId);
            PreSelection.Clear();
            PreSelection.AddRange(((string)x.Attribute("selection") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
        }
    }

    public partial class Element
    {
        /// <summary>The element this one is deleted with (a host), if any.</summary>
        internal virtual ElementId DependsOn => ElementId.InvalidElementId;
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    /// <summary>
    /// Changes to the model need a started transaction. Commit runs the registered updaters on
    /// what changed; RollBack puts the model back as it was at Start.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly Document document;
        string name;
        TransactionStatus status = TransactionStatus.Uninitialized;
        XElement before;
        internal readonly HashSet<int> Added = new HashSet<int>();
        internal readonly Dictionary<int, HashSet<string>> Modified = new Dictionary<int, HashSet<string>>();
        internal readonly Dictionary<int, Element> Deleted = new Dictionary<int, Element>();

        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { this.document = document; this.name = name; }
        public string GetName() => name;
        public void SetName(string value) => name = value;
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;
        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;
        public bool IsValidObject => true;

        public TransactionStatus Start(string transactionName) { name = transactionName; return Start(); }
        public TransactionStatus Start()
        {
            if (document.ActiveTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already started in this document.");
            if (status != TransactionStatus.Uninitialized)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            before = document.ToXml();
            document.ActiveTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            UpdaterRegistry.Run(document, this);
            document.ActiveTransaction = null;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            document.Load(before);
            document.ActiveTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document document;
        readonly List<Func<Element, bool>> rules = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { this.document = document; }
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            this.document = document;
            View view = document.GetElement(viewId) as View ?? throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.");
            rules.Add(e => !(e is ElementType) && !(e is View) && !(e is Family) && e.Category != null && view.Shows(e));
        }

        public FilteredElementCollector OfClass(Type type) { rules.Add(type.IsInstanceOfType); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { rules.Add(e => e.Category?.BuiltIn == category); return this; }
        public FilteredElementCollector OfCategoryId(ElementId categoryId) { rules.Add(e => e.Category != null && e.Category.Id == categoryId); return this; }
        public FilteredElementCollector WherePasses(ElementFilter filter) { rules.Add(filter.PassesElement); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { rules.Add(e => !(e is ElementType)); return this; }
        public FilteredElementCollector WhereElementIsElementType() { rules.Add(e => e is ElementType); return this; }

        IEnumerable<Element> Matches => document.Elements.Values.Where(e => rules.All(r => r(e))).ToList();
        public IList<Element> ToElements() => Matches.ToList();
        public ICollection<ElementId> ToElementIds() => Matches.Select(e => e.Id).ToList();
        public Element FirstElement() => Matches.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => Matches.Count();
        public IEnumerator<Element> GetEnumerator() => Matches.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            document.GetElement(elementToRotate).Location.Rotate(axis, angle);
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            document.GetElement(elementToMove).Location.Move(translation);
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public class Application
    {
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        public string VersionNumber => "2014";
        /// <summary>Revit's library folders (name to folder); the stand-in has none set.</summary>
        public IDictionary<string, string> GetLibraryPaths() => new Dictionary<string, string>();
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using DB = Autodesk.Revit.DB;

    public class Application
    {
        public Line NewLine(XYZ start, XYZ end, bool bound)
        {
            Line l = Line.CreateBound(start, end);
            if (!bound) l.MakeUnbound();
            return l;
        }
        public Line NewLineBound(XYZ start, XYZ end) => Line.CreateBound(start, end);
        public Line NewLineUnbound(XYZ origin, XYZ direction) => Line.CreateUnbound(origin, direction);
    }

    public partial class Document
    {
        readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }

        public DetailCurve NewDetailCurve(View view, Curve curve)
        {
            DetailLine d = new DetailLine { OwnerViewId = view.Id };
            d.Location = new LocationCurve { Curve = curve };
            return doc.AddElement(d);
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            NewFamilyInstance(location, symbol, doc.ActiveView?.GenLevel, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (symbol == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("symbol");
            FamilyInstance f = new FamilyInstance { TypeIdValue = symbol.Id, LevelId = level?.Id ?? ElementId.InvalidElementId };
            f.Location = new LocationPoint { Point = location };
            return doc.AddElement(f);
        }

        public DB.Plumbing.Pipe NewPipe(XYZ startPoint, XYZ endPoint, DB.Plumbing.PipeType pipeType) =>
            MEPCurve.Make<DB.Plumbing.Pipe>(doc, startPoint, endPoint, pipeType);

        /// <summary>A pipe from the point to the connector, joined to it at its end and sized by it.</summary>
        public DB.Plumbing.Pipe NewPipe(XYZ point, Connector connector, DB.Plumbing.PipeType pipeType)
        {
            DB.Plumbing.Pipe p = MEPCurve.Make<DB.Plumbing.Pipe>(doc, point, connector.Origin, pipeType);
            if (connector.Radius > 0) p.Values[BuiltInParameter.RBS_PIPE_DIAMETER_PARAM.ToString()] = connector.Radius * 2;
            p.EndConnectors()[1].ConnectTo(connector);
            return p;
        }

        public DB.Mechanical.Duct NewDuct(XYZ startPoint, XYZ endPoint, DB.Mechanical.DuctType ductType) =>
            MEPCurve.Make<DB.Mechanical.Duct>(doc, startPoint, endPoint, ductType);

        /// <summary>
        /// As in Revit, an elbow between two runs whose ends don't meet stands where their centre lines
        /// cross, and each run's given end is lengthened or shortened to that point.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            if (connector1?.Owner is MEPCurve run1 && connector2?.Owner is MEPCurve run2 && !connector1.Origin.IsAlmostEqualTo(connector2.Origin)
                && Line.CreateUnbound(connector1.Origin, connector1.CoordinateSystem.BasisZ)
                       .Intersect(Line.CreateUnbound(connector2.Origin, connector2.CoordinateSystem.BasisZ), out IntersectionResultArray r) == SetComparisonResult.Overlap)
            {
                connector1 = run1.MoveEnd(connector1.Id, r[0].XYZPoint);
                connector2 = run2.MoveEnd(connector2.Id, r[0].XYZPoint);
            }
            return NewFitting(connector1, connector2);
        }
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) => NewFitting(connector1, connector2, connector3);
        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) => NewFitting(connector1, connector2, connector3, connector4);

        /// <summary>
        /// A fitting with one connector facing each given connector, at its origin and of its size,
        /// joined to it; it stands at the middle of those origins.
        /// </summary>
        FamilyInstance NewFitting(params Connector[] connectors)
        {
            if (connectors.Any(c => c == null)) throw new Autodesk.Revit.Exceptions.ArgumentNullException("connector");
            if (connectors.Select(c => c.Owner.Id).Distinct().Count() != connectors.Length)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The connectors must belong to different elements.");
            Domain domain = connectors[0].Domain;
            FamilyInstance f = new FamilyInstance
            {
                CategoryId = domain == Domain.DomainHvac ? BuiltInCategory.OST_DuctFitting : domain == Domain.DomainCableTrayConduit ? BuiltInCategory.OST_CableTrayFitting : BuiltInCategory.OST_PipeFitting,
                Name = connectors.Length == 2 ? "Elbow" : connectors.Length == 3 ? "Tee" : "Cross",
                LevelId = connectors[0].Owner.LevelId,
            };
            XYZ centre = connectors.Aggregate(XYZ.Zero, (s, c) => s + c.Origin) / connectors.Length;
            f.Location = new LocationPoint { Point = centre };
            foreach (Connector c in connectors)
                f.OwnConnectors.Add(new ConnectorDef
                {
                    Origin = c.Origin, Direction = c.CoordinateSystem.BasisZ.Negate(), Domain = c.Domain,
                    Radius = c.Radius, Width = c.Width, Height = c.Height, Shape = c.Shape
                });
            doc.AddElement(f);
            List<Connector> own = f.Connectors;
            for (int i = 0; i < connectors.Length; i++) own[i].ConnectTo(connectors[i]);
            return f;
        }
    }
}
