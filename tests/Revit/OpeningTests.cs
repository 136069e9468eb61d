using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MelmeTra.MileTec;
using Xunit;
using T = MelmeTra.MileTec.RmeOpeningInWallUserExecuteType;

namespace MelmeTra.Tests.Revit
{
    /// <summary>
    /// Wall openings: the six actions as the command runs them after its (WPF) window, the settings
    /// and exclusions as the settings window edits them, and the updater from the host's start.
    /// Walls 11 (level 1) and 12 (level 3) are crossed by pipe 21 and duct 22 (close enough to
    /// merge) and tray 23 (level 3); pipe 24 passes above, pipe 25 is excluded, pipe 26 ends at
    /// wall 11; opening 31 is drawn by hand.
    /// </summary>
    public class OpeningTests : IDisposable
    {
        /// <summary>
        /// Levels 1 and 3 both lie at 0. The ProjectInfo entity is the exclusion store: the
        /// WALL@MEPCURVE marker followed by pipe 25, listed twice.
        /// </summary>
        const string Model = "<Model activeView='2'><Level id='1' elevation='0'/><ViewPlan id='2' level='1'/><Level id='3' elevation='0'/>" +
            "<ProjectInfo id='4'><p n='PROJECT_NAME' v='P'/><entity schema='62059E2A-CB2F-82AD-08B2-A68C156883B8' name='RmeElementIdListSchema'>" +
            "<f n='RmeElementIdListSchema_ElementIdListField'><v>WALL@MEPCURVE</v><v>25</v><v>25</v></f></entity></ProjectInfo>" +
            "<WallType id='5' width='200'/><PipeType id='6' diameter='100'/><DuctType id='7' width='400' height='300'/><CableTrayType id='8' width='300' height='100'/>" +
            "<Wall id='11' type='5' level='1' start='0,0,0' end='30,0,0' height='3000'/><Wall id='12' type='5' level='3' start='0,10,0' end='30,10,0' height='3000'/>" +
            "<Pipe id='21' type='6' level='1' start='5,-5,5' end='5,15,5' diameter='100'/><Duct id='22' type='7' level='1' start='6.2,-5,5' end='6.2,15,5' width='400' height='300'/>" +
            "<CableTray id='23' type='8' level='3' start='20,-5,5' end='20,15,5' width='300' height='100'/><Pipe id='24' type='6' level='1' start='15,-5,12' end='15,15,12' diameter='100'/>" +
            "<Pipe id='25' type='6' level='1' start='25,-5,5' end='25,15,5' diameter='100'/><Pipe id='26' type='6' level='1' start='10,0,5' end='10,8,5' diameter='100'/>" +
            "<Opening id='31' host='11' level='1' min='28,0,1' max='29,0,2'/></Model>";
        /// <summary>
        /// With the defaults, 21 and 22 are merged and 23 is cut on both walls; 24, 25 and 26 get
        /// nothing; opening 31 has no record.
        /// </summary>
        const string AllCut = "11:21+22 11:23 11:手绘 12:21+22 12:23";

        readonly string folder = Path.Combine(Path.GetTempPath(), "melmetra-" + Guid.NewGuid().ToString("N"));
        readonly string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public OpeningTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            Directory.Delete(folder, true);
        }

        Document Open()
        {
            string path = Path.Combine(folder, "model.xml");
            // Written again on every call, so each test starts from the same model.
            File.WriteAllText(path, Model);
            return Document.Open(path);
        }

        static Result Act(Document d, T type, string typed = "")
        {
            TextReader oldIn = Console.In;
            // Picks are read from Console.In, which is restored even if the command throws.
            Console.SetIn(new StringReader(typed));
            try { return new RmeOpeningInWall(new ExternalCommandData(new UIApplication(new UIDocument(d))), type).ExecuteUserSelect(); }
            finally { Console.SetIn(oldIn); }
        }

        static IEnumerable<Opening> Openings(Document d) => new FilteredElementCollector(d).OfClass(typeof(Opening)).Cast<Opening>();
        /// <summary>An opening as "wall:runs it was cut for".</summary>
        static string Record(Opening o) => o.Host.Id + ":" + string.Join("+", RmeOpeningInWall.RecordOf(o) ?? new[] { "手绘" });
        /// <summary>
        /// Ordinal sort, so the expected strings do not depend on the culture.
        /// </summary>
        static string Records(Document d) => string.Join(" ", Openings(d).Select(Record).OrderBy(s => s, StringComparer.Ordinal));
        static Opening Find(Document d, string record) => Openings(d).Single(o => Record(o) == record);

