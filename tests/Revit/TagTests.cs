using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace MelmeTra.Tests.Revit
{
    /// <summary>RmeTagCommand (frm_myTag, TagManager) from the host; tagconfig.ini goes to a temp working folder.</summary>
    public class TagTests : IDisposable
    {
        /// <summary>
        /// The command writes tagconfig.ini to the current folder, so each test works in its own
        /// temp folder.
        /// </summary>
        readonly string oldDirectory = Environment.CurrentDirectory;
        readonly string folder = Path.Combine(Path.GetTempPath(), "melmetra-tag-" + Guid.NewGuid().ToString("N"));

        public TagTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // Restore the old folder before the delete, so nothing runs in a removed folder.
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(folder, true);
        }

        /// <summary>Pipes (ids 20, 21, …) of the given lengths in mm along X, one per row, a 7000 mm duct, and pipe and duct tag types.</summary>
        static string Model(params double[] pipes) =>
            "<Model activeView=\"2\"><Level id=\"1\" name=\"L1\" /><ViewPlan id=\"2\" name=\"L1\" level=\"1\" /><PipeType id=\"3\" name=\"标准\" />" +
            "<Family id=\"10\" name=\"管道标记\" category=\"OST_PipeTags\" /><FamilySymbol id=\"11\" name=\"管径\" family=\"10\" /><FamilySymbol id=\"12\" name=\"标高\" family=\"10\" />" +
            "<Family id=\"13\" name=\"风管标记\" category=\"OST_DuctTags\" /><FamilySymbol id=\"14\" name=\"尺寸\" family=\"13\" />" +
            "<Duct id=\"15\" level=\"1\" start=\"0,-5,0\" end=\"" + Feet(7000) + ",-5,0\" />" +
            string.Concat(pipes.Select((mm, i) => "<Pipe id=\"" + (20 + i) + "\" type=\"3\" level=\"1\" start=\"0," + 5 * i + ",0\" end=\"" + Feet(mm) + "," + 5 * i + ",0\" />")) +
            "</Model>";

        /// <summary>
        /// The "R" format with the invariant culture round-trips the feet through the model XML.
        /// </summary>
        static string Feet(double mm) => (mm / 304.8).ToString("R", CultureInfo.InvariantCulture);

        /// <summary>Where along each pipe its tags are (mm), e.g. "1750 5250 | 1000 | ".</summary>
        static string Tags(Run run, int pipes) => string.Join(" | ", Enumerable.Range(20, pipes).Select(id => string.Join(" ",
            run.All<IndependentTag>().Where(t => t.TaggedLocalElementId.IntegerValue == id).Select(t => Math.Round(t.TagHeadPosition.X * 304.8)).OrderBy(x => x))));

        /// <summary>Clicks 管道, lets look see the dialog, picks the tag type (unless -1), types the values and presses 确定.</summary>
        static Action<Form> Answer(string space, string small, int typeIndex, Action<ComboBox> look) => form =>
        {
            // Choosing pipes first makes the combo box list the pipe tag types.
            User.Find<RadioButton>(form, "rbtn_pipe").PerformClick();
            ComboBox types = User.Find<ComboBox>(form, "comTagType");
            look(types);
            // -1 keeps whatever the combo box already shows.
            if (typeIndex >= 0) types.SelectedIndex = typeIndex;
            User.Type(form, "txtSmall", small);
            // The spacing box gets the focus here, so selecting button1 below takes it away again.
            form.ActiveControl = User.Find<TextBox>(form, "txt_space");
            User.Type(form, "txt_space", space);
            // The spacing box loses the focus first.
            User.Find<Button>(form, "button1").Select();
            User.Press(form, "button1");
        };

        static string Items(ComboBox types) => string.Join(",", types.Items.Cast<string>().OrderBy(s => s, StringComparer.Ordinal));

        [Fact]
        public void Pipes_get_a_tag_per_full_spacing_of_the_chosen_type_and_the_radio_buttons_list_their_tag_types()
        {
            string ductTypes = null, pipeTypes = null, chosen = null;
            Run run = Run.Command(Model(7000, 2000, 500), "RmeTagCommand", "", form =>
            {
                // Before pipes are chosen, the combo box lists the duct tag types.
                ductTypes = Items(User.Find<ComboBox>(form, "comTagType"));
                Answer("3000", "1000", 1, types => { pipeTypes = Items(types); chosen = (string)types.Items[1]; })(form);
            });
            Assert.Equal(Result.Succeeded, run.Result);
            Assert.Equal("风管标记:尺寸", ductTypes);
            Assert.Equal("管道标记:标高,管道标记:管径", pipeTypes);
            // A 3000 spacing and a 1000 minimum: 7000 holds two spacings, tagged at their middles
            // 1750 and 5250; 2000 gets one tag at 1000; 500 gets none.
            Assert.Equal("1750 5250 | 1000 | ", Tags(run, 3));
            FamilySymbol type = (FamilySymbol)run.Model.GetElement(run.All<IndependentTag>().First().GetTypeId());
            Assert.Equal(chosen, type.Family.Name + ":" + type.Name);
            Assert.All(run.All<IndependentTag>(), t => Assert.Equal(type.Id, t.GetTypeId()));
            Assert.All(run.All<IndependentTag>(), t => Assert.Equal(2, t.OwnerViewId.IntegerValue));
        }

        [Fact]
        public void Runs_from_the_shortest_length_get_one_tag_per_full_spacing_and_the_next_dialog_keeps_the_values()
        {
            // 1200 = SmallLength, 1199 shorter, 2000 shorter than TagSpace, 7500 three spacings, 7499 two.
            Run run = Run.Command(Model(1200, 1199, 2000, 7500, 7499), "RmeTagCommand", "", Answer("2500", "1200", 1, _ => { }));
            // 1200 gets one tag at 600. 7500 holds three spacings of 2500, tagged at 1250, 3750
            // and 6250. 7499 holds two of 3749.5, tagged at 1874.75 and 5624.25, which round to
            // 1875 and 5624.
            Assert.Equal("600 |  | 1000 | 1250 3750 6250 | 1875 5624", Tags(run, 5));
            Assert.Contains("Space=2500", File.ReadAllLines(Path.Combine(folder, "tagconfig.ini")));

            // Next time the dialog shows the last values; an empty spacing is refused and tags nothing.
            string shown = null, chosen = run.Model.GetElement(run.All<IndependentTag>().First().GetTypeId()).Name;
            // This runs again on the model saved by the first run, with its tagconfig.ini still in
            // place.
            run = Run.Command(run, Path.Combine(run.Folder, "model.xml"), "RmeTagCommand", "", Answer("", "1200", -1, types =>
                shown = User.Find<TextBox>(types.FindForm(), "txt_space").Text + " " + User.Find<TextBox>(types.FindForm(), "txtSmall").Text + " " + types.Text));
            Assert.Equal("2500 1200 管道标记:" + chosen, shown);
            Assert.Equal(Result.Cancelled, run.Result);
            Assert.Equal(new[] { "标记类型、标记间距、最小管道上路的值不能为空！" }, run.Messages);
            // The first run's 1 + 0 + 1 + 3 + 2 tags remain.
            Assert.Equal(7, run.All<IndependentTag>().Count());

            // A tag type typed in that the model doesn't have is reported, not replaced by another.
            run = Run.Command(new Run(run.Folder), Path.Combine(run.Folder, "model.xml"), "RmeTagCommand", "", form =>
            {
                Answer("2500", "1200", -1, types => types.Text = "管道标记:编号")(form);
                // button2 ends the dialog after the refusal.
                User.Press(form, "button2");
            });
            Assert.Equal(new[] { "标记类型不存在：管道标记:编号" }, run.Messages);
            Assert.Equal(7, run.All<IndependentTag>().Count());
        }
    }
}
