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
        const string Model =
            "<Model activeView=\"2\"><Level id=\"1\" name=\"L1\" elevation=\"3000\" /><ViewPlan id=\"2\" name=\"L1\" level=\"1\" />" +
            "<ViewFamilyType id=\"3\" name=\"平面\" family=\"FloorPlan\" /><ViewFamilyType id=\"4\" name=\"三维\" family=\"ThreeDimensional\" /></Model>";

        [Fact]
        public void Length_sums_the_drawn_path_in_millimetres_and_removes_the_lines()
        {
            Run run = Run.Command(Model, "Length", "0,0\n10,0\n10,5\n\n");
            Assert.Equal(Result.Succeeded, run.Result);
            Assert.Equal("路径长度为：" + (3048 + 1524), run.Messages[0]);
            Assert.Equal("2", run.Messages.Last());
            Assert.Empty(run.All<DetailCurve>());
        }
    }
}
