// Stand-in for Revit's API (RevitAPI.dll): element filters and dynamic model updaters. On Commit,
// every registered updater runs on the added, changed and deleted elements its triggers match.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        public abstract bool PassesElement(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly BuiltInCategory category;
        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }
        public override bool PassesElement(Element e) => e.Category?.BuiltIn == category;
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        public override bool PassesElement(Element e) => type.IsInstanceOfType(e);
    }

    public class LogicalOrFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) { filters = new List<ElementFilter> { a, b }; }
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        public override bool PassesElement(Element e) => filters.Any(f => f.PassesElement(e));
    }

    public class AddInId
    {
        public AddInId(Guid guid) { GUID = guid; }
        public Guid GUID { get; }
        public Guid GetGUID() => GUID;
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public Guid GetGUID() => Guid;
        public override bool Equals(object o) => o is UpdaterId u && u.Guid == Guid && u.AddInId.GUID == AddInId.GUID;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public enum ChangePriority { Annotations, DoorsOpeningsWindows, FloorsRoofsStructuralWalls, GridsLevelsReferencePlanes, MEPAccessoriesFittingsSegmentsWires, MEPCalculations, MEPFixtures, MEPSystems, Rebar, RoomsSpacesZones, Structure, Views }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class ChangeType
    {
        internal enum Kind { Any, Addition, Deletion, Geometry, Parameter }
        internal Kind What;
        internal string ParameterName;
        internal bool Matches(HashSet<string> changes) =>
            What == Kind.Any || (What == Kind.Geometry && changes.Contains("geometry")) || (What == Kind.Parameter && changes.Contains(ParameterName));
    }

    public partial class Element
    {
        public static ChangeType GetChangeTypeAny() => new ChangeType { What = ChangeType.Kind.Any };
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType { What = ChangeType.Kind.Addition };
        public static ChangeType GetChangeTypeElementDeletion() => new ChangeType { What = ChangeType.Kind.Deletion };
        public static ChangeType GetChangeTypeGeometry() => new ChangeType { What = ChangeType.Kind.Geometry };
        public static ChangeType GetChangeTypeParameter(ElementId parameterId) =>
            new ChangeType { What = ChangeType.Kind.Parameter, ParameterName = ((BuiltInParameter)parameterId.IntegerValue).ToString() };
        public static ChangeType GetChangeTypeParameter(Parameter parameter) =>
            new ChangeType { What = ChangeType.Kind.Parameter, ParameterName = parameter.Definition.Name };
    }

    public class UpdaterData
    {
        readonly Document document;
        internal readonly List<ElementId> Added = new List<ElementId>(), Modified = new List<ElementId>(), Deleted = new List<ElementId>();
        internal readonly List<KeyValuePair<ElementId, ChangeType>> Triggered = new List<KeyValuePair<ElementId, ChangeType>>();
        internal UpdaterData(Document document) { this.document = document; }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => Added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => Modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => Deleted.ToList();
        public bool IsChangeTriggered(ElementId id, ChangeType changeType) =>
            Triggered.Any(t => t.Key == id && t.Value.What == changeType.What && t.Value.ParameterName == changeType.ParameterName);
    }

    public static class UpdaterRegistry
    {
        class Trigger { public Document Document; public ElementFilter Filter; public ChangeType Change; }
        static readonly Dictionary<UpdaterId, IUpdater> updaters = new Dictionary<UpdaterId, IUpdater>();
        static readonly Dictionary<UpdaterId, List<Trigger>> triggers = new Dictionary<UpdaterId, List<Trigger>>();
        static bool running;

        public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);
        /// <summary>
        /// isOptional is ignored here. In Revit, an optional updater that is missing gives no
        /// warning when a document it changed is opened.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            UpdaterId id = updater.GetUpdaterId();
            if (updaters.ContainsKey(id)) throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is already registered.");
            updaters[id] = updater;
            triggers[id] = new List<Trigger>();
        }
        public static void UnregisterUpdater(UpdaterId id) { Known(id); updaters.Remove(id); triggers.Remove(id); }
        public static bool IsUpdaterRegistered(UpdaterId id) => updaters.ContainsKey(id);
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => Known(id).Add(new Trigger { Filter = filter, Change = change });
        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change) => Known(id).Add(new Trigger { Document = document, Filter = filter, Change = change });
        public static void RemoveAllTriggers(UpdaterId id) => Known(id).Clear();

        static List<Trigger> Known(UpdaterId id) =>
            triggers.TryGetValue(id, out var list) ? list : throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.");

        /// <summary>Runs each updater whose triggers match what the committing transaction changed.</summary>
        internal static void Run(Document document, Transaction t)
        {
            if (running) return;
            running = true;
            try
            {
                // Updaters run in the dictionary's order and their change priority is never read;
                // Revit orders updaters by ChangePriority.
                foreach (var u in updaters.ToList())
                {
                    if (!triggers.TryGetValue(u.Key, out var list)) continue;
                    UpdaterData data = new UpdaterData(document);
                    foreach (Trigger tr in list.Where(tr => tr.Document == null || tr.Document == document).ToList())
                    {
                        if (tr.Change.What == ChangeType.Kind.Addition)
                            Collect(data, data.Added, tr, t.Added.Select(i => document.GetElement(new ElementId(i))));
                        else if (tr.Change.What == ChangeType.Kind.Deletion)
                            Collect(data, data.Deleted, tr, t.Deleted.Values);
                        else
                            Collect(data, data.Modified, tr, t.Modified.Where(m => tr.Change.Matches(m.Value)).Select(m => document.GetElement(new ElementId(m.Key))));
                    }
                    if (data.Triggered.Count > 0) u.Value.Execute(data);
                }
            }
            finally { running = false; }
        }

        static void Collect(UpdaterData data, List<ElementId> into, Trigger tr, IEnumerable<Element> elements)
        {
            foreach (Element e in elements.Where(e => e != null && tr.Filter.PassesElement(e)).ToList())
            {
                if (!into.Contains(e.Id)) into.Add(e.Id);
                data.Triggered.Add(new KeyValuePair<ElementId, ChangeType>(e.Id, tr.Change));
            }
        }
    }
}
