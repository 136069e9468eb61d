// Stand-in for Revit's UI API (RevitAPIUI.dll). Revit is the host program and can't be had here:
// the user's side runs in the terminal. Picks print their prompt and read element ids or points
// ("x,y,z" in feet) from standard input; an empty answer is Esc. TaskDialog prints, and with
// command links reads the number of the chosen link.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument.ActiveView;
        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
    }

    public class UIApplication
    {
        public UIApplication(UIDocument document) { ActiveUIDocument = document; document.Application = this; }
        public UIDocument ActiveUIDocument { get; }
        public Autodesk.Revit.ApplicationServices.Application Application => ActiveUIDocument.Document.Application;
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(AddInId activeAddInId) { ActiveAddInId = activeAddInId; }
        public AddInId ActiveAddInId { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(this); }
        public Document Document { get; }
        public UIApplication Application { get; internal set; }
        public Selection.Selection Selection { get; }
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (Document.IsModifiable) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The active view can't be changed while a transaction is open.");
                Document.ActiveViewId = value.Id;
            }
        }
        /// <summary>
        /// This does nothing here; in Revit it redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }
    [Flags] public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public class TaskDialog
    {
        readonly SortedDictionary<TaskDialogCommandLinkId, string> links = new SortedDictionary<TaskDialogCommandLinkId, string>();
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.Close;
        public void AddCommandLink(TaskDialogCommandLinkId id, string text) => links[id] = text;

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("[" + title + "] " + mainInstruction);
            return TaskDialogResult.Close;
        }

        /// <summary>Prints the dialog and its links, then reads the chosen link's number; any other answer is the default button.</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine("[" + Title + "] " + MainInstruction + (MainContent != null ? " " + MainContent : ""));
            int n = 1;
            foreach (var l in links) Console.WriteLine("  " + n++ + ") " + l.Value);
            if (links.Count == 0) return DefaultButton;
            Console.WriteLine("  (Enter: " + DefaultButton + ")");
            string answer = Console.ReadLine();
            if (int.TryParse(answer?.Trim(), out int k) && k >= 1 && k <= links.Count)
                return (TaskDialogResult)links.Keys.ElementAt(k - 1);
            return DefaultButton;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }
    [Flags] public enum ObjectSnapTypes { None = 0, Endpoints = 1, Midpoints = 2, Nearest = 4, WorkPlaneGrid = 8, Intersections = 16, Centers = 32, Perpendicular = 64, Tangents = 128, Quadrants = 256, Points = 512, CodePoints = 1024 }
    public enum PickBoxStyle { Crossing, Enclosing, Directional }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class PickedBox
    {
        public XYZ Min { get; internal set; }
        public XYZ Max { get; internal set; }
    }

    public class Selection
    {
        readonly UIDocument uiDocument;
        internal Selection(UIDocument uiDocument)
        {
            this.uiDocument = uiDocument;
            foreach (int id in uiDocument.Document.PreSelection)
                if (uiDocument.Document.GetElement(new ElementId(id)) is Element e) Elements.Insert(e);
        }
        Document Doc => uiDocument.Document;

        /// <summary>The elements selected before the command started (the model file's selection).</summary>
        public ElementSet Elements { get; } = new ElementSet();

        public Reference PickObject(ObjectType type) => PickObject(type, null, "Pick an element");
        public Reference PickObject(ObjectType type, string prompt) => PickObject(type, null, prompt);
        public Reference PickObject(ObjectType type, ISelectionFilter filter) => PickObject(type, filter, "Pick an element");
        /// <summary>
        /// The object type is ignored: every pick is a whole element. In Revit, the face, edge and
        /// point types pick those instead.
        /// </summary>
        public Reference PickObject(ObjectType type, ISelectionFilter filter, string prompt)
        {
            while (true)
            {
                List<Element> picked = ReadElements(prompt + " (id)");
                if (picked.Count == 1 && Allowed(picked[0], filter)) return new Reference(picked[0]);
                Console.WriteLine("  not a pickable element here");
            }
        }

        public IList<Reference> PickObjects(ObjectType type) => PickObjects(type, null, "Pick elements");
        public IList<Reference> PickObjects(ObjectType type, string prompt) => PickObjects(type, null, prompt);
        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter) => PickObjects(type, filter, "Pick elements");
        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter, string prompt) =>
            ReadElements(prompt + " (ids)").Where(e => Allowed(e, filter)).Select(e => new Reference(e)).ToList();

        public IList<Element> PickElementsByRectangle() => PickElementsByRectangle(null, "Pick elements by rectangle");
        public IList<Element> PickElementsByRectangle(string prompt) => PickElementsByRectangle(null, prompt);
        public IList<Element> PickElementsByRectangle(ISelectionFilter filter) => PickElementsByRectangle(filter, "Pick elements by rectangle");

        /// <summary>The elements of the active view that lie wholly inside the rectangle of two picked corners (in plan) and pass the filter.</summary>
        public IList<Element> PickElementsByRectangle(ISelectionFilter filter, string prompt)
        {
            XYZ a = ReadPoint(prompt + " (first corner)"), b = ReadPoint(prompt + " (opposite corner)");
            double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X), y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
            View view = Doc.ActiveView;
            return new FilteredElementCollector(Doc, view.Id).Where(e =>
            {
                BoundingBoxXYZ bb = e.get_BoundingBox(view);
                return bb != null && bb.Min.X >= x0 && bb.Max.X <= x1 && bb.Min.Y >= y0 && bb.Max.Y <= y1 && Allowed(e, filter);
            }).ToList();
        }

        public XYZ PickPoint() => PickPoint(ObjectSnapTypes.None, "Pick a point");
        public XYZ PickPoint(string prompt) => PickPoint(ObjectSnapTypes.None, prompt);
        public XYZ PickPoint(ObjectSnapTypes snapSettings) => PickPoint(snapSettings, "Pick a point");
        /// <summary>
        /// The snap settings are ignored here; in Revit they control what the picked point snaps
        /// to.
        /// </summary>
        public XYZ PickPoint(ObjectSnapTypes snapSettings, string prompt) => ReadPoint(prompt);

        public PickedBox PickBox(PickBoxStyle style) => PickBox(style, "Pick a box");
        /// <summary>
        /// The box style is ignored here, and Min and Max are the corners in the order they were
        /// typed, not sorted.
        /// </summary>
        public PickedBox PickBox(PickBoxStyle style, string prompt) =>
            new PickedBox { Min = ReadPoint(prompt + " (first corner)"), Max = ReadPoint(prompt + " (opposite corner)") };

        /// <summary>
        /// Only AllowElement is asked; AllowReference is never called here. Revit also asks
        /// AllowReference for picks of faces, edges and points.
        /// </summary>
        static bool Allowed(Element e, ISelectionFilter filter) => filter == null || filter.AllowElement(e);

        static string Ask(string prompt)
        {
            Console.WriteLine(prompt + ":");
            string line = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return line.Trim();
        }

        /// <summary>A point "x,y" or "x,y,z" in feet; without z it lies on the active view's level.</summary>
        XYZ ReadPoint(string prompt)
        {
            string text = Ask(prompt + " (x,y[,z] in feet)");
            XYZ p = XYZ.Parse(text);
            if (text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Length < 3 && Doc.ActiveView?.GenLevel is Level l)
                p = new XYZ(p.X, p.Y, l.Elevation);
            return p;
        }

        List<Element> ReadElements(string prompt)
        {
            while (true)
            {
                var ids = Ask(prompt).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                var found = ids.Select(s => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? Doc.GetElement(new ElementId(i)) : null).ToList();
                if (found.All(e => e != null)) return found;
                Console.WriteLine("  no such element");
            }
        }
    }
}
