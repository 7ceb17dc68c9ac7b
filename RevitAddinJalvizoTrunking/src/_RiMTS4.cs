/*
 * Starts placement for the "MTS4" trunking type. It clears the Opts, OptsSt and Nums settings and
 * records "MTS4" as both Type and TypeSt. It then passes the type and the command data to
 * ExtApp.putit and returns that Result, so putit always sees empty values in the cleared settings.
 * Any exception becomes Failed with its message.
 */
#region Namespaces
using System;
 using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
#endregion

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Creating a new flex trunking network
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UserChoice)]
    public class _RiMTS4 : IExternalCommand
    {
        #region Standard Commmand
        public virtual Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            try
            {
                Properties.Settings.Default.Opts = "";
                Properties.Settings.Default.OptsSt = "";
                Properties.Settings.Default.Nums = "";
                Properties.Settings.Default.Type = "MTS4";
                Properties.Settings.Default.TypeSt = "MTS4";
                return (ExtApp.putit("MTS4", commandData));
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

        }
        #endregion 

    }
}
