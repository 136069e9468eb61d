using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// One test at a time: the host's terminal, the updater registry and the windows are the process's own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelmeTra.Tests.Revit
{
    /// <summary>
    /// Runs a command through the Revit stand-in's host as a user does: the model file is a copy the
    /// test writes, the answers to picks and task dialogs are the typed lines, and each window the
    /// command opens is answered in turn by the next of the given answers (a message box is read and
    /// closed with OK).
    /// </summary>
    public sealed class Run
    {
        public Result Result;
        public string Output = "";
        public readonly List<string> Messages = new List<string>();
        public Document Model;
        public readonly string Folder;

        public Run(string folder) { Folder = folder; }

        public IEnumerable<T> All<T>() where T : Element =>
            new FilteredElementCollector(Model).OfClass(typeof(T)).Cast<T>();

        public static Run Command(string model, string command, string typed, params Action<Form>[] answers)
        {
            string folder = Path.Combine(Path.GetTempPath(), "melmetra-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "model.xml");
            File.WriteAllText(path, model);
            return Command(new Run(folder), path, command, typed, answers);
        }

        public static Run Command(Run run, string path, string command, string typed, params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            Exception failure = null;
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Thread ui = new Thread(() =>
            {
                HashSet<Form> seen = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !seen.Contains(f)).ToList())
                    {
                        seen.Add(form);
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            run.Messages.Add(MessageText(form));
                            form.DialogResult = DialogResult.OK;
                        }
                        // Answered from the window's own loop, not from this tick, so that a message box the
                        // answer brings up is answered too (a timer doesn't tick again while its tick runs).
                        else if (queue.Count > 0) form.BeginInvoke(queue.Dequeue(), form);
                        else { run.Messages.Add("unexpected window " + form.Text); form.DialogResult = DialogResult.Cancel; }
                    }
                };
                timer.Start();
                try
                {
                    Console.SetIn(new StringReader(typed));
                    Console.SetOut(output);
                    run.Result = RevitHost.Program.Run(path, command);
                }
                catch (Exception e) { failure = e; }
                finally
                {
                    timer.Stop();
                    // Lets Mono take the closed windows off the screen; else they stay there (for xdotool to find).
                    Application.DoEvents();
                    Console.SetIn(oldIn);
                    Console.SetOut(oldOut);
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();
            run.Output = output.ToString();
            if (failure != null) throw new Exception("The command failed; it printed:\n" + run.Output, failure);
            Assert.Empty(queue);
            run.Model = Document.Open(path);
            return run;
        }

        static string MessageText(Form box)
        {
            FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text != null ? (string)text.GetValue(box) : box.Text;
        }
    }

    /// <summary>How a user answers the add-in's windows: type into a box, pick an item, press a button.</summary>
    public static class User
    {
        public static T Find<T>(Control parent, string name) where T : Control =>
            (T)parent.Controls.Find(name, true).Single();

        public static void Type(Form form, string textBox, string text) => Find<TextBox>(form, textBox).Text = text;

        public static void Press(Form form, string button) => Find<Button>(form, button).PerformClick();

        /// <summary>Opens the file's folder in an open-file dialog, then enters the file name and confirms it.</summary>
        public static Action<Form> ChooseFile(string path) => form =>
        {
            // Mono's dialog has three combo boxes; the file name's is the one that can be typed in.
            Control name = All(form).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList);
            Button open = All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open");
            // The dialog starts in the folder it was last closed in; when that folder is gone it starts
            // on the desktop, and confirming a file there fails when ~/Desktop doesn't exist.
            name.Text = Path.GetDirectoryName(path);
            open.PerformClick();
            name.Text = path;
            open.PerformClick();
        };

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
    }
}
