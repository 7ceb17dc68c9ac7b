/*
 * Ribbon command that shows the dockable pane registered by ExtApp under its static paneId. It
 * stores the command data in a public static so the Cached* properties can reach the UI
 * application, the application and the active document. Those properties work only after Execute
 * has run once. Any exception becomes Failed, with its text in the message.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using wf = System.Windows.Forms;

namespace FamilyManager2020v2
{
    [Transaction(TransactionMode.Manual)]

    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd : IExternalCommand
    {
        #region CachedProps
        public static ExternalCommandData _cachedCmdData;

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
        #endregion
        public Result Execute(ExternalCommandData cmdData, ref string msg, Autodesk.Revit.DB.ElementSet elemSet)
        {
            _cachedCmdData = cmdData;
            try
            {
                // Looks the pane up by ExtApp.paneId, which exists only if OnStartup got as far as
                // registering it.
                DockablePane dp = CachedUiApp.GetDockablePane(ExtApp.paneId);

                if (dp != null)
                {
                    dp.Show();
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
