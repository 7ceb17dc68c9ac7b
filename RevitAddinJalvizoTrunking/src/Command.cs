/*
 * Lets the user pick one trunking segment, gathers every element reachable through its mechanical
 * system's duct network, and rewrites the tail of each part's "Jalvizo Spec" text with options
 * chosen in a WPF dialog. Execute drives the flow. It checks the view type and the parameter
 * binding, then resolves the picked element's system either by system name or by element id. It
 * builds a duplicate-free id list, highlights it, and asks allsame to confirm that the list shares
 * one spec prefix. swdlg then turns the dialog's checkboxes into option letters and a numeric
 * code, and SwapOptions writes both onto every part in one transaction, running the ElementUpdater
 * MOD routines per part. The two Extract helpers choose the largest mechanical or piping system
 * reachable from an element's connectors.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
 using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
#endregion

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Swap the options of a trunking network
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UserChoice)]

    public class Command : IExternalCommand
    {
        #region Standard Commmand
        /// <summary>
        /// Picks one trunking segment and gathers its connected network. The whole network must
        /// share one specification. The user then chooses new options, and the last two
        /// dash-separated segments of "Jalvizo Spec" are rewritten on every part in a single
        /// transaction.
        /// </summary>
        public virtual Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            try
            {
                UIDocument uiApp = commandData.Application.ActiveUIDocument;
                UIApplication ui = commandData.Application;      
                Document doc = commandData.Application.ActiveUIDocument.Document;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                if (null == uiApp)
                {
                    TaskDialog.Show("No Active Document", "There's no active document in Revit.", TaskDialogCommonButtons.Ok);
                    return Result.Failed;
                }
                // The view type is compared by its enum name as text. Any other view, such as a
                // drafting view or a schedule, stops the command before anything is selected or
                // changed.
                if (uiApp.ActiveView.ViewType.ToString() != "ThreeD" && uiApp.ActiveView.ViewType.ToString() != "FloorPlan"
                    && uiApp.ActiveView.ViewType.ToString() != "Section" && uiApp.ActiveView.ViewType.ToString() != "Elevation")
                {
                    ExtApp.ErrorMsg("This command can only be used in 3D, Floor Plan, Section or Elevation views.");
                    return Result.Failed;
                }

                Autodesk.Revit.UI.Selection.Selection sel = ui.ActiveUIDocument.Selection;
                SelectionFilter2 filter = new SelectionFilter2();
                Reference pick = null;
                ElementId sysId = null;
                // deflist collects the network's element ids without duplicates. It feeds three
                // later steps in this order: the selection highlight, the allsame check and the
                // rewrite in SwapOptions.
                List<ElementId> deflist = new List<ElementId>();
                BindingMap bm = doc.ParameterBindings;
                // Every later read and write goes through the "Jalvizo Spec" parameter, so the
                // project must bind it before anything else happens.
                if (ExtApp.GetBinding(bm, "Jalvizo Spec") == null)
                {
                    ExtApp.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                    return Result.Failed;
                }
                try
                {
                    // The filter decides which elements can be picked. Pressing Escape throws
                    // OperationCanceledException, which maps to Cancelled rather than Failed.
                    pick = sel.PickObject(ObjectType.Element, filter, "Select Trunking Segment for Options Replacement.");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return Result.Cancelled;
                }
                if (pick == null)
                {
                    ExtApp.ErrorMsg("No valid Trunking Segments selected.");
                    return Result.Failed;
                }
                else
                {
                    // The pick is cast with as. If it is not an MEPCurve, the parameter lookup
                    // below throws and the outer catch returns Failed with the exception text.
                    Element pickedElement = doc.GetElement(pick);
                    MEPCurve pickedPipe = pickedElement as MEPCurve;
                    //sysname
                    Parameter systemParam = pickedPipe.LookupParameter("System Name");
                    ElementId sysn = systemParam.AsElementId();
                    string sysData = systemParam.AsString();
                    //Jalvizo Spec
                    Parameter dPipeSpec = pickedPipe.LookupParameter("Jalvizo Spec");
                    string dPipeData = dPipeSpec.AsString();

                    // Splitting on '-' gives the spec segments. words[0] is the prefix that
                    // allsame checks, and swdlg receives the whole array; for example, "P-Q-R-S-T"
                    // gives five words with "P" as the prefix.
                    string[] words = dPipeData.Split('-');
                    FilteredElementCollector syscol = new FilteredElementCollector(doc).OfClass(typeof(MEPSystem));
                    ICollection<ElementId> mechlist = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MechanicalEquipment).ToElementIds();
                    List<ElementId> unif = new List<ElementId>();
                    // The first MEPSystem whose Name equals the System Name text sets sysId. The
                    // equipment loop after it can overwrite that if an equipment id equals the
                    // parameter's element id.
                    foreach (MEPSystem sys in syscol)
                    {
                        if (sys.Name == sysData)
                        {
                            sysId = sys.Id;
                            break;
                        }
                    }
                    foreach (ElementId sid in mechlist)
                    {
                        if (sid == sysn)
                        {
                            sysId = sid;
                            break;
                        }
                    }
                    // sysId is still null only when neither loop matched, and that case ends with
                    // a message box instead of a change.
                    if (sysId != null)
                    {
                        ElementClassFilter sfilter = new ElementClassFilter(typeof(MEPSystem));
                        ElementCategoryFilter mfilter = new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment);
                        LogicalAndFilter orfilter = new LogicalAndFilter(sfilter, mfilter);
                        FilteredElementCollector mcol = new FilteredElementCollector(doc);
                        IList<Element> sslist = mcol.WherePasses(orfilter).ToElements();


                        MEPSystem mepsys = doc.GetElement(sysId) as MEPSystem;
                        // For each member element, every connector that belongs to a mechanical
                        // system contributes that system's whole DuctNetwork. The collected list
                        // can therefore reach beyond the system's own element list.
                        foreach (Element e in mepsys.Elements)
                        {
                            ConnectorSet conset = ElementUpdater1.GetConnectors(e);
                            foreach (Connector c in conset)
                            {
                                // A connector that belongs to no mechanical system, such as an
                                // open end, adds nothing.
                                Autodesk.Revit.DB.Mechanical.MechanicalSystem ms = c.MEPSystem as Autodesk.Revit.DB.Mechanical.MechanicalSystem;
                                if (ms == null) { continue; }
                                ElementSet conelements = ms.DuctNetwork;

                                foreach (Element conelement in conelements)
                                {
                                    ElementId elementId = conelement.Id;
                                    string cData = conelement.GetType().Name + " " + conelement.Id.ToString();
                                    // List.Contains is a linear scan, so removing duplicates this
                                    // way costs time that grows with the square of the network
                                    // size.
                                    if (!deflist.Contains(elementId))
                                    {
                                        deflist.Add(elementId);
                                    }
                                }
                            }
                            // The member itself is added after its connectors' networks, so it is
                            // included even when none of its connectors belongs to a mechanical
                            // system.
                            ElementId id = e.Id;
                            string data = e.GetType().Name + " " + e.Id.ToString();
                            if (!deflist.Contains(id))
                            {
                                deflist.Add(id);
                            }
                        }
                        // Clearing first and then setting deflist replaces any earlier selection,
                        // so the collected network stays highlighted while the dialogs are open.
                        uiApp.Selection.SetElementIds(new List<ElementId>());
                        uiApp.Selection.SetElementIds(deflist);
                        if (!allsame(deflist, words, doc))
                        {
                            TaskDialog.Show("Selection Error", "The selected network is not all of the same specification.", TaskDialogCommonButtons.Ok);
                            return Result.Failed;
                        }
                        // swdlg returns the option letters first and the numeric code second. The
                        // letters come back as "No" when the dialog is not confirmed, which ends
                        // the command as Cancelled before any change is made.
                        string[] wordr = swdlg(words);
                        string sp = wordr[0];
                        string adds = wordr[1];
                        if (sp == "No")
                        {
                            return Result.Cancelled;
                        }
                        SwapOptions(doc, app, deflist, adds, sp);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Cannot identify Trunking system");
                        return Result.Failed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including Revit API errors, is reported
                // through message with Result.Failed.
                message = ex.Message;
                return Result.Failed;
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Rewrites the last two dash-separated segments of "Jalvizo Spec" on every part with the
        /// numeric code adds and the letters sp, and runs the updaters' MOD path on each part.
        /// </summary>
        protected static void SwapOptions(Document doc, Autodesk.Revit.ApplicationServices.Application app, List<ElementId> deflist, string adds, string sp)
        {
                        // One transaction covers the whole network. An exception on any part
                        // before Commit disposes the transaction uncommitted, so none of the edits
                        // are kept.
                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Swap Trunking Options");
                            foreach (ElementId id in deflist)
                            {
                                Element conelement = doc.GetElement(id);
                                // FamilyInstance and MEPCurve are separate Revit classes, so at
                                // most one of the two branches runs for a given element, and an
                                // element of neither kind is left unchanged. Both branches rewrite
                                // the spec the same way but call different updater routines
                                // afterwards.
                                if (conelement is FamilyInstance)
                                {
                                    FamilyInstance fi = conelement as FamilyInstance;
                                    Parameter fiSpec = fi.LookupParameter("Jalvizo Spec");
                                    if (fiSpec != null)
                                    {
                                        if (fiSpec.HasValue)
                                        {
                                            string especmark = fiSpec.AsString();
                                            string[] especs = especmark.Split('-');
                                            int z = 0;
                                            string newspec = "";
                                            // All segments except the last two are rejoined, and
                                            // then adds and sp are appended. Example: "P-Q-R-S-T"
                                            // with adds "230W" and sp "DC" loops over z = 0 to 2
                                            // and gives "P-Q-R-230W-DC". With two or fewer
                                            // segments the loop adds nothing and the result starts
                                            // with '-', as in "-230W-DC".
                                            while (z < especs.Count() - 2)
                                            {
                                                if (newspec == "")
                                                {
                                                    newspec = especs[z];
                                                }
                                                else
                                                {
                                                    newspec = newspec + '-' + especs[z];
                                                }
                                                z++;
                                            }
                                            newspec = newspec + '-' + adds + '-' + sp;
                                            // Set is skipped when the text is already equal, but
                                            // Regenerate and the updater still run for every part
                                            // that has a value.
                                            if (fiSpec.AsString() != newspec)
                                            {
                                                fiSpec.Set(newspec);
                                            }
                                            // Regenerating after the Set means the MOD routine
                                            // that follows works on an up-to-date model within
                                            // this same transaction.
                                            doc.Regenerate();
                                            ElementUpdater1.stuffitfittingAdd(id, doc, "MOD");
                                        }
                                    }
                                }
                                if (conelement is MEPCurve)
                                {
                                    MEPCurve fi = conelement as MEPCurve;
                                    Parameter fiSpec = fi.LookupParameter("Jalvizo Spec");
                                    if (fiSpec != null)
                                    {
                                        if (fiSpec.HasValue)
                                        {
                                            string especmark = fiSpec.AsString();
                                            string[] especs = especmark.Split('-');
                                            int z = 0;
                                            string newspec = "";
                                            // This is the same rejoin as in the family-instance
                                            // branch: the last two segments are dropped and
                                            // replaced by adds and sp.
                                            while (z < especs.Count() - 2)
                                            {
                                                if (newspec == "")
                                                {
                                                    newspec = especs[z];
                                                }
                                                else
                                                {
                                                    newspec = newspec + '-' + especs[z];
                                                }
                                                z++;
                                            }
                                            newspec = newspec + '-' + adds + '-' + sp;
                                            if (fiSpec.AsString() != newspec)
                                            {
                                                fiSpec.Set(newspec);
                                            }
                                            // The segment branch regenerates in the same way, then
                                            // runs ElementUpdater2's routine, which also receives
                                            // the Application.
                                            doc.Regenerate();
                                            ElementUpdater2.stuffitfitting(id, doc, app, "MOD");
                                        }
                                    }
                                }
                            }
                            // Commit is reached only after every id in deflist has been processed,
                            // including all the updater calls.
                            t.Commit();
                        }
        }
        /// <summary>
        /// Returns true only if every part that has a "Jalvizo Spec" value starts with words[0].
        /// Parts without the parameter or without a value are skipped, and an empty list gives
        /// true.
        /// </summary>
        protected bool allsame(List<ElementId> ids, string[] words, Document doc)
        {
            bool allsame = true;
            // The check is a plain prefix test against words[0]. For example, "T1" accepts both
            // "T1-..." and "T10-...", and the first spec that fails the test returns false at
            // once.
            string spec = words[0];
            foreach (ElementId id in ids)
            {
                Element conelement = doc.GetElement(id);
                if (conelement is FamilyInstance)
                {
                    FamilyInstance fi = conelement as FamilyInstance;
                    Parameter fiSpec = fi.LookupParameter("Jalvizo Spec");
                    if (fiSpec != null)
                    {
                        if (fiSpec.HasValue)
                        {
                            string especmark = fiSpec.AsString();
                            if (especmark.StartsWith(spec) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
                if (conelement is MEPCurve)
                {
                    MEPCurve fi = conelement as MEPCurve;
                    Parameter fiSpec = fi.LookupParameter("Jalvizo Spec");
                    if (fiSpec != null)
                    {
                        if (fiSpec.HasValue)
                        {
                            string especmark = fiSpec.AsString();
                            if (especmark.StartsWith(spec) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return allsame;
        }
        /// <summary>
        /// Shows UserControl3 modally and turns its controls into a two-element array. ot[0] holds
        /// the option letters in the fixed order S, D, C, E, F, M, G, and ot[1] holds the three
        /// counts a, b and c followed by d. If the dialog returns false or null, the defaults "No"
        /// and "000W" come back, and Execute reads that as a cancel.
        /// </summary>
        protected string[] swdlg(string[] words)
        {
            string fa = "No";
            string fs = "000W";
            string[] ot = { fa, fs };
            string a = "0";
            string b = "0";
            string c = "0";
            string d = "0";
            string sz = words[words.Length - 1];
            string typey = words[0];
            UserControl3 uc = new UserControl3();
            System.Nullable<bool> dlgOwner = uc.ShowDialog();
            if (dlgOwner.HasValue && dlgOwner.Value)
            {
                // fa restarts empty on confirmation, so confirming with nothing checked returns an
                // empty letter string, not "No", and the rewrite still runs.
                fa = "";
                if (uc.SA.IsChecked == true)
                {
                    fa = "S";
                }
                if (uc.DIV.IsChecked == true)
                {
                    fa += "D";
                    // The format "0." prints the value rounded to a whole number with no decimals,
                    // so 2.6 becomes "3". Each unchecked count stays "0".
                    a = uc.DIVNum.Value.ToString("0.");
                }
                else
                {
                    a = "0";
                }
                if (uc.SC.IsChecked == true)
                {
                    fa += "C";
                    b = uc.SCNum.Value.ToString("0.");
                }
                else
                {
                    b = "0";
                }
                if (uc.SCE.IsChecked == true)
                {
                    fa += "E";
                    c = uc.SCENum.Value.ToString("0.");
                }
                else
                {
                    c = "0";
                }
                if (uc.SF.IsChecked == true)
                {
                    fa += "F";
                }
                if (uc.AM.IsChecked == true)
                {
                    fa += "M";
                }
                if (uc.DG.IsChecked == true)
                {
                    fa += "G";
                }
                // The three checks are tested in the order W, G, C, so when several are checked
                // the last one tested wins. With none checked, d stays "0".
                if (uc.DDAW.IsChecked == true)
                {
                    d = "W";
                }
                if (uc.DDAG.IsChecked == true)
                {
                    d = "G";
                }
                if (uc.DDAC.IsChecked == true)
                {
                    d = "C";
                }
                // The four parts are joined without separators. Example: DIV at 2, SC at 3, SCE
                // unchecked and DDAW checked give "2" + "3" + "0" + "W" = "230W".
                fs = a + b + c + d;
                ot[0] = fa;
                ot[1] = fs;
            }
            return ot;
        }

        /// <summary>
        /// A single-string variant of swdlg that uses UserControl2. It preselects checkboxes from
        /// the letters in the last spec segment and a type button from the first segment, with
        /// stackPanel1 disabled. It returns only the chosen letters, or "No" if the dialog is not
        /// confirmed.
        /// </summary>
        private string swdlgold(string[] words)
        {
            string fa = "No";
            string sz = words[words.Length - 1];
            string typey = words[0];
            UserControl2 uc = new UserControl2();
            // An empty first segment falls back to "ME3". A segment that matches none of the names
            // below leaves every type button unchecked.
            if (typey == "")
            { typey = "ME3"; }
            uc.stackPanel1.IsEnabled = false;
            // Each test looks for one letter anywhere in the last segment, so a segment of "SD"
            // checks both SA and DIV.
            if (sz.Contains('S'))
            {
                uc.SA.IsChecked = true;
            }
            if (sz.Contains('D'))
            {
                uc.DIV.IsChecked = true;
            }
            if (sz.Contains('C'))
            {
                uc.SC.IsChecked = true;
            }
            if (sz.Contains('E'))
            {
                uc.SCE.IsChecked = true;
            }
            if (sz.Contains('F'))
            {
                uc.SF.IsChecked = true;
            }
            if (sz.Contains('M'))
            {
                uc.AM.IsChecked = true;
            }
            if (typey != null)
            {
                if (typey == "ME3")
                {
                    uc.ME3.IsChecked = true;
                }
                else if (typey == "MEC3")
                {
                    uc.MEC3.IsChecked = true;
                }
                else if (typey == "MTD3")
                {
                    uc.MTD3.IsChecked = true;
                }
                else if (typey == "MTDQ3")
                {
                    uc.MTDQ3.IsChecked = true;
                }
                else if (typey == "MTS3")
                {
                    uc.MTS3.IsChecked = true;
                }
                else if (typey == "MTDQ3")
                {
                    uc.MTDQ3.IsChecked = true;
                }
                else if (typey == "MTD4")
                {
                    uc.MTD4.IsChecked = true;
                }
                else if (typey == "MTDQ4")
                {
                    uc.MTDQ4.IsChecked = true;
                }
                else if (typey == "MTS4")
                {
                    uc.MTS4.IsChecked = true;
                }
                else if (typey == "MT60")
                {
                    uc.MT60.IsChecked = true;
                }
                else if (typey == "MT105")
                {
                    uc.MT105.IsChecked = true;
                }
                else if (typey == "MM1")
                {
                    uc.MM1.IsChecked = true;
                }
                else if (typey == "MM2")
                {
                    uc.MM2.IsChecked = true;
                }
                else if (typey == "MM3")
                {
                    uc.MM3.IsChecked = true;
                }
                else if (typey == "MM4")
                {
                    uc.MM4.IsChecked = true;
                }
            }
            System.Nullable<bool> dlgOwner = uc.ShowDialog();
            string typec = "";
            if (dlgOwner.HasValue && dlgOwner.Value)
            {
                // As in swdlg, confirming clears fa first, so the letters come back in the fixed
                // order S, D, C, E, F, M, G whatever order they had in the spec.
                fa = "";
                if (uc.SA.IsChecked == true)
                {
                    fa = "S";
                }
                if (uc.DIV.IsChecked == true)
                {
                    fa += "D";
                }
                if (uc.SC.IsChecked == true)
                {
                    fa += "C";
                }
                if (uc.SCE.IsChecked == true)
                {
                    fa += "E";
                }
                if (uc.SF.IsChecked == true)
                {
                    fa += "F";
                }
                if (uc.AM.IsChecked == true)
                {
                    fa += "M";
                }
                if (uc.DG.IsChecked == true)
                {
                    fa += "G";
                }
            }
            return fa;
        }
        /// <summary>
        /// Resolves the system for an element. A MechanicalSystem or PipingSystem is returned as
        /// is, and any other MEPSystem gives null. A FamilyInstance or MEPCurve is resolved through
        /// its connectors, and any other element gives null.
        /// </summary>
        private MEPSystem ExtractMechanicalOrPipingSystem(Element selectedElement)
        {
            MEPSystem sys = null;
            if (selectedElement is MEPSystem)
            {
                // The selected element is a system; it must be either
                // a mechanical or a piping system.

                if (selectedElement is Autodesk.Revit.DB.Mechanical.MechanicalSystem || selectedElement is Autodesk.Revit.DB.Plumbing.PipingSystem)
                {
                    sys = selectedElement as MEPSystem;
                    return sys;
                }
            }
            else
            {
                FamilyInstance fi = selectedElement as FamilyInstance;
                if (fi != null)
                {
                    MEPModel mepModel = fi.MEPModel;
                    ConnectorSet connSet = null;
                    // If reading the connectors throws, for example because MEPModel is null,
                    // connSet stays null and ExtractSystemFromConnectors returns null.
                    try
                    {
                        connSet = mepModel.ConnectorManager.Connectors;
                    }
                    catch (Exception)
                    {
                        sys = null;
                    }
                    sys = ExtractSystemFromConnectors(connSet);
                }
                else
                {
                    // If element is a MEPCurve, get its one and only
                    // MEP system and look into it.
                    MEPCurve m = selectedElement as MEPCurve;
                    if (m != null)
                    {
                        ConnectorSet connSet = null;
                        connSet = m.ConnectorManager.Connectors;
                        sys = ExtractSystemFromConnectors(connSet);
                    }
                }
            }

            return sys;
        }
        /// <summary>
        /// Keeps only mechanical and piping systems from the connectors and returns the one with
        /// the most elements. A null or empty set, or one with no such system, gives null.
        /// </summary>
        private static MEPSystem ExtractSystemFromConnectors(ConnectorSet connectors)
        {
            MEPSystem sys = null;
            if (null == connectors || 0 == connectors.Size)
            {
                return null;
            }

            // Get systems from connectors

            List<MEPSystem> systems
              = new List<MEPSystem>();

            foreach (Connector con in connectors)
            {
                MEPSystem s = con.MEPSystem;
                if (null == s)
                {
                }
                else
                {
                    if (s is Autodesk.Revit.DB.Mechanical.MechanicalSystem)
                    {
                        systems.Add(s);
                    }
                    else if (s is Autodesk.Revit.DB.Plumbing.PipingSystem)
                    {
                        systems.Add(s);
                    }
                }
            }

            int n = systems.Count;

            if (0 != n)
            {
                int nMax = 0;

                // We'll give the system back to the largest.

                foreach (MEPSystem s in systems)
                {
                    // The comparison is strict, so on a tie the first system seen is kept. For
                    // example, sizes 4, 9 and 9 pick the second system.
                    if (s.Elements.Size > nMax)
                    {
                        sys = s;
                        nMax = s.Elements.Size;
                    }
                }
            }
            return sys;
        }
        #endregion
    }
}
