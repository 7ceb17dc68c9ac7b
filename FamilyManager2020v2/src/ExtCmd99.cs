/*
 * Command that copies the current UIApplication, the command data and the active document into
 * MyVars1.singleton. Code that depends on UIAPP then works even before the Idling handler has
 * fired. Errors are returned as Failed, with the exception text in the message.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace FamilyManager2020v2
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd99 : IExternalCommand
    {
        #region CachedProps
        private static ExternalCommandData cachedCmdData;

        public static UIApplication CachedUiApp
        {
            get { return cachedCmdData.Application; }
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
            cachedCmdData = cmdData;
            try
            {
                MyVars1.singleton.UIAPP = cachedCmdData.Application;
                MyVars1.singleton.COMMANDDATA = cachedCmdData;
                // With no active document this line throws after UIAPP and COMMANDDATA are already
                // stored, so those two stay updated even though the command reports Failed.
                MyVars1.singleton.doc = cachedCmdData.Application.ActiveUIDocument.Document;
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
