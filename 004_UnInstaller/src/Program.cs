/*
 * Deletes two add-in manifest files from the all-users add-in folder of every installed Revit 2020
 * product, leaving other Revit versions untouched.
 */
using Autodesk.RevitAddIns;//必须添加对RevitAddInUtility.dll的引用
using System.IO;
using System;
 
namespace UnInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            // One failure anywhere skips every remaining product and ends with its message.
            try
            {
                var allInstalledProducts = RevitProductUtility.GetAllInstalledRevitProducts();//获取已安装的所有Revit产品
                foreach (RevitProduct product in allInstalledProducts)//遍历所有已安装的Revit产品
                {
                    string targetRevitFolder = product.AllUsersAddInFolder;
                    // Only Revit 2020 is matched, so manifests in folders of other versions
                    // remain.
                    if (product.Version == RevitVersion.Revit2020)
                    {
                        // File.Delete raises no error when a manifest is already absent, so a
                        // repeat run reaches the second delete.
                        File.Delete(targetRevitFolder + @"\RevitRACSwift.addin");
                        File.Delete(targetRevitFolder + @"\RevitMEPSwift.addin");
                    }                  
                }
            }
            catch (Exception ex)
            {
                // Only the message is printed; Main still returns normally afterwards.
                System.Console.WriteLine(ex.Message);
            }
 
        }
 
        
    }
}
