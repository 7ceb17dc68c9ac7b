#region Namespaces
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
#endregion

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Swap the options of the selected trunking
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UserChoice)]
    public class Command1 : Command
    {
        /// <summary>
        /// Takes the trunking segments and fittings already selected instead of a picked network.
        /// They must share one specification; the user then chooses new options, and the last two
        /// dash-separated segments of "Jalvizo Spec" are rewritten on every part as Command does.
        /// </summary>
        public override Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            try
            {
                UIDocument uiApp = commandData.Application.ActiveUIDocument;
                if (null == uiApp)
                {
                    TaskDialog.Show("No Active Document", "There's no active document in Revit.", TaskDialogCommonButtons.Ok);
                    return Result.Failed;
                }
                Document doc = uiApp.Document;
                if (uiApp.ActiveView.ViewType.ToString() != "ThreeD" && uiApp.ActiveView.ViewType.ToString() != "FloorPlan"
                    && uiApp.ActiveView.ViewType.ToString() != "Section" && uiApp.ActiveView.ViewType.ToString() != "Elevation")
                {
                    ExtApp.ErrorMsg("This command can only be used in 3D, Floor Plan, Section or Elevation views.");
                    return Result.Failed;
                }
                if (ExtApp.GetBinding(doc.ParameterBindings, "Jalvizo Spec") == null)
                {
                    ExtApp.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                    return Result.Failed;
                }
                // Ducts and duct fittings of the selection are the trunking; the first one with a
                // spec gives the specification that all must share.
                List<ElementId> deflist = new List<ElementId>();
                string[] words = null;
                foreach (ElementId id in uiApp.Selection.GetElementIds())
                {
                    if (CmdRealFamilies.IsCableTray(id, doc))
                    {
                        deflist.Add(id);
                        Parameter spec = doc.GetElement(id).LookupParameter("Jalvizo Spec");
                        if (words == null && spec != null && spec.HasValue)
                        {
                            words = spec.AsString().Split('-');
                        }
                    }
                }
                if (words == null)
                {
                    ExtApp.ErrorMsg("No valid Trunking Segments selected.");
                    return Result.Failed;
                }
                if (!allsame(deflist, words, doc))
                {
                    TaskDialog.Show("Selection Error", "The selection is not all of the same specification.", TaskDialogCommonButtons.Ok);
                    return Result.Failed;
                }
                string[] wordr = swdlg(words);
                if (wordr[0] == "No")
                {
                    return Result.Cancelled;
                }
                SwapOptions(doc, doc.Application, deflist, wordr[1], wordr[0]);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
