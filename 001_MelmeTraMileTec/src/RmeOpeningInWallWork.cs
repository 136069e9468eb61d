using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MelmeTra.RvtCommon;

namespace MelmeTra.MileTec
{
    /// <summary>
    /// 穿墙开洞: cuts a rectangular opening where a duct, pipe or cable tray passes through a wall,
    /// its section plus the expand value on every side; openings in one wall nearer each other than
    /// the merge value become one. Each opening records (RmeElementIdListSchema) the runs it was cut
    /// for and each run the openings cut for it, so running again replaces instead of doubling,
    /// deleting touches only the add-in's openings, and the monitor can bring back an opening
    /// deleted by hand. Walls and runs that RmeOpeningExclude lists get none.
    /// </summary>
    public class RmeOpeningInWall
    {
        /// <summary>The schema RmeElementIdListSchema keeps its lists in.</summary>
        static readonly Guid RecordSchemaGuid = new Guid("62059E2A-CB2F-82AD-08B2-A68C156883B8");

        readonly ExternalCommandData _commandData;
        readonly Document _document;
        readonly RmeOpeningInWallUserExecuteType _userExecuteType;
        readonly double _expand, _minMerge;
        readonly HashSet<ElementId> _touchedRuns = new HashSet<ElementId>();
        RmeOpeningExclude _excludes;
        int _created, _deleted;

        public RmeOpeningInWall(ExternalCommandData commandData, RmeOpeningInWallUserExecuteType executeType)
            : this(commandData.Application.ActiveUIDocument.Document)
        {
            _commandData = commandData;
            _userExecuteType = executeType;
        }

        /// <summary>For the monitor: works on the document inside the updater's transaction.</summary>
        public RmeOpeningInWall(Document document)
        {
            _document = document;
            RmeOpeningSetting setting = new RmeOpeningSetting();
            setting.ReadFromSettingFile();
            _expand = setting.ExpandValueInMillimeter * ProjectConst.MilliMeter2Foot;
            _minMerge = setting.MinMergeValueInMillimeter * ProjectConst.MilliMeter2Foot;
        }

