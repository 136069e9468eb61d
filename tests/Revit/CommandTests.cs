using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace MelmeTra.Tests.Revit
{
    /// <summary>Length, LoadFamily and RmeViewSection run from the host on a small model.</summary>
    public class CommandTests
    {
        /// <summary>
        /// Level 1 is at 3000 mm; view 2 is active; the two view family types are the ones the
        /// commands look up.
        /// </summary>
        const string Model =
            "<Model activeView=\"2\"><Level id=\"1\" name=\"L1\" elevation=\"3000\" /><ViewPlan id=\"2\" name=\"L1\" level=\"1\" />" +
            "<ViewFamilyType id=\"3\" name=\"平面\" family=\"FloorPlan\" /><ViewFamilyType id=\"4\" name=\"三维\" family=\"ThreeDimensional\" /></Model>";

        [Fact]
        public void Length_sums_the_drawn_path_in_millimetres_and_removes_the_lines()
        {
            // Each line is one pick, and an empty line ends the picking, as Esc would.
            Run run = Run.Command(Model, "Length", "0,0\n10,0\n10,5\n\n");
            Assert.Equal(Result.Succeeded, run.Result);
            // Picks are in feet: 10 ft is 3048 mm and 5 ft is 1524 mm.
            Assert.Equal(new[] { "路径长度为：" + (3048 + 1524) }, run.Messages);
            Assert.Empty(run.All<DetailCurve>());

            // Esc at the first pick ends it; a line that can't be drawn (the same point twice) is reported, the path so far still measured and removed.
            Assert.Equal(new[] { "路径长度为：0" }, Run.Command(Model, "Length", "\n5,5\n").Messages);
            run = Run.Command(Model, "Length", "0,0\n10,0\n10,0\n");
            Assert.Equal(Result.Succeeded, run.Result);
            Assert.Equal(new[] { "Curve length is too small for Revit's tolerance.", "路径长度为：3048" }, run.Messages);
            Assert.Empty(run.All<DetailCurve>());
        }

        [Fact]
        public void LoadFamily_loads_a_chosen_family_once()
        {
            string folder = Path.Combine(Path.GetTempPath(), "melmetra-family");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "喷头.rfa");
            File.WriteAllText(file, "<Family category=\"OST_Sprinklers\"><Type name=\"15\" /><Type name=\"20\" /></Family>");

            Run run = Run.Command(Model, "LoadFamily", "", User.ChooseFile(file));
            Assert.Contains("族文件已加载. 名字是 喷头", run.Output);
            Assert.Equal("喷头", run.All<Family>().Single().Name);
            Assert.Equal(new[] { "15", "20" }, run.All<FamilySymbol>().Select(s => s.Name));

            // Runs again on the model saved by the first run, so the family is already loaded.
            run = Run.Command(run, Path.Combine(run.Folder, "model.xml"), "LoadFamily", "", User.ChooseFile(file));
            Assert.Contains("已经载入，不能再次加载此族文件.", run.Output);
            Assert.Single(run.All<Family>());
        }

        [Fact]
        public void RmeViewSection_makes_an_active_3D_view_boxed_from_the_level_up_the_height()
        {
            Run run = Run.Command(Model, "RmeViewSection", "20,10\n5,2\n", f => { User.Type(f, "txtHeight", "3"); User.Press(f, "button1"); });
            View3D view = run.All<View3D>().Single();
            Assert.Equal(view.Id, run.Model.ActiveView.Id);
            // The corners are picked in reverse order, yet Min is still (5,2); its Z is the
            // level's 3000 mm in feet.
            Assert.True(view.SectionBox.Min.IsAlmostEqualTo(new XYZ(5, 2, 3000 / 304.8)));
            // The height of 3 m is added in feet, 3/0.3048 ≈ 9.84 ft.
            Assert.True(view.SectionBox.Max.IsAlmostEqualTo(new XYZ(20, 10, 3000 / 304.8 + 3 / 0.3048)));

            // button2 cancels the dialog: no 3D view is made and view 2 stays active.
            run = Run.Command(Model, "RmeViewSection", "20,10\n5,2\n", f => User.Press(f, "button2"));
            Assert.Empty(run.All<View3D>());
            Assert.Equal(2, run.Model.ActiveView.Id.IntegerValue);
        }
    }
}