        static void SizeIs(Opening o, double width, double height, XYZ centre)
        {
            IList<XYZ> r = o.BoundaryRect;
            // Width is the horizontal distance between the two corners and height their Z
            // difference, both converted from feet to mm.
            Assert.Equal(width, new XYZ(r[1].X - r[0].X, r[1].Y - r[0].Y, 0).GetLength() * 304.8, 3);
            Assert.Equal(height, (r[1].Z - r[0].Z) * 304.8, 3);
            Assert.True(((r[0] + r[1]) / 2).IsAlmostEqualTo(centre, 1e-6));
        }

        static void Change(Document d, Action<Document> change)
        {
            // The updaters react to a commit, so every change made here goes through one
            // transaction.
            Transaction t = new Transaction(d, "test");
            t.Start();
            change(d);
            t.Commit();
        }

        static RmeOpeningUpdater Register(RmeOpeningMonitorSetting setting)
        {
            // A new AddInId each time, so every registration gets its own updater id.
            RmeOpeningUpdater u = new RmeOpeningUpdater(new AddInId(Guid.NewGuid())) { OpeningMonitorSetting = setting };
            UpdaterRegistry.RegisterUpdater(u);
            u.AddAllTriggers();
            return u;
        }

        [Theory]
        [InlineData(T.CreateAll, "", false, AllCut)]
        [InlineData(T.CreateActiveView, "", false, "11:21+22 11:手绘")]
        [InlineData(T.CreateSelectedWall, "12\n", false, "11:手绘 12:21+22 12:23")]
        [InlineData(T.CreateSelectedMEPCurve, "11 23\n", false, "11:23 11:手绘 12:23")]
        [InlineData(T.DeleteAll, "", true, "11:手绘")]
        [InlineData(T.DeleteActiveView, "", true, "11:手绘 12:21+22 12:23")]
        public void Each_action_cuts_or_deletes_the_openings_in_its_scope(T type, string picks, bool cutFirst, string records)
        {
            Document d = Open();
            // The delete actions run on a model that has already been cut.
            if (cutFirst) Act(d, T.CreateAll);
            Assert.Equal(Result.Succeeded, Act(d, type, picks));
            Assert.Equal(records, Records(d));
        }

        [Fact]
        public void Openings_are_sized_centred_and_cut_again_without_doubling()
        {
            Document d = Open();
            Act(d, T.CreateAll);
            // The 300×100 tray plus the default 50 mm on each side gives 400×200.
            SizeIs(Find(d, "11:23"), 400, 200, new XYZ(20, 0, 5));
            // Pipe 21 reaches 50 + 50 mm from its axis and duct 22 reaches 200 + 50 mm; their
            // outlines are 365.76 − 350 ≈ 15.8 mm apart.
            double u0 = 5 - 100 / 304.8, u1 = 6.2 + 250 / 304.8;
            SizeIs(Find(d, "12:21+22"), (u1 - u0) * 304.8, 400, new XYZ((u0 + u1) / 2, 10, 5));
            string first = Path.Combine(folder, "first.xml"), second = Path.Combine(folder, "second.xml");
            d.Save(first);
            Act(d, T.CreateAll);
            d.Save(second);
            // A second CreateAll leaves the saved model identical, so no opening is doubled.
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
            // An empty pick, or a pick that is a pipe rather than a wall, cancels the action.
            Assert.Equal(Result.Cancelled, Act(d, T.CreateSelectedWall, "\n"));
            Assert.Equal(Result.Cancelled, Act(d, T.CreateSelectedWall, "21\n"));
        }

