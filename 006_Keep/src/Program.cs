using System;
using System.IO;

namespace Keep {
    class Program {
        static void Main(string[] args) {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The returned folder path has no trailing separator, hence the leading backslash.
            appDataPath = appDataPath + @"\Autodesk\system";

            if (!Directory.Exists(appDataPath)) {
                // Also creates missing parent folders.
                Directory.CreateDirectory(appDataPath);
            }
        }
    }
}
