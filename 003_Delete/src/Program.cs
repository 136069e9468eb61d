/*
 * Removes two add-in manifest files from the all-users add-in folder of each installed Revit 2014
 * product, leaving other Revit versions untouched.
 */
using System;
using System.IO;

namespace Delete
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {

            foreach (Autodesk.RevitAddIns.RevitProduct p in Autodesk.RevitAddIns.RevitProductUtility.GetAllInstalledRevitProducts())
            {
                string usefulDirectoryPath = p.AllUsersAddInFolder;

                if (p.Version == Autodesk.RevitAddIns.RevitVersion.Revit2014)
                {
                    // File.Delete raises no error when a manifest is already absent, so a second
                    // run does not fail on these files.
                    System.IO.File.Delete(usefulDirectoryPath + "\\RevitRACSwift.addin");
                    System.IO.File.Delete(usefulDirectoryPath + "\\RevitMEPSwift.addin");
                }

            }
        }
    }
}
