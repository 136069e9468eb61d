// Stand-in for the Revit host program, which can't be had here: it opens a model file, loads the
// add-in named by a manifest, starts its applications, runs one command, shuts the applications
// down, saves the model (when the command succeeded) and prints what it holds. See stubs/README.md.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.RevitAddIns;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RevitHost.exe MODEL.xml COMMAND [MANIFEST.addin]");
                return 2;
            }
            Result result = Run(args[0], args[1], args.Length > 2 ? args[2] : null);
            Console.WriteLine(File.ReadAllText(args[0]));
            return result == Result.Failed ? 1 : 0;
        }

        /// <summary>
        /// Runs the command whose class (full or short name) the manifest lists, on the model file,
        /// and saves the model back when it succeeded. Without a manifest, RevitMEPSwift.addin beside this program.
        /// </summary>
        public static Result Run(string modelPath, string command, string manifestPath = null)
        {
            string here = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            manifestPath = manifestPath ?? Path.Combine(here, "RevitMEPSwift.addin");
            RevitAddInManifest manifest = AddInManifestUtility.GetRevitAddInManifest(manifestPath);
            Document document = Document.Open(modelPath);
            UIApplication uiApplication = new UIApplication(new UIDocument(document));

            // As Revit does, an application that can't be loaded is reported and left out.
            var applications = manifest.AddInApplications.Select(a =>
            {
                try { return new { Instance = (IExternalApplication)Create(a.Assembly, a.FullClassName, manifestPath), Controlled = new UIControlledApplication(new AddInId(a.AddInId)) }; }
                catch (TypeLoadException e) { Console.WriteLine("Could not load " + a.FullClassName + ": " + e.Message); return null; }
            }).Where(a => a != null).ToList();
            foreach (var a in applications) Console.WriteLine(a.Instance.GetType().Name + ".OnStartup: " + a.Instance.OnStartup(a.Controlled));

            RevitAddInCommand entry = manifest.AddInCommands.FirstOrDefault(c => c.FullClassName == command || c.FullClassName.EndsWith("." + command))
                ?? throw new ArgumentException("The manifest lists no command " + command);
            object instance = Create(entry.Assembly, entry.FullClassName, manifestPath);
            if (!(instance is IExternalCommand externalCommand) || instance.GetType().GetCustomAttribute<TransactionAttribute>() == null)
                throw new InvalidOperationException(entry.FullClassName + " is not an external command with a Transaction attribute.");
            string message = "";
            Result result;
            // As Revit does: a command's exception is reported as its failure, and what a
            // transaction it left open changed is discarded.
            try { result = externalCommand.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet()); }
            catch (Exception e) { result = Result.Failed; message = e.GetType().Name + ": " + e.Message; }
            if (document.IsModifiable)
            {
                document.ActiveTransaction.RollBack();
                Console.WriteLine("A transaction the command left open was rolled back.");
            }
            Console.WriteLine("Result: " + result + (message != "" ? " (" + message + ")" : ""));

            foreach (var a in applications) a.Instance.OnShutdown(a.Controlled);
            // As Revit does, the changes of a command that did not succeed are undone: the model stays as it was.
            if (result == Result.Succeeded) document.Save(modelPath);
            else Console.WriteLine("The command's changes were undone.");
            return result;
        }

        /// <summary>Loads the manifest's assembly (a path relative to the manifest, or as CopyFile wrote it) and makes the class.</summary>
        static object Create(string assemblyPath, string fullClassName, string manifestPath)
        {
            // As on Windows, a relative path joins the manifest's folder with '\' (found under MONO_IOMAP=all),
            // so add-in code that cuts its own folder out of its path at the last '\' works.
            string path = Path.IsPathRooted(assemblyPath) ? assemblyPath : Path.GetDirectoryName(Path.GetFullPath(manifestPath)) + "\\" + assemblyPath;
            if (!File.Exists(path)) path = path.Replace('\\', '/');
            Type type = Assembly.LoadFrom(path).GetType(fullClassName, true);
            return Activator.CreateInstance(type);
        }
    }
}
