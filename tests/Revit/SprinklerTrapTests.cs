using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Xunit;

namespace MelmeTra.Tests.Revit
{
    /// <summary>RmeSetSprinklers, ConnctorTo_OffSet, S_Trap_place and RmeTestCommand from the host; lengths in mm.</summary>
    public class SprinklerTrapTests : IDisposable
    {
        /// <summary>
        /// Ids 1 to 9 belong to this base model, so Made(run, 9) lists only what a command created.
        /// </summary>
        const string Start = "<Model activeView='2'><Level id='1' elevation='0'/><ViewPlan id='2' level='1'/><PipeType id='3' name='标准' diameter='25'/>" +
            "<Family id='4' category='OST_Sprinklers'><Connector direction='0,0,1' diameter='15'/></Family><FamilySymbol id='5' family='4'/>" +
            "<Wall id='7' start='-10,-10,0' end='40,-10,0'/><WallType id='8'/><DuctType id='9' width='400' height='300'/>";
        const string TrapName = "PVC-U-S 型存水弯 - 承插 - 排水";
        static readonly string Bin = Path.GetDirectoryName(typeof(SprinklerTrapTests).Assembly.Location);
        /// <summary>
        /// The GUID gives each test instance its own folder, and the old XDG_CONFIG_HOME is kept so
        /// Dispose can put it back.
        /// </summary>
        readonly string oldAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), temp = Path.Combine(Path.GetTempPath(), "melmetra-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Under Mono the application-data folder follows XDG_CONFIG_HOME, so this path is where
        /// the add-in reads its diameter table.
        /// </summary>
        string Table => Path.Combine(temp, "FENVIRIX", "Revit MEP AddIn MelmeTra_2014", "PipeDiameter.xml");

        /// <summary>%APPDATA% holds the shipped diameter table.</summary>
        public SprinklerTrapTests()
        {
            // Each test starts from the shipped table, so a test may rewrite this copy without
            // affecting the others.
            Directory.CreateDirectory(Path.GetDirectoryName(Table));
            File.Copy(Path.Combine(Bin, "PipeDiameter.xml"), Table);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", temp);
        }

        public void Dispose()
        {
            // Restore the variable before deleting, so later tests never resolve application data
            // into a removed folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldAppData);
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// 304.8 mm per foot, rounded to whole mm, e.g. 10.1706 ft gives "3100" and negatives keep
        /// their sign.
        /// </summary>
        static string Mm(double feet) => Math.Round(feet * 304.8).ToString();
        static string Mm(XYZ p) => Mm(p.X) + "," + Mm(p.Y) + "," + Mm(p.Z);
        /// <summary>
        /// The "R" format with the invariant culture round-trips the double through the model XML,
        /// e.g. 2800 mm gives about 9.1864 ft.
        /// </summary>
        static string Ft(double mm) => (mm / 304.8).ToString("R", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Ordinal sorting makes the compared strings independent of element order and culture.
        /// </summary>
        static string Sorted(params string[] items) => string.Join(" ", items.OrderBy(s => s, StringComparer.Ordinal));
        /// <summary>
        /// i is 0 or 1 for the two ends, in feet.
        /// </summary>
        static XYZ End(Pipe p, int i) => ((LocationCurve)p.Location).Curve.GetEndPoint(i);

        /// <summary>Sprinkler heads 2800 high, ids 11, 12, …, at the given x, y pairs.</summary>
        static string Heads(params double[] xy) => Start + string.Concat(Enumerable.Range(0, xy.Length / 2).Select(i =>
            "<FamilyInstance id='" + (11 + i) + "' type='5' level='1' point='" + Ft(xy[2 * i]) + "," + Ft(xy[2 * i + 1]) + "," + Ft(2800) + "'/>")) + "</Model>";

        /// <summary>The pipes as "end>end:diameter"; given z, those at that height with their ends in plan.</summary>
        static string Pipes(Run run, double? z = null) => Sorted(run.All<Pipe>().Where(p => z == null || Mm(End(p, 0).Z) == z + "" && Mm(End(p, 1).Z) == z + "")
            .Select(p => Sorted(new[] { End(p, 0), End(p, 1) }.Select(e => z == null ? Mm(e) : Mm(e.X) + "," + Mm(e.Y)).ToArray()).Replace(' ', '>') + ":" + Mm(p.Diameter)).ToArray());

        /// <summary>The elements made after id `after`: name (or kind) and place.</summary>
        static string Made(Run run, int after) => Sorted(run.All<Element>().Where(e => e.Id.IntegerValue > after).Select(e =>
            (e.Name != "" ? e.Name : e.GetType().Name) + (e.Location is LocationPoint p ? "@" + Mm(p.Point) : "")).ToArray());

        /// <summary>
        /// Every connector of every head and fitting must be joined, so no open end is left.
        /// </summary>
        static void AllConnected(Run run) =>
            Assert.All(run.All<FamilyInstance>(), f => Assert.All(f.MEPModel.ConnectorManager.Connectors, c => Assert.True(c.IsConnected)));

        /// <summary>
        /// Takes name and value pairs, so an odd count would index past the end; button1 confirms.
        /// </summary>
        static Action<Form> Ok(params string[] boxValues) => f =>
        {
            for (int i = 0; i < boxValues.Length; i += 2) User.Type(f, boxValues[i], boxValues[i + 1]);
            User.Press(f, "button1");
        };

        [Fact]
        public void RmeSetSprinklers_fills_the_room_and_not_on_Cancel_or_a_wall()
        {
            // The room spans 6000 by 4000 mm; from 500, a spacing of 2000 gives x 500, 2500 and
            // 4500 before 6000.
            string model = Start + "<Room id='6' point='9,6,0' min='0,0,0' max='" + Ft(6000) + "," + Ft(4000) + "," + Ft(3000) + "'/></Model>";
            Run run = Run.Command(model, "RmeSetSprinklers", "6\n", Ok("txtDis", "500", "txtHi", "2800", "txtDisPo", "2000"));
            Assert.Equal(new[] { "请选择一个房间" }, run.Messages);
            Assert.Equal(Sorted((from x in new[] { 500, 2500, 4500 } from y in new[] { 1500, 3500 } select "FamilyInstance@" + x + "," + y + ",2800").ToArray()), Made(run, 9));

            // button2 cancels, so nothing is placed.
            Assert.Empty(Run.Command(model, "RmeSetSprinklers", "6\n", f => User.Press(f, "button2")).All<FamilyInstance>());
            run = Run.Command(model, "RmeSetSprinklers", "6\n", Ok("txtDis", "500", "txtHi", "2800", "txtDisPo", "0"));
            Assert.Equal(new[] { "请选择一个房间", "喷头间距必须大于0" }, run.Messages);
            // Id 7 is the wall, which is not a room.
            run = Run.Command(model, "RmeSetSprinklers", "7\n");
            Assert.Equal(Result.Cancelled, run.Result);
            Assert.Equal(new[] { "请选择一个房间", "没有选择房间" }, run.Messages);
            Assert.Empty(run.All<FamilyInstance>());

            // A room over 100 ft long is filled to its end; a head already placed, listed before the type, is not taken for the type.
            model = Start.Replace("<FamilySymbol id='5'", "<FamilyInstance id='10' type='55' point='-50,-50,0'/><FamilySymbol id='55'") +
                "<Room id='6' point='9,6,0' min='0,0,0' max='" + Ft(50000) + "," + Ft(4000) + "," + Ft(3000) + "'/></Model>";
            // From 500 in steps of 10000 stays below 50000, giving five heads, well past the 30480
            // mm of 100 ft; ids up to 55 already exist.
            run = Run.Command(model, "RmeSetSprinklers", "6\n", Ok("txtDis", "500", "txtHi", "2800", "txtDisPo", "10000"));
            Assert.Equal(Sorted(new[] { 500, 10500, 20500, 30500, 40500 }.Select(x => "FamilyInstance@" + x + ",3500,2800").ToArray()), Made(run, 55));
        }

        /// <summary>
        /// typed feeds the picks line by line: box corners and the side point in feet, or head ids.
        /// </summary>
        static Run Connect(string model, string typed, Action<Form> answer) => Run.Command(model, "ConnctorTo_OffSet", typed, answer);

        [Fact]
        public void ConnctorTo_OffSet_pipes_a_boxed_row_and_a_diagonal_row_picked_one_by_one()
        {
            // A row along x, 3000 apart; the side point above it at x 4572. Risers 300 (elbows at 3100), branches 500.
            string heads = Heads(6000, 0, 0, 0, 9000, 0, 3000, 0);
            // radioButton2 selects picking heads one by one.
            Action<Form> oneByOne = f => { User.Find<RadioButton>(f, "radioButton2").Checked = true; User.Press(f, "button1"); };
            // The box from (-1,-1) to (31,1) ft holds all four heads; the side point at x 15 ft is
            // 4572 mm.
            Run run = Connect(heads, "-1,-1\n31,1\n15,5\n", Ok());
            // The two mains meeting at the side point each carry the two heads on their side and
            // are larger than the rest.
            const string row = "0,0>0,500:25 0,500>3000,500:25 3000,0>3000,500:25 3000,500>4572,500:32 4572,500>6000,500:32 6000,0>6000,500:25 6000,500>9000,500:25 9000,0>9000,500:25";
            // At z 3100 only the horizontal pipes are listed, since the heads sit at 2800 and the
            // risers are 300.
            Assert.Equal(row, Pipes(run, 3100));
            // Heads selected before the command and boxed too are piped once.
            Assert.Equal(row, Pipes(Connect(heads.Replace("<Model activeView='2'", "<Model activeView='2' selection='11 12'"), "-1,-1\n31,1\n15,5\n", Ok()), 3100));
            // Heads are 11 to 14. The twelve pipes are the eight in the row plus four risers.
            Assert.Equal("Elbow@0,0,3100 Elbow@0,500,3100 Elbow@3000,0,3100 Elbow@6000,0,3100 Elbow@9000,0,3100 Elbow@9000,500,3100 " +
                "Pipe Pipe Pipe Pipe Pipe Pipe Pipe Pipe Pipe Pipe Pipe Pipe Tee@3000,500,3100 Tee@6000,500,3100", Made(run, 14));
            AllConnected(run);

            // Rising 3 in 4, picked out of order; the side point up-left of the middle.
            run = Connect(Heads(4800, 3600, 0, 0, 7200, 5400, 2400, 1800), "13 11 14 12\n" + Ft(3000) + "," + Ft(3500) + "\n", oneByOne);
            Assert.Equal(new[] { "此功能不能框选必须一个一个的选喷头" }, run.Messages);
            // The row runs 3 in 4, so a 500 branch turned a right angle offsets by (-300, 400).
            Assert.Equal("-300,400>0,0:25 -300,400>2100,2200:25 2100,2200>2400,1800:25 2100,2200>3300,3100:32 3300,3100>4500,4000:32 4500,4000>4800,3600:25 " +
                "4500,4000>6900,5800:25 6900,5800>7200,5400:25", Pipes(run, 3100));
            Assert.Contains("Tee@2100,2200,3100 Tee@4500,4000,3100", Made(run, 14));

            // The box from 50,50 to 60,60 ft holds no head.
            run = Connect(Heads(0, 0, 3000, 0), "50,50\n60,60\n15,5\n", Ok());
            Assert.Equal(new[] { "没有选中对象" }, run.Messages);
            Assert.Empty(run.All<Pipe>());

            // A diameter table too short for the row picked one by one stops the layout: it fails and keeps nothing.
            File.WriteAllText(Table, "<PIPEDIAMETER><Row heads='1' diameter='25'/></PIPEDIAMETER>");
            // Two heads on a side need a second row in the table, which holds only the one-head
            // row.
            run = Connect(heads, "11 12 13 14\n15,5\n", oneByOne);
            Assert.Equal(Result.Failed, run.Result);
            Assert.Contains("Result: Failed (", run.Output);
            // The failure rolls back the pipes already drawn.
            Assert.Empty(run.All<Pipe>());
        }

        /// <summary>
        /// Top down, with the side point at 4500 the mains carry 1, 2, 2 and 1 heads; at 7500 they
        /// carry 1, 3, 2 and 1, which a two-row table cannot size.
        /// </summary>
        [Theory]
        [InlineData(4500, "25 32 40 50", "25 32 32 25")]
        [InlineData(7500, "25 32 40 50", "25 40 32 25")]
        [InlineData(7500, "25 32", "喷头个数与管径配置表哦恩头个数不符")]
        public void ConnctorTo_OffSet_sizes_a_column_top_down_from_each_side_of_the_side_point(double sideY, string table, string expected)
        {
            // Row i + 1 gives the diameter for i + 1 heads.
            File.WriteAllText(Table, "<PIPEDIAMETER>" + string.Concat(table.Split(' ').Select((d, i) => "<Row heads='" + (i + 1) + "' diameter='" + d + "'/>")) + "</PIPEDIAMETER>");
            // A column at x 0 with heads at y 0, 3000, 6000 and 9000; the side point is at x 5 ft.
            Run run = Connect(Heads(0, 3000, 0, 9000, 0, 0, 0, 6000), "-1,-1\n1,31\n5," + Ft(sideY) + "\n", Ok());
            // The mains along the branch ends, 500 toward the side point.
            string mains = string.Join(" ", run.All<Pipe>().Where(p => Mm(End(p, 0).X) == "500" && Mm(End(p, 1).X) == "500")
                .OrderByDescending(p => End(p, 0).Y + End(p, 1).Y).Select(p => Mm(p.Diameter)));
            // A refused table is shown by its message instead of any diameters.
            Assert.Equal(expected, run.Messages.Count > 0 ? string.Join(" ", run.Messages) : mains);
        }

        [Theory]
        [InlineData("1\n", " Duct Duct Elbow@3048,0,0")]
        [InlineData("2\n", " Duct Duct Duct Tee@3048,0,0")]
        [InlineData("3\n", " Duct Duct Duct Duct Cross@3048,0,0")]
        [InlineData("4\n", " FamilyInstance@0,0,0 Pipe")]
        [InlineData("\n", null)]
        public void RmeTestCommand_builds_what_the_link_names_and_Close_nothing(string link, string made)
        {
            Run run = Run.Command(Start + "</Model>", "RmeTestCommand", link);
            // Each built case adds a wall; made starts with a space, so "Wall" becomes its own
            // item. 3048 mm is 10 ft.
            Assert.Equal(made == null ? "" : Sorted(("Wall" + made).Split(' ')), Made(run, 9));
            // The pipe rises 10 ft from the head and takes the connector's diameter of 15.
            if (link == "4\n") Assert.Equal("0,0,0>0,0,3048:15", Pipes(run));
            AllConnected(run);
        }

        [Fact]
        public void RmeTestCommand_fails_and_keeps_nothing_when_a_step_throws()
        {
            // Without the head's symbol a step throws, and every earlier step is rolled back with
            // it.
            Run run = Run.Command(Start.Replace("<FamilySymbol id='5' family='4'/>", "") + "</Model>", "RmeTestCommand", "4\n");
            Assert.Equal(Result.Failed, run.Result);
            Assert.Equal("", Made(run, 9));
        }

        /// <summary>A basin at (20, y, 3) ft, its outlet at its point, and a drain 100 at z 0.</summary>
        static string Basin(double y, string drain, string more = "") =>
            "<Model activeView='2'><Level id='1' elevation='0'/><ViewPlan id='2' level='1'/><PipeType id='3' diameter='50'/>" +
            "<Family id='4' category='OST_PlumbingFixtures'><Connector origin='0.3,0,0.5' direction='1,0,0' flow='In'/><Connector direction='0,0,-1' flow='Out'/></Family>" +
            "<FamilySymbol id='5' family='4'/><FamilyInstance id='6' type='5' point='20," + y + ",3'/><Pipe id='7' type='3' " + drain + " diameter='100'/>" + more + "</Model>";

        /// <summary>A pipe down from the basin, the trap at its foot, its outlet over the drain's end, a pipe down to the drain, an elbow.</summary>
        static void AssertTrap(Document model, double y)
        {
            // The run only wraps an opened document, so it has no folder of its own.
            Run run = new Run("") { Model = model };
            // 20 ft is 6096 mm. The basin's outlet at 3 ft (914) drops to the trap at 2 ft (610),
            // and a second pipe drops from 1.5 ft (457) to the drain, which lies at z 0 whichever
            // end it starts from.
            Assert.Equal(Sorted("0,0,0>6096,0,0:100", "6096,0,0>6096,0,457:100", "6096," + Mm(y) + ",610>6096," + Mm(y) + ",914:100"), Pipes(run));
            FamilyInstance trap = run.All<FamilyInstance>().Single(f => f.Symbol?.Family.Name == TrapName);
            Assert.Equal("6096," + Mm(y) + ",610 6096,0,457", string.Join(" ", trap.MEPModel.ConnectorManager.Connectors.Select(c => Mm(c.Origin))));
            // Ids up to 7 are the basin and the drain.
            Assert.Contains("Elbow@6096,0,0", Made(run, 7));
            Assert.All(trap.MEPModel.ConnectorManager.Connectors, c => Assert.True(c.IsConnected));
        }

        /// <summary>The shipped trap family file as family 8 of the model, with its symbol 9.</summary>
        static string TrapFamily()
        {
            // The shipped .rfa is read as XML and gets the id and name the model and the trap
            // lookup expect.
            XElement trap = XElement.Load(Path.Combine(Bin, TrapName + ".rfa"));
            trap.Add(new XAttribute("id", 8), new XAttribute("name", TrapName));
            return trap + "<FamilySymbol id='9' family='8'/>";
        }

        /// <summary>
        /// y puts the basin on either side of the drain, and the drain is drawn in both directions.
        /// </summary>
        [Theory]
        [InlineData(-0.5, "start='0,0,0' end='20,0,0'")]
        [InlineData(0.5, "start='20,0,0' end='0,0,0'")]
        [InlineData(-0.5, "start='20,0,0' end='0,0,0'")]
        public void S_Trap_place_turns_the_trap_toward_the_drain_on_either_side(double y, string drain)
        {
            // The picks are the basin (6), then the drain (7).
            AssertTrap(Run.Command(Basin(y, drain, TrapFamily()), "S_Trap_place", "6\n7\n").Model, y);
        }

        [Fact]
        public void S_Trap_place_joins_a_fixture_low_over_the_drain_and_reports_Esc()
        {
            // At 2 ft the basin sits lower over the drain than in the other cases.
            string model = Basin(0.5, "start='0,0,0' end='20,0,0'", TrapFamily()).Replace("point='20,0.5,3'", "point='20,0.5,2'");
            Run run = Run.Command(model, "S_Trap_place", "6\n7\n");
            Assert.Equal(Result.Succeeded, run.Result);
            Assert.Contains("Elbow@6096,0,0", Made(run, 9));
            Assert.All(run.All<FamilyInstance>().Single(f => f.Symbol?.Family.Name == TrapName).MEPModel.ConnectorManager.Connectors, c => Assert.True(c.IsConnected));

            // An empty line answers the first pick as Esc.
            run = Run.Command(model, "S_Trap_place", "\n");
            Assert.Equal(Result.Failed, run.Result);
            Assert.Contains("Result: Failed (The user aborted the pick operation.)", run.Output);
            Assert.DoesNotContain("left open", run.Output);
        }

        /// <summary>S_Trap_place cuts its folder out of its path at the last '\': the add-in must be loaded through such
        /// a path, so not in this process (where tests may load it); the host program runs, TrapUser at its screen.</summary>
        [Fact]
        public void S_Trap_place_loads_the_missing_trap_family_through_the_open_file_dialog()
        {
            // This model has no trap family, so the command has to ask for the file.
            File.WriteAllText(Path.Combine(temp, "model.xml"), Basin(0.5, "start='0,0,0' end='20,0,0'"));
            const string addIn = "<AddIn Type='{0}'><Assembly>{1}</Assembly><AddInId>{2}</AddInId><FullClassName>{3}</FullClassName></AddIn>";
            // The command's path uses '\' so its cut at the last '\' yields Bin; the test assembly
            // loads through '/'.
            File.WriteAllText(Path.Combine(temp, "trap.addin"), "<RevitAddIns>" + string.Format(addIn, "Application", Bin + "/MelmeTra.Tests.dll", Guid.NewGuid(), typeof(TrapUser).FullName) +
                string.Format(addIn, "Command", Bin + "\\MelmeTra.MileTec.dll", Guid.NewGuid(), "MelmeTra.MileTec.S_Trap_place") + "</RevitAddIns>");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Bin + "/RevitHost.exe\" model.xml S_Trap_place trap.addin")
            { WorkingDirectory = temp, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            // MONO_IOMAP=all makes Mono accept the '\' separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MELMETRA_TRAP"] = Path.Combine(Bin, TrapName + ".rfa");
            using (Process host = Process.Start(info))
            {
                host.StandardInput.Write("6\n7\n");
                // Closing the input means any further pick reads the end of input instead of
                // waiting.
                host.StandardInput.Close();
                // The 60 s cap keeps a stuck dialog from holding up the run; the saved model is
                // checked either way.
                if (!host.WaitForExit(60000)) host.Kill();
            }
            AssertTrap(Document.Open(Path.Combine(temp, "model.xml")), 0.5);
        }
    }

    /// <summary>The user at the host's screen for S_Trap_place: picks the file MELMETRA_TRAP in the open-file dialog.</summary>
    public class TrapUser : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            // A WinForms timer ticks on the UI thread, which the modal dialog's message loop keeps
            // serving.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                if (dialog == null) return;
                // Stop before answering, so the dialog is answered only once.
                timer.Stop();
                User.ChooseFile(Environment.GetEnvironmentVariable("MELMETRA_TRAP"))(dialog);
            };
            timer.Start();
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;
    }
}