        /// <summary>Runs the user's action in one transaction; an empty pick cancels.</summary>
        public Result ExecuteUserSelect()
        {
            UIDocument uiDocument = _commandData.Application.ActiveUIDocument;
            View view = uiDocument.ActiveView;
            HashSet<ElementId> picked = null;
            try
            {
                if (_userExecuteType == RmeOpeningInWallUserExecuteType.CreateSelectedWall)
                    picked = Pick(uiDocument, new RmeOpeningSelWallFilter(), "请选择要开洞的墙体");
                else if (_userExecuteType == RmeOpeningInWallUserExecuteType.CreateSelectedMEPCurve)
                    picked = Pick(uiDocument, new RmeOpeningSelMEPCurveFilter(), "请选择要开洞的风管、管道、电缆桥架");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            if (picked != null && picked.Count == 0) return Result.Cancelled;

            using (Transaction t = new Transaction(_document, "MelmeTra_RmeOpeningInWall"))
            {
                t.Start();
                switch (_userExecuteType)
                {
                    case RmeOpeningInWallUserExecuteType.CreateAll:
                        Create(Walls(null), run => true);
                        break;
                    case RmeOpeningInWallUserExecuteType.CreateActiveView:
                        HashSet<ElementId> inView = new HashSet<ElementId>(Runs(view).Select(r => r.Id));
                        Create(Walls(view), run => inView.Contains(run.Id));
                        break;
                    case RmeOpeningInWallUserExecuteType.CreateSelectedWall:
                        Create(Walls(null).Where(w => picked.Contains(w.Id)), run => true);
                        break;
                    case RmeOpeningInWallUserExecuteType.CreateSelectedMEPCurve:
                        Create(Walls(null), run => picked.Contains(run.Id));
                        break;
                    case RmeOpeningInWallUserExecuteType.DeleteAll:
                        Delete(Openings(null));
                        break;
                    case RmeOpeningInWallUserExecuteType.DeleteActiveView:
                        Delete(Openings(view));
                        break;
                    default:
                        t.RollBack();
                        return Result.Failed;
                }
                SyncRuns();
                t.Commit();
            }
            TaskDialog.Show("穿墙开洞", "新建洞口 " + _created + " 个，删除洞口 " + _deleted + " 个");
            return Result.Succeeded;
        }

        /// <summary>
        /// The monitor's work on the changed elements: added or changed walls get the openings of
        /// every run through them; added or changed runs get theirs in every wall; after a deletion,
        /// openings cut for deleted runs follow them, and runs whose openings were deleted get them back.
        /// </summary>
        public void ExecuteMonitor(RmeOpeningInWallMonitorExecuteType executeType, ICollection<ElementId> elementIds)
        {
            HashSet<ElementId> ids = new HashSet<ElementId>(elementIds);
            if (executeType == RmeOpeningInWallMonitorExecuteType.WallAddedOrModified)
                Create(Walls(null).Where(w => ids.Contains(w.Id)), run => true);
            else if (executeType == RmeOpeningInWallMonitorExecuteType.MEPCurveAddedOrModified)
                Create(Walls(null), run => ids.Contains(run.Id));
            else if (executeType == RmeOpeningInWallMonitorExecuteType.MEPCurveDeleted)
            {
                HashSet<ElementId> restore = new HashSet<ElementId>(Runs(null)
                    .Where(r => (RecordOf(r) ?? new List<string>()).Any(o => ids.Contains(ToId(o)))).Select(r => r.Id));
                Create(Walls(null), run => restore.Contains(run.Id));
            }
            SyncRuns();
        }

        /// <summary>
        /// The list an element keeps in RmeElementIdListSchema (an opening: the runs it was cut for;
        /// a run: the openings cut for it), or null when it has none; reading writes nothing.
        /// </summary>
        public static IList<string> RecordOf(Element element)
        {
            Schema schema = Schema.Lookup(RecordSchemaGuid);
            return schema != null && element.GetEntity(schema).IsValid() ? new RmeElementIdListSchema(element).GetElementIdList() : null;
        }

        static HashSet<ElementId> Pick(UIDocument uiDocument, ISelectionFilter filter, string prompt)
        {
            return new HashSet<ElementId>(uiDocument.Selection.PickObjects(ObjectType.Element, filter, prompt).Select(r => r.ElementId));
        }

        static ElementId ToId(string id)
        {
            return new ElementId(int.Parse(id));
        }

        FilteredElementCollector Collect(View view, Type type)
        {
            return (view == null ? new FilteredElementCollector(_document) : new FilteredElementCollector(_document, view.Id)).OfClass(type);
        }

        List<Wall> Walls(View view)
        {
            return Collect(view, typeof(Wall)).Cast<Wall>().ToList();
        }

        List<MEPCurve> Runs(View view)
        {
            return Collect(view, typeof(MEPCurve)).Where(RmeMEPCurve.IsMEPCurve).Cast<MEPCurve>().ToList();
        }

        /// <summary>The add-in's openings (those that record runs), in the view or all.</summary>
        List<Opening> Openings(View view)
        {
            return Collect(view, typeof(Opening)).Cast<Opening>().Where(o => (RecordOf(o) ?? new List<string>()).Count > 0).ToList();
        }

        bool Excluded(List<string> excludedIds, Element element)
        {
            return excludedIds != null && excludedIds.Contains(element.Id.ToString());
        }

        void Create(IEnumerable<Wall> walls, Func<MEPCurve, bool> inScope)
        {
            if (_excludes == null) _excludes = new RmeOpeningExclude(_document);
            List<MEPCurve> runs = Runs(null);
            // Each wall changes only its own openings, so one collection serves every wall.
            List<Opening> openings = Openings(null);
            foreach (Wall wall in walls) Update(wall, runs, openings.Where(o => o.Host.Id == wall.Id).ToList(), inScope);
        }

        /// <summary>
        /// Recuts the wall's openings for the runs in scope and those it already has openings for;
        /// an opening that stays as it is is kept, the others are replaced.
        /// </summary>
        void Update(Wall wall, List<MEPCurve> runs, List<Opening> old, Func<MEPCurve, bool> inScope)
        {
            HashSet<string> recorded = new HashSet<string>(old.SelectMany(o => RecordOf(o)));
            List<Cut> cuts = new List<Cut>();
            if (!Excluded(_excludes.RmeExcludedWallIdList, wall))
                foreach (MEPCurve run in runs)
                    if ((inScope(run) || recorded.Contains(run.Id.ToString())) && !Excluded(_excludes.RmeExcludedMEPCurveIdList, run))
                    {
                        Cut cut = Crossing(wall, run);
                        if (cut != null) cuts.Add(cut);
                    }
            Merge(cuts);
            foreach (Cut cut in cuts)
            {
                Opening same = old.FirstOrDefault(o => cut.Matches(o));
                if (same != null)
                {
                    old.Remove(same);
                    continue;
                }
                Opening opening = _document.Create.NewOpening(wall, cut.Start, cut.End);
                new RmeElementIdListSchema(opening).SetElementIdList(cut.Runs);
                Touch(cut.Runs);
                _created++;
            }
            Delete(old);
        }

        void Delete(List<Opening> openings)
        {
            foreach (Opening opening in openings)
            {
                Touch(RecordOf(opening));
                _document.Delete(opening.Id);
                _deleted++;
            }
        }

        void Touch(IEnumerable<string> runIds)
        {
            foreach (string id in runIds) _touchedRuns.Add(ToId(id));
        }

        /// <summary>Writes into each run whose openings changed the openings now cut for it.</summary>
        void SyncRuns()
        {
            List<Opening> openings = Openings(null);
            foreach (ElementId id in _touchedRuns)
            {
                Element run = _document.GetElement(id);
                if (run == null) continue;
                List<string> now = openings.Where(o => RecordOf(o).Contains(id.ToString())).Select(o => o.Id.ToString()).ToList();
                if (!now.SequenceEqual(RecordOf(run) ?? new List<string>())) new RmeElementIdListSchema(run).SetElementIdList(now);
            }
            _touchedRuns.Clear();
        }

        /// <summary>
        /// Where the run's axis passes through the wall's location line (inside the run, within the
        /// wall), at a height within the wall: the opening for it, or null.
        /// </summary>
        Cut Crossing(Wall wall, MEPCurve run)
        {
            Curve wallLine = ((LocationCurve)wall.Location).Curve, runLine = ((LocationCurve)run.Location).Curve;
            XYZ p = runLine.GetEndPoint(0), r = runLine.GetEndPoint(1) - p;
            XYZ q = wallLine.GetEndPoint(0), s = wallLine.GetEndPoint(1) - q, qp = q - p;
            double cross = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(cross) < 1e-9) return null;
            double t = (qp.X * s.Y - qp.Y * s.X) / cross, u = (qp.X * r.Y - qp.Y * r.X) / cross;
            const double eps = 1e-6;
            if (t <= eps || t >= 1 - eps || u < -eps || u > 1 + eps) return null;

            double z = p.Z + r.Z * t;
            Level level = _document.GetElement(wall.LevelId) as Level;
            double bottom = (level != null ? level.Elevation : 0) + Size(wall, BuiltInParameter.WALL_BASE_OFFSET);
            double top = bottom + Size(wall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            if (z < bottom - eps || z > top + eps) return null;

            double d = Size(run, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM);
            double w = (d > 0 ? d : Size(run, BuiltInParameter.RBS_CURVE_WIDTH_PARAM, BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM)) / 2 + _expand;
            double h = (d > 0 ? d : Size(run, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)) / 2 + _expand;
            double along = u * new XYZ(s.X, s.Y, 0).GetLength();
            return new Cut(new XYZ(q.X, q.Y, 0), new XYZ(s.X, s.Y, 0).Normalize(), along - w, along + w, z - h, z + h, new List<string> { run.Id.ToString() });
        }

        static double Size(Element element, params BuiltInParameter[] parameters)
        {
            return parameters.Select(element.get_Parameter).Where(p => p != null).Select(p => p.AsDouble()).FirstOrDefault(v => v > 0);
        }

        /// <summary>Joins openings nearer each other than the merge value into one covering both.</summary>
        void Merge(List<Cut> cuts)
        {
            for (int i = 0; i < cuts.Count; i++)
                for (int j = i + 1; j < cuts.Count; j++)
                    if (cuts[i].GapTo(cuts[j]) < _minMerge)
                    {
                        cuts[i] = cuts[i].Union(cuts[j]);
                        cuts.RemoveAt(j);
                        i = -1;
                        break;
                    }
        }

        /// <summary>An opening's rectangle in its wall: along the wall from its start, and height, in feet.</summary>
        class Cut
        {
            readonly XYZ _origin, _direction;
            readonly double _u0, _u1, _z0, _z1;
            public readonly List<string> Runs;

            public Cut(XYZ origin, XYZ direction, double u0, double u1, double z0, double z1, List<string> runs)
            {
                _origin = origin; _direction = direction; _u0 = u0; _u1 = u1; _z0 = z0; _z1 = z1;
                Runs = runs.OrderBy(int.Parse).ToList();
            }

            public XYZ Start { get { return _origin + _direction * _u0 + XYZ.BasisZ * _z0; } }
            public XYZ End { get { return _origin + _direction * _u1 + XYZ.BasisZ * _z1; } }

            public double GapTo(Cut o)
            {
                double du = Math.Max(0, Math.Max(o._u0 - _u1, _u0 - o._u1)), dz = Math.Max(0, Math.Max(o._z0 - _z1, _z0 - o._z1));
                return Math.Sqrt(du * du + dz * dz);
            }

            public Cut Union(Cut o)
            {
                return new Cut(_origin, _direction, Math.Min(_u0, o._u0), Math.Max(_u1, o._u1), Math.Min(_z0, o._z0), Math.Max(_z1, o._z1), Runs.Concat(o.Runs).ToList());
            }

            public bool Matches(Opening opening)
            {
                IList<XYZ> rect = opening.BoundaryRect;
                return rect[0].IsAlmostEqualTo(Start, 1e-6) && rect[1].IsAlmostEqualTo(End, 1e-6) && RecordOf(opening).SequenceEqual(Runs);
            }
        }
    }
}
