/*
 * Resets the stored Type and TypeSt settings to "MT60" when a document is open. It does not touch
 * the model or open a transaction. The values are assigned on Properties.Settings.Default, and no
 * Save is called here.
 */
#region Namespaces
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
#endregion

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Set the default trunking type
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UserChoice)]
    public class SwapDef : IExternalCommand
    {
        #region Standard Commmand
        public virtual Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            try
            {
                UIDocument uiApp = commandData.Application.ActiveUIDocument;
                // Without an active document the command fails before changing any setting, so the
                // reset happens only while a project is open.
                if (null == uiApp)
                {
                    TaskDialog.Show("No Active Document", "There's no active document in Revit.", TaskDialogCommonButtons.Ok);
                    return Result.Failed;
                }
                Properties.Settings.Default.Type = "MT60";
                Properties.Settings.Default.TypeSt = "MT60";



            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

            return Result.Succeeded;
        }
        #endregion 
    }
}
