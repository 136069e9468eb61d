// Stand-in for Revit's RevitAddInUtility.dll (namespace Autodesk.RevitAddIns), which ships only
// with Revit: just the members this project calls. Installed products are the year folders under
// CommonApplicationData\Autodesk\Revit\Addins (the environment variable REVIT_ADDINS_ROOT may point
// that root elsewhere); manifests are the real .addin XML, read and saved keeping what is not changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.RevitAddIns
{
    public enum RevitVersion
    {
        Revit2014, Revit2015, Revit2016, Revit2017, Revit2018, Revit2019, Revit2020
    }

    public class RevitProduct
    {
        public RevitVersion Version { get; internal set; }
        /// <summary> 所有用户的插件目录，如 C:\ProgramData\Autodesk\Revit\Addins\2014 </summary>
        public string AllUsersAddInFolder { get; internal set; }
    }

    public static class RevitProductUtility
    {
        /// <summary>
        /// One product per year folder under the add-ins root that names a known version, oldest
        /// first; an empty list when the root is missing.
        /// </summary>
        public static List<RevitProduct> GetAllInstalledRevitProducts()
        {
            string root = Environment.GetEnvironmentVariable("REVIT_ADDINS_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins");
            List<RevitProduct> products = new List<RevitProduct>();
            if (!Directory.Exists(root))
                return products;
            foreach (string folder in Directory.GetDirectories(root).OrderBy(f => f))
            {
                RevitVersion version;
                if (Enum.TryParse("Revit" + Path.GetFileName(folder), out version))
                    products.Add(new RevitProduct { Version = version, AllUsersAddInFolder = folder });
            }
            return products;
        }
    }

    public static class AddInManifestUtility
    {
        public static RevitAddInManifest GetRevitAddInManifest(string manifestFile)
        {
            return new RevitAddInManifest(manifestFile);
        }
    }

    /// <summary> 一个.addin文件：根元素RevitAddIns下的AddIn元素 </summary>
    public class RevitAddInManifest
    {
        private readonly string path;
        private readonly XDocument document;

        public List<RevitAddInCommand> AddInCommands { get; private set; }
        public List<RevitAddInApplication> AddInApplications { get; private set; }

        internal RevitAddInManifest(string manifestFile)
        {
            path = manifestFile;
            // Read through a stream so the path goes through file IO as given, not through a URI.
            using (Stream stream = File.OpenRead(path))
                document = XDocument.Load(stream);
            IEnumerable<XElement> addIns = document.Root.Elements("AddIn");
            AddInCommands = addIns.Where(e => (string)e.Attribute("Type") == "Command").Select(e => new RevitAddInCommand(e)).ToList();
            AddInApplications = addIns.Where(e => (string)e.Attribute("Type") == "Application").Select(e => new RevitAddInApplication(e)).ToList();
        }

        /// <summary> Writes the manifest back to the file it was read from. </summary>
        public void Save()
        {
            using (Stream stream = File.Create(path))
                document.Save(stream);
        }
    }

    /// <summary> One AddIn element; each property is its child element of the same name. </summary>
    public abstract class RevitAddInItem
    {
        protected readonly XElement element;

        internal RevitAddInItem(XElement element)
        {
            this.element = element;
        }

        public string Assembly { get { return Get("Assembly"); } set { Set("Assembly", value); } }
        public string FullClassName { get { return Get("FullClassName"); } set { Set("FullClassName", value); } }
        public Guid AddInId { get { return new Guid(Get("AddInId")); } set { Set("AddInId", value.ToString()); } }
        public string VendorId { get { return Get("VendorId"); } set { Set("VendorId", value); } }

        protected string Get(string name)
        {
            return (string)element.Element(name);
        }

        protected void Set(string name, string value)
        {
            element.SetElementValue(name, value);
        }
    }

    public class RevitAddInCommand : RevitAddInItem
    {
        internal RevitAddInCommand(XElement element) : base(element) { }

        public string Text { get { return Get("Text"); } set { Set("Text", value); } }
    }

    public class RevitAddInApplication : RevitAddInItem
    {
        internal RevitAddInApplication(XElement element) : base(element) { }

        public string Name { get { return Get("Name"); } set { Set("Name", value); } }
    }
}