        [Fact]
        public void Settings_and_exclusions_are_written_read_back_and_followed()
        {
            RmeOpeningSetting s = new RmeOpeningSetting();
            s.ReadFromSettingFile();
            // The defaults when no setting file exists.
            Assert.Equal(new[] { 50, 100 }, new[] { s.ExpandValueInMillimeter, s.MinMergeValueInMillimeter });
            s.ExpandValueInMillimeter = 20;
            s.MinMergeValueInMillimeter = 10;
            s.OpeningMonitorSetting.MonitorPipeDeleted = false;
            s.WriteToSettingFile();
            Assert.True(File.Exists(Path.Combine(folder, "FENVIRIX", "Revit MEP AddIn MelmeTra_2014", "RmeOpeningSetting.ini")));
            s = new RmeOpeningSetting();
            s.ReadFromSettingFile();
            Assert.Equal(new[] { 20, 10 }, new[] { s.ExpandValueInMillimeter, s.MinMergeValueInMillimeter });
            Assert.False(s.OpeningMonitorSetting.MonitorPipeDeleted);
            Assert.True(s.OpeningMonitorSetting.MonitorPipeAdded);

            Document d = Open();
            Act(d, T.CreateAll);
            // With 20 mm expansion and a 10 mm merge value, 21 and 22 are now 75.8 mm apart and
            // are cut separately.
            Assert.Equal("11:21 11:22 11:23 11:手绘 12:21 12:22 12:23", Records(d));
            // 300 + 2·20 = 340 and 100 + 2·20 = 140.
            SizeIs(Find(d, "11:23"), 340, 140, new XYZ(20, 0, 5));

            // As RmeOpeningSetWnd edits them, each in its own transaction; an unchanged store is not written.
            Action<Action<RmeOpeningExclude>> exclude = edit => Change(d, x =>
            {
                RmeOpeningExclude e = new RmeOpeningExclude(x);
                edit(e);
                e.WriteToDocument();
            });
            // The duplicate 25 is read once; nothing is edited, so the raw list stays as it was.
            exclude(e => Assert.Equal(new[] { "25" }, e.RmeExcludedMEPCurveIdList));
            Assert.Equal(new[] { "WALL@MEPCURVE", "25", "25" }, RmeOpeningInWall.RecordOf(d.ProjectInformation));
            exclude(e => { e.AddExcludedWall("12"); e.AddExcludedMEPCurve("23"); });
            // Written as walls, then the marker, then curves.
            Assert.Equal(new[] { "12", "WALL@MEPCURVE", "25", "23" }, RmeOpeningInWall.RecordOf(d.ProjectInformation));
            exclude(e => e.RemoveAllExcludedMEPCurve());
            // With no excluded curves left, the marker is dropped too.
            Assert.Equal(new[] { "12" }, RmeOpeningInWall.RecordOf(d.ProjectInformation));
            Act(d, T.CreateAll);
            // Wall 12 is excluded now, and pipe 25 is cut once its exclusion is gone.
            Assert.Equal("11:21 11:22 11:23 11:25 11:手绘", Records(d));
        }

        [Fact]
        public void Marker_rename_rebuilds_the_triggers_and_puts_the_name_back()
        {
            Document d = Open();
            // The model starts with no cut openings, so with DuctModified off the first move cuts
            // nothing.
            RmeOpeningUpdater u = Register(new RmeOpeningMonitorSetting { MonitorDuctModified = false });
            try
            {
                Change(d, x => ElementTransformUtils.MoveElement(x, new ElementId(22), new XYZ(0.1, 0, 0)));
                Assert.Equal("11:手绘", Records(d));
                // As RmeOpeningSetWnd: the new flags to the updater, then NotifyToUpdaterIfMonitorSettingHasChangedByUser.
                u.OpeningMonitorSetting = new RmeOpeningMonitorSetting();
                // The updater, seeing the notification name, rebuilds its triggers and restores
                // the saved name.
                Change(d, x => { u.ProjectInfoName = x.ProjectInformation.Name; x.ProjectInformation.Name = u.NotifyMonitorSettingChangedByUser; });
                Assert.Equal("P", d.ProjectInformation.Name);
                Change(d, x => ElementTransformUtils.MoveElement(x, new ElementId(22), new XYZ(0.1, 0, 0)));
                Assert.Equal("11:22 11:手绘 12:22", Records(d));
            }
            finally { UpdaterRegistry.UnregisterUpdater(u.GetUpdaterId()); }
        }

