/*
 * Installs a Revit add-in manifest: loads a .addin template from roaming application data, points
 * every command and application entry at a DLL beside this executable, saves it, then copies it
 * into each installed Revit 2014 product's all-users add-in folder. Any exception is shown in a
 * message box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Autodesk.RevitAddIns;

namespace CopyFile
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Assembly assem = Assembly.GetExecutingAssembly();
                string currentPath = assem.Location;
                // Strips the file name, leaving the executable's folder without a trailing
                // backslash; e.g. C:\Tools\CopyFile.exe becomes C:\Tools.
                currentPath = currentPath.Remove(currentPath.LastIndexOf("\\"));

                string templateFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                templateFolder += @"\DJTY\Revit MEP AddIn MelmeTra_2014\";

                string tempAddinPath = templateFolder + @"\RevitMEPSwift.addin";

                var firstProduct = RevitProductUtility.GetAllInstalledRevitProducts()[ 0];
                RevitAddInManifest addInManifest = AddInManifestUtility.GetRevitAddInManifest(tempAddinPath);

                foreach (RevitAddInCommand addInCommand in addInManifest.AddInCommands)
                {
                    addInCommand.Assembly = currentPath + @"\MelmeTra.MileTec.dll";
                }
                foreach (RevitAddInApplication addInApplication in addInManifest.AddInApplications)
                {
                    addInApplication.Assembly = currentPath + @"\MelmeTra.MileTec.dll";
                }

                // Saving must come before the copy loop, which copies the saved template file.
                addInManifest.Save();
                


                foreach (RevitProduct revitProduct in RevitProductUtility.GetAllInstalledRevitProducts())
                {
                    string destFolderPath = revitProduct.AllUsersAddInFolder;

                    // File.Copy without overwrite throws if the manifest already exists, which
                    // lands in the catch below.
                    if(revitProduct.Version == RevitVersion.Revit2014)
                        File.Copy(tempAddinPath, destFolderPath + @"\RevitMEPSwift.addin");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Console.WriteLine("Double copy is not allowed, which was not expected.");
            }           
        }
    }
}
