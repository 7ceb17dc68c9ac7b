/*
 * Changes the coupler settings of cable trays. Execute takes the cable trays in the current
 * selection or, if there are none, lets the user pick them through SelectionFilter1. It then shows
 * UserControl2, preset from the saved settings, to choose a coupler type and a divider. Finally it
 * calls ElementUpdater1MWT.stuffitCableTrays for each tray inside one transaction, passing the XML
 * document loaded by ElementUpdater1MWT.Openxmlfile. Execute stores its command data in a static
 * field that the Cached properties read, so those properties work only after Execute has run.
 * Static helpers also load MC families from the add-in's Resources folder, find a parameter
 * binding by name and rebind a shared parameter.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Reflection;
#endregion


namespace RevitAddinJalvizo
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ExtCmd4 : IExternalCommand
    {
        /// <summary>
        /// Shared by all instances and static callers; it is null until the first Execute, so
        /// CachedUiApp, CachedApp and CachedDoc throw a NullReferenceException if read earlier.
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
            // Evaluated on every read, so it returns whichever document is active at that moment.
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
            // Goes through the static cache, which is why the cache has to be assigned first.
            Document _doc = CachedDoc;

            //Ensure doc is a project document
            if (_doc.IsFamilyDocument)
            {
                ErrorMsg("This command can only be used in a project, not in a family file.");
                return Autodesk.Revit.UI.Result.Failed;
            }

            XmlDocument Dataxmldoc;
            // Read once and reused for every tray updated in the loop below.
            ElementUpdater1MWT.Openxmlfile(out Dataxmldoc);

            try
            {
                // Get & filter selected Cable Trays

                IList<Reference> selectedRefList = null;
                // Stays null until the first cable tray is found, so both null and an empty list
                // mean that the selection held nothing usable.
                IList<ElementId> selectedElements = null;

                ICollection<ElementId> initSelElemIds = a.ActiveUIDocument.Selection.GetElementIds();
                int selCount = initSelElemIds.Count;

                // Process initial selection
                if (selCount > 0)
                {
                    // Filter initial selection

                    foreach (ElementId id in initSelElemIds)
                    {
                        // Elements that are not cable trays are dropped silently; for example, a
                        // selection of two trays and a wall yields a list of the two trays.
                        if (IsCableTray(id, _doc))
                        {
                            if (selectedElements == null)
                            {
                                selectedElements = new List<ElementId>();
                            }
                            selectedElements.Add(id);
                        }
                    }
                }
                
                // If initial selection fails to get elements,
                // prompt user to select elements

                if (selectedElements == null || selectedElements.Count == 0)
                {
                    // Reached only when the pre-selection held no cable trays; PickObjects lets
                    // the user pick several elements, limited by SelectionFilter1.
                    Selection uiSel = a.ActiveUIDocument.Selection;
                    SelectionFilter1 selFilter = new SelectionFilter1();
                    try
                    {
                        selectedRefList = uiSel.PickObjects(ObjectType.Element, selFilter,"Select Cable trays to change Coupler.");
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        // Operation canceled.  Not an error.
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }

                    selectedElements = new List<ElementId>(selectedRefList.Select(r => r.ElementId));
                }
                
                // Covers a pick that finished with nothing selected.
                if (selectedElements == null || selectedElements.Count == 0)
                {
                    ErrorMsg("No valid Cable trays selected.");
                    return Autodesk.Revit.UI.Result.Failed;
                }

                // Get type of Coupler
                UserControl2 wpf = new UserControl2();

                // The saved values preselect the dialog. A DivNum of "2" checks DIV2, and any
                // value other than "1" or "2" checks DIV0. A Type matching none of the four names
                // leaves every type control unchecked.
                string defType = Properties.Settings.Default.Type.ToString();
                string defDiv = Properties.Settings.Default.DivNum.ToString();
                
                if (defDiv != null)
                {
                    if (defDiv == "1")
                        wpf.DIV1.IsChecked = true;
                    else if (defDiv == "2")
                        wpf.DIV2.IsChecked = true;
                    else
                        wpf.DIV0.IsChecked = true;

                }

                if (defType != null)
                {
                    if (defType == "MCQC")
                        wpf.MCQC.IsChecked = true;
                    else if (defType == "MCSSC")
                        wpf.MCSSC.IsChecked = true;
                    else if (defType == "MCCA")
                        wpf.MCCA.IsChecked = true;
                    else if (defType == "MCFJC")
                        wpf.MCFJC.IsChecked = true;


                }

                bool? ret = wpf.ShowDialog();

                // If OK is pressed with no type control checked, type stays empty and is still
                // saved and passed to the updater. The divider falls back to 0 when neither DIV1
                // nor DIV2 is checked.
                String type = "";
                int divider = 0;

                // On cancel or close the command ends and no tray is changed.
                if (ret.HasValue && ret.Value)
                {

                    // Calculate values and set properties
                    if (true == wpf.MCQC.IsChecked)
                        type = "MCQC";
                    else if (true == wpf.MCSSC.IsChecked)
                        type = "MCSSC";
                    else if (true == wpf.MCCA.IsChecked)
                        type = "MCCA";
                    else if (true == wpf.MCFJC.IsChecked)
                        type = "MCFJC";

                    if (true == wpf.DIV1.IsChecked)
                        divider = 1;
                    else if (true == wpf.DIV2.IsChecked)
                        divider = 2;
                    else
                        divider = 0;


                }
                else
                    return Autodesk.Revit.UI.Result.Cancelled;


                // Written back to the settings object, so the next run in this process preselects
                // the same choices in the dialog above.
                Properties.Settings.Default.Type = type;
                Properties.Settings.Default.DivNum = divider.ToString();

                // All trays change inside one transaction. An exception from any update jumps to
                // the catch below before Commit, and disposing the uncommitted transaction rolls
                // back the trays already changed.
                using (Transaction t = new Transaction(_doc))
                {
                    t.Start("Disable Temporary Isolate");
                    foreach (ElementId elemId in selectedElements)
                    {
                        ElementUpdater1MWT.stuffitCableTrays(elemId, _doc, Dataxmldoc, type, divider);
                    }
                    t.Commit();

                }
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (System.Exception ex)
            {
                // The full exception text, stack trace included, is returned through msg with
                // Failed.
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
            // Shows a modal warning dialog with msg as its main instruction; Show blocks until the
            // user closes it.
            TaskDialog mainDialog = new TaskDialog("Jalvizo Application Error");
            mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            mainDialog.MainInstruction = msg;
            mainDialog.Show();
        }

        /// <summary>
        /// Returns true when every listed MC family is already in the document or its .rfa file was
        /// found and passed to LoadFamily. A missing file shows a dialog for that name and makes
        /// the result false, but the remaining names are still checked, so several dialogs can
        /// appear. LoadFamily changes the document, so the caller must have a transaction open.
        /// </summary>
        public static bool CheckDependants(Document doc)
        {
            bool ok = true;

            // If this is a project document
            // Then ensure that the MC Connector families are loaded

            if (doc.ActiveView == null)
            {
                // With no active view the check is skipped and reported as passing.
                return true;
            }

            ok = true;

            IList<string> dependants = new List<string> {
                "MCFJC(A)",
                "MCFJC",
                "MCCA",
                "MCCA(A)",
                "MCCB",
                "MCCB(A)",
                "MCCL(A)",
                "MCM620NW",
                "MCM620NW(A)",
                "MCQC",
                "MCQC(A)",
                "MCQLL",
                "MCQLL(A)",
                "MCQLS",
                "MCQLS(A)",
                "MCSP(A)",
                "MCSP90(A)",
                "MCSSC",
                "MCSSC(A)"
            };

            // With these four, the list holds 23 names.
            dependants.Add("MCD30(A)");
            dependants.Add("MCD55(A)");
            dependants.Add("MCD75(A)");
            dependants.Add("MCD106(A)");

            FilteredElementCollector famCollector = new FilteredElementCollector(doc).OfClass(typeof(Family));

            foreach (var name in dependants)
            {
                // Each name is compared exactly and case-sensitively against every Family in the
                // document.
                var fam = famCollector.FirstOrDefault(e => e.Name.Equals(name)) as Family;

                if (fam == null)
                {
                    String curPath = "";
                    // CodeBase is a URI, and GetDirectoryName turns it into a string starting with
                    // "file:\", for example "file:\C:\Addins". The prefix is stripped to leave a
                    // file-system path.
                    curPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    if (curPath.StartsWith(@"file:\"))
                    {
                        curPath = curPath.Substring(@"file:\".Length);
                    }

                    var rfaPath = curPath + @"\Resources\Dependent\" + name + ".rfa";
                    
                    if(!File.Exists(rfaPath))
                    {
                        ErrorMsg(string.Format("Please ensure that the family file '{0}' exists in '{1}'.",name,curPath + @"\Resources\Dependent\"));
                        // A missing file clears the result flag and is not loaded.
                        ok = false;
                    }
                    else
                        doc.LoadFamily(rfaPath, out fam);
                }
            }

            return ok;
        }

        #region Get Selection Methods
        /// <summary>
        /// Identify a CableTray by examining its Category object.
        /// </summary>
        public static bool IsCableTray(ElementId e, Document doc)
        {
            bool ret = false;
            Element elem = doc.GetElement(e);
            Category cg = elem.Category;
            // An element with no category gives false.
            if (cg != null)
            {
                // Compares the integer of the category id with the built-in cable tray category,
                // so cable tray fittings, which have their own category, are rejected.
                if (cg.Id.IntegerValue.Equals(
                  (int)BuiltInCategory.OST_CableTray))
                {
                    ret = true;
                }
            }
            return ret;
        }
        #endregion // IsCableTray

        #region Get Param Methods 
        //get the binding information of certain parameter
        public static Binding GetBinding(
            BindingMap map,
            string name)
        {
            // Walks every definition-binding pair from the start. It returns the binding of the
            // first definition whose name matches exactly, or null if none matches.
            DefinitionBindingMapIterator it = map.ForwardIterator();
            it.Reset();
            while (it.MoveNext())
            {
                if (it.Key.Name == name)
                {
                    return it.Current as Binding;
                }
            }
            return null;
        }
        #endregion

        #region Append Param to Project Methods

        /// <summary>
        /// Redefine a project parameter by another shared parameter.
        /// </summary>
        public static void RawReplaceProjectParameterWithExistingSharedParameter(
            Autodesk.Revit.ApplicationServices.Application app,
            string name,
            CategorySet cats, BuiltInParameterGroup group, bool inst)
        {
            //Get our parameter
            DefinitionFile df = app.OpenSharedParameterFile();
            // Requires a shared parameter file to be set for the application; otherwise the
            // exception goes to the caller.
            if (df == null) throw new Exception("No SharedParameter File!");
            // Flattens the definitions of every group and keeps those with the given name; if
            // several groups hold that name, the first one found is used.
            var result = df.Groups.Cast<DefinitionGroup>().SelectMany(dg => dg.Definitions.Cast<ExternalDefinition>(), (dg, d) => new { dg, d })
                .Where(d => d.d.Name == name)
                .Select(d => d.d);
            if (result == null || result.Count() < 1) throw new Exception("Invalid Name Input!");

            ExternalDefinition def = result.First();

            //Create a new Binding
            Binding b = app.Create.NewTypeBinding(cats);
            // A type binding is made first and replaced by an instance binding when inst is true,
            // so inst chooses between the two for the given categories.
            if (inst) b = app.Create.NewInstanceBinding(cats);

            //Get the BindingMap of current document.
            UIApplication uiapp = new UIApplication(app);
            // Acts on the application's active document. Changing ParameterBindings needs an open
            // transaction, which the caller must provide.
            BindingMap bMap = uiapp.ActiveUIDocument.Document.ParameterBindings;

            //Re-Insert Definition.
            bMap.ReInsert(def, b, group);
        }
        #endregion

        #endregion // Methods

        #region SelectionFilter1 class

        /// <summary>
        /// Given to PickObjects in Execute so that only cable tray instances can be picked.
        /// </summary>
        public class SelectionFilter1 : Autodesk.Revit.UI.Selection.ISelectionFilter
        {
            #region Implementation of ISelectionFilter

            /// <summary>
            /// Allow Cable Trays.
            /// </summary>
            public bool AllowElement(Element elem)
            {
                // Applies the same category test as IsCableTray, so picked and pre-selected
                // elements are judged alike.
                if (elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_CableTray)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Allow only instance references.
            /// </summary>
            public bool AllowReference(Reference refer, XYZ pos)
            {
                if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_INSTANCE)
                    return true;
                else
                    return false;
            }

            #endregion
        }

        #endregion 
    }
}
