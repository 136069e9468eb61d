using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Xunit;

namespace MelmeTra.Tests.Revit
{
    /// <summary>RmeAddInsulationCommand from the host, with config.xml in a temporary %APPDATA%.</summary>
    public class InsulationTests : IDisposable
    {
        readonly string appData = Path.Combine(Path.GetTempPath(), "melmetra-appdata-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Environment variables apply to the whole process, so the old value is restored in
        /// Dispose.
        /// </summary>
        readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public InsulationTests()
        {
            Directory.CreateDirectory(Path.Combine(appData, "FENVIRIX", "Revit MEP AddIn MelmeTra_2014"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            Directory.Delete(appData, true);
        }

        void Config(string text) => File.WriteAllText(Path.Combine(appData, "FENVIRIX", "Revit MEP AddIn MelmeTra_2014", "config.xml"), text);

        /// <summary>
        /// Pipes get ids 6, 7 and so on, lying at y = 0, 1 and so on; the fitting is 5 and the wall
        /// is 9.
        /// </summary>
        static string Model(string selection, params double[] diameters) =>
            "<Model activeView=\"2\" selection=\"" + selection + "\"><Level id=\"1\" name=\"L1\" /><ViewPlan id=\"2\" level=\"1\" />" +
            "<PipeInsulationType id=\"3\" name=\"橡塑\" /><PipeInsulationType id=\"4\" name=\"玻璃棉\" />" +
            "<FamilyInstance id=\"5\" category=\"OST_PipeFitting\" level=\"1\" point=\"10,0,9\" /><Wall id=\"9\" start=\"0,-5,0\" end=\"10,-5,0\" />" +
            string.Concat(diameters.Select((d, i) => $"<Pipe id=\"{6 + i}\" level=\"1\" start=\"0,{i},9\" end=\"10,{i},9\" diameter=\"{d}\" />")) + "</Model>";

        /// <summary>
        /// Always picks 玻璃棉, which is type 4; the thickness typed into the dialog is used only for
        /// fittings.
        /// </summary>
        static Action<System.Windows.Forms.Form> Answer(string district, string thickness = "40") => form =>
        {
            User.Find<System.Windows.Forms.ComboBox>(form, "comDistrict").SelectedItem = district;
            User.Find<System.Windows.Forms.ComboBox>(form, "comInsulationType").SelectedItem = "玻璃棉";
            User.Type(form, "txtThickness", thickness);
            User.Press(form, "button1");
        };

        static double[] Thicknesses(Run run) =>
            run.All<PipeInsulation>().OrderBy(i => i.HostElementId.IntegerValue).Select(i => Math.Round(i.Thickness * 304.8, 6)).ToArray();

        [Fact]
        public void Insulates_each_pipe_by_the_table_and_the_fitting_by_the_dialog_once()
        {
            // Uses the config.xml placed next to the test assembly.
            Config(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(InsulationTests).Assembly.Location), "config.xml")));
            Run cancelled = Run.Command(Model("6 7 5", 25, 100), "RmeAddInsulationCommand", "", f => User.Press(f, "button2"));
            Assert.Equal(Result.Cancelled, cancelled.Result);
            Assert.Empty(cancelled.All<PipeInsulation>());

            // A wall in the selection is left alone.
            Run run = Run.Command(Model("6 9 7 5", 25, 100), "RmeAddInsulationCommand", "", Answer("I类地区"));
            // Hosts 5, 6 and 7: the fitting gets the typed 40, and the pipes of 25 and 100 mm get
            // 20 and 30 from the table.
            Assert.Equal(new double[] { 40, 20, 30 }, Thicknesses(run));
            Assert.All(run.All<PipeInsulation>(), i => Assert.Equal(4, i.GetTypeId().IntegerValue));

            run = Run.Command(run, Path.Combine(run.Folder, "model.xml"), "RmeAddInsulationCommand", "", Answer("I类地区", "50"));
            // A second run with 50 leaves elements that are already insulated unchanged.
            Assert.Equal(new double[] { 40, 20, 30 }, Thicknesses(run));

            Run empty = Run.Command(Model("", 25), "RmeAddInsulationCommand", "", Answer("I类地区"));
            Assert.Contains("没有选择任何对象.", empty.Output);
            Assert.Empty(empty.All<PipeInsulation>());

            // With both insulation types removed, the command fails with this message.
            Run noType = Run.Command(Model("6", 25).Replace("<PipeInsulationType id=\"3\" name=\"橡塑\" /><PipeInsulationType id=\"4\" name=\"玻璃棉\" />", ""),
                "RmeAddInsulationCommand", "", Answer("I类地区"));
            Assert.Equal(Result.Failed, noType.Result);
            Assert.Equal(new[] { "找不到管道保温类型：" }, noType.Messages);
        }

        [Theory]
        [InlineData("I类地区", 40, 30)]   // a band's min is inclusive, its max exclusive
        [InlineData("I类地区", 500, 40)]  // max ∞
        [InlineData("II类地区", 25, 25)]  // no row for the district and type: 25 mm
        public void Pipe_thickness_follows_the_table_bands(string district, double diameter, double expected)
        {
            // Only the I/玻璃棉 rows can match type 4; the II row is for 橡塑.
            Config("<MYCONGIF><City cid=\"CityI\" mid=\"I玻璃棉\"><Thickness min=\"0\" max=\"40\" value=\"20\" />" +
                "<Thickness min=\"40\" max=\"100\" value=\"30\" /><Thickness min=\"100\" max=\"∞\" value=\"40\" /></City>" +
                "<City cid=\"CityII\" mid=\"II橡塑\"><Thickness min=\"0\" max=\"∞\" value=\"50\" /></City></MYCONGIF>");
            Run run = Run.Command(Model("6", diameter), "RmeAddInsulationCommand", "", Answer(district));
            Assert.Equal(new[] { expected }, Thicknesses(run));
        }
    }
}
