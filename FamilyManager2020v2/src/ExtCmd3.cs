/*
 * Command that shows a "Command 3" message box and then lets the user place an instance of a door
 * type from the document behind MyVars1's UIApplication. PlaceDoor needs MyVars1.singleton.UIAPP
 * to be set, by ExtApp's Idling handler or by ExtCmd99. PlaceDoor shows its own placement
 * exceptions in a message box, so Execute reports Failed only for exceptions thrown outside that
 * inner catch.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using System.Windows.Forms;

namespace FamilyManager2020v2
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd3 : IExternalCommand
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
                MessageBox.Show("Command 3");
                PlaceDoor();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return Result.Failed;
            }
        }

        public static void PlaceDoor()
        {
            UIApplication uiapp = MyVars1.singleton.UIAPP;
            FilteredElementCollector col = new FilteredElementCollector(uiapp.ActiveUIDocument.Document);
            // Both filters narrow the same collector, leaving loaded door types rather than placed
            // door instances.
            col.OfCategory(BuiltInCategory.OST_Doors);
            col.OfClass(typeof(FamilySymbol));
            // Takes whichever door type the collector yields first. With no door types loaded,
            // _memberType is null.
            FamilySymbol _memberType = col.FirstElement() as FamilySymbol;

            try
            {
                // Returns when the user finishes placing. Cancelling with Esc raises Revit's
                // OperationCanceledException, which ends up in the message box below.
                uiapp.ActiveUIDocument.PromptForFamilyInstancePlacement(_memberType);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
    }
}