        [Fact]
        public void Each_monitor_flag_follows_its_own_change_only()
        {
            // For each flag, runs once with only that flag on and once with only that flag off.
            foreach (PropertyInfo flag in typeof(RmeOpeningMonitorSetting).GetProperties())
                foreach (bool on in new[] { true, false })
                {
                    string kind = flag.Name.Substring("Monitor".Length);
                    Document d = Open();
                    // The Deleted kinds need cut openings to exist before the change.
                    if (kind.EndsWith("Deleted")) Act(d, T.CreateAll);
                    RmeOpeningMonitorSetting setting = new RmeOpeningMonitorSetting();
                    foreach (PropertyInfo p in flag.DeclaringType.GetProperties()) p.SetValue(setting, (p == flag) == on);
                    string before = Records(d);
                    RmeOpeningUpdater u = Register(setting);
                    try { Change(d, x => Make(x, kind)); }
                    finally { UpdaterRegistry.UnregisterUpdater(u.GetUpdaterId()); }
                    // A deleted opening comes back; any other change recuts.
                    Assert.True((Records(d) != before) == (on != (kind == "OpeningDeleted")), flag.Name + " " + on);
                }
        }

        static void Make(Document x, string kind)
        {
            // A new curve at x = 15 ft and z = 5 ft, crossing both walls.
            XYZ a = new XYZ(15, -5, 5), b = new XYZ(15, 15, 5);
            int id = kind.StartsWith("Wall") ? 12 : kind.StartsWith("Duct") ? 22 : kind.StartsWith("Pipe") ? 21 : kind.StartsWith("CableTray") ? 23
                : Openings(x).First(o => !Record(o).EndsWith("手绘")).Id.IntegerValue;
            if (kind == "WallAdded") Wall.Create(x, Line.CreateBound(new XYZ(0, 5, 0), new XYZ(30, 5, 0)), new ElementId(1), false);
            else if (kind == "DuctAdded") x.Create.NewDuct(a, b, (DuctType)x.GetElement(new ElementId(7)));
            else if (kind == "PipeAdded") x.Create.NewPipe(a, b, (PipeType)x.GetElement(new ElementId(6)));
            else if (kind == "CableTrayAdded") CableTray.Create(x, new ElementId(8), a, b, new ElementId(3));
            else if (kind == "DuctModified") x.GetElement(new ElementId(id)).get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).SetValueString("500");
            else if (kind.EndsWith("Deleted")) x.Delete(new ElementId(id));
            else ElementTransformUtils.MoveElement(x, new ElementId(id), new XYZ(0.1, 0, 0));
        }

        [Fact]
        public void Host_start_registers_the_updater_that_cuts_openings_for_new_ducts()
        {
            const string model = "<Model activeView='2'><Level id='1' elevation='0'/><ViewPlan id='2' level='1'/><ProjectInfo id='3'/>" +
                "<WallType id='4' width='200'/><DuctType id='5' width='400' height='300'/>" +
                "<Wall id='6' type='4' level='1' start='0,5,0' end='30,5,0' height='3000' baseOffset='-1000'/></Model>";
            // Written to the ini file that the host reads at startup.
            RmeOpeningSetting s = new RmeOpeningSetting { ExpandValueInMillimeter = 100 };
            s.WriteToSettingFile();
            Run run = Run.Command(model, "RmeTestCommand", "3\n");
            Assert.Contains("RmeApplicationDocumentChanged.OnStartup: Succeeded", run.Output);
            // Once the run is over, the updater is no longer registered.
            Assert.False(UpdaterRegistry.IsUpdaterRegistered(RmeApplicationDocumentChanged.OpeningUpdater.GetUpdaterId()));
            Assert.Equal("6:9", Records(run.Model));
            // 400 + 2·100 = 600 and 300 + 2·100 = 500.
            SizeIs(run.All<Opening>().Single(), 600, 500, new XYZ(10, 5, 0));
            // The run's folder is deleted here, in addition to the test's own.
            Directory.Delete(run.Folder, true);

            // With DuctAdded off, the new duct gets no opening.
            s.OpeningMonitorSetting.MonitorDuctAdded = false;
            s.WriteToSettingFile();
            run = Run.Command(model, "RmeTestCommand", "3\n");
            Assert.Empty(run.All<Opening>());
            Directory.Delete(run.Folder, true);
        }
    }
}
