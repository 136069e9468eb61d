using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MelmeTra.Tests.Installers
{
    /// <summary>
    /// Runs the five installer programs as their users do, from the repository root:
    /// MONO_IOMAP=all MONO_PATH=bin mono 'bin\X.exe', with %APPDATA% (~/.config under Mono) and the
    /// Revit add-ins root (REVIT_ADDINS_ROOT, year folders 2014 and 2020) in a folder of the test's own.
    /// One class, so the tests run one at a time and a message box is always the current test's.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private const string FixedMessage = "Double copy is not allowed, which was not expected.";
        private const string RacTemplate =
            "<RevitAddIns>\n" +
            "  <AddIn Type=\"Command\"><Assembly>MelmeTra.RacSwift.dll</Assembly><FullClassName>MelmeTra.RacSwift.Cmd</FullClassName><Text>暖通</Text></AddIn>\n" +
            "  <AddIn Type=\"Application\"><Assembly>MelmeTra.RacSwift.dll</Assembly><FullClassName>MelmeTra.RacSwift.App</FullClassName><Name>暖通</Name></AddIn>\n" +
            "</RevitAddIns>\n";

        private static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        private readonly string temp = Path.Combine(Path.GetTempPath(), "melmetra-" + Guid.NewGuid().ToString("N"));
        private string addInsRoot;

        public InstallerTests()
        {
            addInsRoot = Path.Combine(temp, "Addins");
            Directory.CreateDirectory(Year("2014"));
            Directory.CreateDirectory(Year("2020"));
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        private string AppData { get { return Path.Combine(temp, "home", ".config"); } }

        private string Year(string year)
        {
            return Path.Combine(addInsRoot, year);
        }

        /// <summary> The template as the user puts it into %APPDATA%\vendor\Revit MEP AddIn MelmeTra_2014\. </summary>
        private string PutTemplate(string vendor, string fileName, string text)
        {
            string folder = Path.Combine(AppData, vendor, "Revit MEP AddIn MelmeTra_2014");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), text);
            return Path.Combine(folder, fileName);
        }

        private string PutMepTemplate()
        {
            return PutTemplate("DJTY", "RevitMEPSwift.addin", File.ReadAllText(Path.Combine(RepoRoot, "bin", "RevitMEPSwift.addin")));
        }

        private Process Start(string program)
        {
            // Quoted as in a shell: Mono splits the arguments the way a shell does.
            ProcessStartInfo info = new ProcessStartInfo("mono", @"'bin\" + program + ".exe'");
            info.WorkingDirectory = RepoRoot;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_PATH"] = "bin";
            info.EnvironmentVariables["HOME"] = Path.Combine(temp, "home");
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = AppData;
            info.EnvironmentVariables["REVIT_ADDINS_ROOT"] = addInsRoot;
            return Process.Start(info);
        }

        private static string Finish(Process process)
        {
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        private string Run(string program)
        {
            return Finish(Start(program));
        }

        private static string Xdotool(string arguments)
        {
            Process xdotool = Process.Start(new ProcessStartInfo("timeout", "60 xdotool " + arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = xdotool.StandardOutput.ReadToEnd();
            xdotool.WaitForExit();
            Assert.Equal(0, xdotool.ExitCode);
            return output;
        }

        /// <summary> Waits for the program's message box and presses Enter on its OK button, as its user would. </summary>
        private static void AnswerMessageBox(Process program)
        {
            string okButton = Xdotool("search --sync --onlyvisible --name ^OK$").Split('\n')[0];
            Assert.False(program.HasExited);
            Xdotool("windowfocus --sync " + okButton + " key Return");
        }

        private void AssertInstalled(string template, string fileName, string dll)
        {
            string expected = RepoRoot + "/bin\\" + dll;
            XElement[] addIns = XDocument.Load(template).Root.Elements("AddIn").ToArray();
            Assert.Contains(addIns, a => (string)a.Attribute("Type") == "Command");
            Assert.Contains(addIns, a => (string)a.Attribute("Type") == "Application");
            Assert.All(addIns, a => Assert.Equal(expected, (string)a.Element("Assembly")));
            Assert.Equal(File.ReadAllText(template), File.ReadAllText(Path.Combine(Year("2014"), fileName)));
            Assert.False(File.Exists(Path.Combine(Year("2020"), fileName)));
        }

        [Fact]
        public void CopyFile_points_the_MEP_template_at_its_folder_and_installs_it_for_2014_only()
        {
            string template = PutMepTemplate();
            Run("CopyFile");
            AssertInstalled(template, "RevitMEPSwift.addin", "MelmeTra.MileTec.dll");
            Assert.Equal(XDocument.Load(Path.Combine(RepoRoot, "bin", "RevitMEPSwift.addin")).Root.Elements("AddIn").Count(), XDocument.Load(template).Root.Elements("AddIn").Count());
        }

        [Fact]
        public void CopyFile1_points_the_RAC_template_at_its_folder_and_installs_it_for_2014_only()
        {
            string template = PutTemplate("FENVIRIX", "RevitRACSwift.addin", RacTemplate);
            Run("CopyFile1");
            AssertInstalled(template, "RevitRACSwift.addin", "MelmeTra.RacSwift.dll");
        }

        [Theory]
        [InlineData("Delete", "2014", "2020")]
        [InlineData("UnInstaller", "2020", "2014")]
        public void Removes_both_manifests_from_its_version_only(string program, string removedFrom, string keptIn)
        {
            foreach (string year in new[] { "2014", "2020" })
                foreach (string manifest in new[] { "RevitMEPSwift.addin", "RevitRACSwift.addin" })
                    File.WriteAllText(Path.Combine(Year(year), manifest), "<RevitAddIns />");
            Run(program);
            Assert.Empty(Directory.GetFiles(Year(removedFrom)));
            Assert.Equal(2, Directory.GetFiles(Year(keptIn)).Length);
        }

        [Fact]
        public void Keep_makes_the_Autodesk_system_folder_also_when_run_twice()
        {
            Run("Keep");
            Assert.True(Directory.Exists(Path.Combine(AppData, "Autodesk", "system")));
            Run("Keep");
            Assert.True(Directory.Exists(Path.Combine(AppData, "Autodesk", "system")));
        }

        // Error paths: File.Copy throws on a manifest already installed, and indexing the product
        // list throws when no Revit is installed; both end in the fixed message, CopyFile's after
        // its message box.

        [Fact]
        public void CopyFile_shows_the_error_and_prints_the_fixed_message_when_the_manifest_is_installed()
        {
            PutMepTemplate();
            File.WriteAllText(Path.Combine(Year("2014"), "RevitMEPSwift.addin"), "<RevitAddIns />");
            Process copyFile = Start("CopyFile");
            AnswerMessageBox(copyFile);
            Assert.Contains(FixedMessage, Finish(copyFile));
            Assert.Equal("<RevitAddIns />", File.ReadAllText(Path.Combine(Year("2014"), "RevitMEPSwift.addin")));
        }

        [Fact]
        public void CopyFile_shows_the_error_and_prints_the_fixed_message_when_no_Revit_is_installed()
        {
            string template = PutMepTemplate();
            string before = File.ReadAllText(template);
            addInsRoot = Path.Combine(temp, "NoRevit");
            Process copyFile = Start("CopyFile");
            AnswerMessageBox(copyFile);
            Assert.Contains(FixedMessage, Finish(copyFile));
            Assert.Equal(before, File.ReadAllText(template));
        }

        [Fact]
        public void CopyFile1_prints_the_fixed_message_when_the_manifest_is_installed_or_no_Revit_is_installed()
        {
            PutTemplate("FENVIRIX", "RevitRACSwift.addin", RacTemplate);
            File.WriteAllText(Path.Combine(Year("2014"), "RevitRACSwift.addin"), "<RevitAddIns />");
            Assert.Contains(FixedMessage, Run("CopyFile1"));
            Assert.Equal("<RevitAddIns />", File.ReadAllText(Path.Combine(Year("2014"), "RevitRACSwift.addin")));

            addInsRoot = Path.Combine(temp, "NoRevit");
            Assert.Contains(FixedMessage, Run("CopyFile1"));
        }
    }
}
