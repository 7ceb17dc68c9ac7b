#region Namespaces
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
#endregion

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Open the help document shipped beside the add-in
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd7 : IExternalCommand
    {
        /// <summary>
        /// Opens Resources\Help.html in the program associated with it; a missing file still
        /// returns Succeeded after the warning.
        /// </summary>
        public Result Execute(ExternalCommandData cmdData, ref string msg, ElementSet elemSet)
        {
            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                path += @"\Resources\Help.html";
                path = path.Replace(@"file:\", "");
                if (File.Exists(path))
                {
                    Process.Start(path);
                }
                else
                {
                    ExtApp.ErrorMsg(path + " Not found.");
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return Result.Failed;
            }
        }
    }
}
