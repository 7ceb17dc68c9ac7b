/*
 * Opens the Excel enquiry form exported beside the project, named as the project path plus
 * ".xlsx", in the program associated with that file type. If no such file exists, it shows an
 * error dialog naming the expected path instead. Both outcomes return Succeeded; only an exception
 * returns Failed, with its text in msg.
 */
#region Namespaces
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;

using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Diagnostics;

#endregion


namespace RevitAddinJalvizo
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ExtCmd6 : IExternalCommand
    {
        /// <summary>
        /// Null until Execute runs, so the Cached properties throw if read before the command has
        /// run once.
        /// </summary>
        private static ExternalCommandData _cachedCmdData;

        public static UIApplication CachedUiApp
        {
            get { return _cachedCmdData.Application; }
        }

        public static Autodesk.Revit.ApplicationServices.Application CachedApp
        {
            get { return CachedUiApp.Application; }
        }

        public static Document CachedDoc
        {
            get { return CachedUiApp.ActiveUIDocument.Document; }
        }

        public Autodesk.Revit.UI.Result Execute(
              ExternalCommandData cmdData
            , ref string msg
            , ElementSet elemSet)
        {
            // Cache input data.

            _cachedCmdData = cmdData;

            // Obtain application and document objects.

            UIApplication a = cmdData.Application;
            UIDocument uidoc = a.ActiveUIDocument;
            Document _doc = CachedDoc;

            try
            {               
                // For example, "C:\Jobs\Tower.rvt" gives "C:\Jobs\Tower.rvt.xlsx", the same name
                // the export in ExtCmd5 writes.
                string fullpath = _doc.PathName + ".xlsx";
                FileInfo existingFile = new FileInfo(fullpath);
                if (existingFile.Exists)
                {
                    Process.Start(fullpath);
                }
                else
                {
                    // A missing file is reported to the user but not counted as a failure.
                    ErrorMsg(fullpath + " Not found.");
                }
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (System.Exception ex)
            {
                msg = ex.ToString();
                return Autodesk.Revit.UI.Result.Failed;
            }
        }
        #region Methods
        /// <summary>
        /// Error Messages
        /// </summary>
        public static void ErrorMsg(string msg)
        {
            TaskDialog mainDialog = new TaskDialog("Jalvizo Application Error");
            mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            mainDialog.MainInstruction = msg;
            mainDialog.Show();
        }
        #endregion // Methods
    }
}
