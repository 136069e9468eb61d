/*
 * Points every command and application in a Revit .addin manifest under the user's AppData folder
 * at a DLL beside this executable, saves that manifest, then copies it into the all-users add-in
 * folder of each installed Revit 2014. Any exception is caught and printed, so the program never
 * ends on an unhandled error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.RevitAddIns;
using System.Reflection;

namespace CopyFile_1
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string location = assembly.Location;
                // Cutting at the last backslash keeps only the directory, so
                // C:\Tools\CopyFile_1.exe yields C:\Tools.
                string strDllFilePath = location.Remove(location.LastIndexOf("\\"));//DLL输出位置

                //读取本机AppData位置
                //第一步：读取.addin模板
                string source = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                source += "\\FENVIRIX\\Revit MEP AddIn MelmeTra_2014\\";

                string templateAddin = source + "\\RevitRACSwift.addin";                   //.addin位置

                // Indexing element zero throws when no Revit product is installed, and the catch
                // below reports it.
                RevitProduct revitSoftware = RevitProductUtility.GetAllInstalledRevitProducts()[0];
                RevitAddInManifest manifest = AddInManifestUtility.GetRevitAddInManifest(templateAddin);

                foreach (RevitAddInCommand command in manifest.AddInCommands)
                {
                    command.Assembly = strDllFilePath + "\\MelmeTra.RacSwift.dll";
                }

                foreach (RevitAddInApplication revitApp in manifest.AddInApplications)
                {
                    revitApp.Assembly = strDllFilePath + "\\MelmeTra.RacSwift.dll";
                }

                // Saving before copying writes the new DLL paths into the template file that gets
                // copied.
                manifest.Save();

                foreach (RevitProduct revit in RevitProductUtility.GetAllInstalledRevitProducts())
                {
                    string destFolderPath = revit.AllUsersAddInFolder;  //将.addin文件复制至Addins目录下
                    if(revit.Version == RevitVersion.Revit2014)
                    {
                        // Without the overwrite flag, an existing target file makes this throw,
                        // leaving the loop for the catch.
                        File.Copy(templateAddin, destFolderPath + "\\RevitRACSwift.addin");
                    }
                }

            }
            catch(Exception ex)
            {
                // Every exception prints its own message, then this same one.
                Console.WriteLine(ex.Message);
                Console.WriteLine("Double copy is not allowed, which was not expected.");
            }

        }
    }
}
