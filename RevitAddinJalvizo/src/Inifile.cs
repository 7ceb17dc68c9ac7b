/*
 * Reads and writes values of a Windows INI file at Path through the kernel32 private profile
 * functions; every call goes straight to the file.
 */
using System.Text;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RevitAddinJalvizo
{
    public class Inifile
    {
        public string Path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public Inifile(string iniPath)
        {
            Path = iniPath;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, this.Path);
        }

        public string IniReadValue(string section, string key)
        {
            StringBuilder temp = new StringBuilder(255);
            // The buffer holds up to 254 characters plus the terminator, so longer values are cut
            // off. A missing section or key yields the default "err".
            int i = GetPrivateProfileString(section, key, "err", temp, 255, this.Path);
            return temp.ToString();
        }
    }
}
