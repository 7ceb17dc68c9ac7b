/*
 * Implements a Revit external command that places one trunking duct of a type chosen in a dialog
 * into the active project view, then selects it and sends key sequences. Execute checks the
 * document, the view and a required parameter binding, and restores the last chosen type and
 * option letters from application settings into the dialog. After confirmation it writes the new
 * choices back, resolves the mechanical system type and the size list, and loads dependent
 * families in one transaction. It then makes the matching duct type the default in a second
 * transaction and calls PlaceTrunkingDuct, which creates the duct in a third. The remaining
 * helpers query duct types, ducts, family categories and MEP systems through filtered element
 * collectors.
 */
namespace RevitAddinJalvizoTrunking
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Controls;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.UI;
    using Press = FamilyManager2020v2.Page1.Press;

    #region class ExtCmd1
    /// <summary>
    /// Basic entry point for your add-in command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd1 : IExternalCommand
    {
        /// <summary>
        /// Static, so its value persists across command runs within the session.
        /// </summary>
        public static string FamNames = "";

        /// <summary>
        /// Overwritten at the start of every Execute; the three static properties below read
        /// through it, so they throw a NullReferenceException if accessed before any Execute has
        /// run.
        /// </summary>
        private static ExternalCommandData _cachedCmdData;

        public static UIApplication CachedUiApp { get { return _cachedCmdData.Application; } }
        public static Autodesk.Revit.ApplicationServices.Application CachedApp { get { return CachedUiApp.Application; } }
        /// <summary>
        /// Re-reads the active UI document on each access, so it returns the document active now,
        /// not the one active when the command data was cached.
        /// </summary>
        public static Document CachedDoc { get { return CachedUiApp.ActiveUIDocument.Document; } }


        /// <summary>
        /// Returns Failed after showing a message for each failed precondition or lookup, Cancelled
        /// when the dialog is not confirmed, and Succeeded otherwise.
        /// </summary>
        public Result Execute(ExternalCommandData cmdData, ref string message, ElementSet elemSet)
        {
            _cachedCmdData = cmdData;
            UIApplication uiApp = cmdData.Application;
            Document document = uiApp.ActiveUIDocument.Document;

            if (document.IsFamilyDocument)
            {
                ExtApp.ErrorMsg("This command can only be used in a project, not in a family file.");
                return Result.Failed;
            }
            // Compares the enum names of the view type, so only 3D views, floor plans, sections
            // and elevations pass; ceiling plans, drafting views, sheets and schedules are
            // rejected.
            if (document.ActiveView.ViewType.ToString() != "ThreeD" && document.ActiveView.ViewType.ToString() != "FloorPlan" && document.ActiveView.ViewType.ToString() != "Section" && document.ActiveView.ViewType.ToString() != "Elevation")
            {
                ExtApp.ErrorMsg("This command can only be used in 3D, Floor Plan, Section or Elevation views.");
                return Result.Failed;
            }
            BindingMap bm = document.ParameterBindings;
            // The Jalvizo Spec binding serves as the marker that project standards were
            // transferred; PlaceTrunkingDuct later sets this parameter on the new duct.
            if (ExtApp.GetBinding(bm, "Jalvizo Spec") == null)
            {
                ExtApp.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                return Result.Failed;
            }
            UserControl2 partform = new UserControl2();
            // TypeSt holds the type chosen on the previous confirmed run; an empty value falls
            // back to ME3 so that one type button starts checked.
            String curtyp = Properties.Settings.Default.TypeSt.ToString();
            if (curtyp == "") curtyp = "ME3";

            // OptsSt is a string of option letters, one per checkbox, built at the end of the
            // previous confirmed run; each letter found re-checks its box, and the order of
            // letters does not matter.
            String curopts = Properties.Settings.Default.OptsSt.ToString();
            if (curopts.Contains('S')) partform.SA.IsChecked = true;
            if (curopts.Contains('D')) partform.DIV.IsChecked = true;
            if (curopts.Contains('C')) partform.SC.IsChecked = true;
            if (curopts.Contains('E')) partform.SCE.IsChecked = true;
            if (curopts.Contains('F')) partform.SF.IsChecked = true;
            if (curopts.Contains('T')) partform.TOA.IsChecked = true;
            if (curopts.Contains('M')) partform.AM.IsChecked = true;
            if (curopts.Contains('G')) partform.DG.IsChecked = true;
            // A stored value that matches no case leaves every type button unchecked.
            switch (curtyp)
            {
                case "ME3":
                    partform.ME3.IsChecked = true; break;
                case "MEC3":
                    partform.MEC3.IsChecked = true; break;
                case "MTD3":
                    partform.MTD3.IsChecked = true; break;
                case "MTDQ3":
                    partform.MTDQ3.IsChecked = true; break;
                case "MTS3":
                    partform.MTS3.IsChecked = true; break;
                case "MTD4":
                    partform.MTD4.IsChecked = true; break;
                case "MTDQ4":
                    partform.MTDQ4.IsChecked = true; break;
                case "MTS4":
                    partform.MTS4.IsChecked = true; break;
                case "MT60":
                    partform.MT60.IsChecked = true; break;
                case "MT105":
                    partform.MT105.IsChecked = true; break;
                case "MM1":
                    partform.MM1.IsChecked = true; break;
                case "MM2":
                    partform.MM2.IsChecked = true; break;
                case "MM3":
                    partform.MM3.IsChecked = true; break;
                case "MM4":
                    partform.MM4.IsChecked = true; break;
                default: break;
            }

            // ShowDialog returns a nullable bool; only an explicit true counts as confirmation, so
            // closing the window or a false result goes to the Cancelled branch.
            bool? result = partform.ShowDialog();
            String curtype = "";
            String divnum = "0";
            String dds = "W";
            String scnum = "0";
            String scenum = "0";
            string curnums = "000W";

            if (result.HasValue && (bool)result)
            {
                // curopt is rebuilt from scratch in the fixed order S, D, C, E, F, T, M, G, so
                // checking the D and T boxes yields "DT" whatever order they were clicked in.
                string curopt = "";
                if (partform.SA.IsChecked == true)
                {
                    curopt = "S";
                }
                if (partform.DIV.IsChecked == true)
                {
                    curopt += "D";
                    // Counts are formatted with no decimal places; an unchecked box resets its
                    // count to "0" so that its digit is still present in curnums.
                    divnum = partform.DIVNum.Value.ToString("0.");
                }
                else
                    divnum = "0";
                if (partform.SC.IsChecked == true)
                {
                    curopt += "C";
                    scnum = partform.SCNum.Value.ToString("0.");
                }
                else
                    scnum = "0";
                if (partform.SCE.IsChecked == true)
                {
                    curopt += "E";
                    scenum = partform.SCENum.Value.ToString("0.");
                }
                else
                    scenum = "0";
                if (partform.SF.IsChecked == true)
                {
                    curopt += "F";
                }
                if (partform.TOA.IsChecked == true)
                {
                    curopt += "T";
                }
                if (partform.AM.IsChecked == true)
                {
                    curopt += "M";
                }
                if (partform.DG.IsChecked == true)
                {
                    curopt += "G";
                }
                // These are three independent tests rather than an else-if chain, so if more than
                // one were checked the later test wins, in the order W, G, C; with none checked
                // dds keeps its default W.
                if (partform.DDAW.IsChecked == true)
                    dds = "W";
                if (partform.DDAG.IsChecked == true)
                    dds = "G";
                if (partform.DDAC.IsChecked == true)
                    dds = "C";

                // Concatenated without separators: a DIV count of 3, SC unchecked, an SCE count of
                // 2 and G checked give "302G"; a count of ten or more makes the string longer than
                // four characters, so positions are not fixed.
                curnums = divnum + scnum + scenum + dds;

                // Both the plain and the St settings are written; the St versions are the ones
                // read back at the top of Execute to restore the dialog.
                Properties.Settings.Default.Nums = curnums;
                Properties.Settings.Default.Opts = curopt;
                Properties.Settings.Default.OptsSt = curopt;

                // The chain takes the first checked type button; if none is checked curtype stays
                // empty.
                if (partform.ME3.IsChecked == true)
                    curtype = "ME3";
                else if (partform.MEC3.IsChecked == true)
                    curtype = "MEC3";
                else if (partform.MTD3.IsChecked == true)
                    curtype = "MTD3";
                else if (partform.MTDQ3.IsChecked == true)
                    curtype = "MTDQ3";
                else if (partform.MTS3.IsChecked == true)
                    curtype = "MTS3";
                else if (partform.MTD4.IsChecked == true)
                    curtype = "MTD4";
                else if (partform.MTDQ4.IsChecked == true)
                    curtype = "MTDQ4";
                else if (partform.MTS4.IsChecked == true)
                    curtype = "MTS4";
                else if (partform.MT60.IsChecked == true)
                    curtype = "MT60";
                else if (partform.MT105.IsChecked == true)
                    curtype = "MT105";
                else if (partform.MM1.IsChecked == true)
                    curtype = "MM1";
                else if (partform.MM2.IsChecked == true)
                    curtype = "MM2";
                else if (partform.MM3.IsChecked == true)
                    curtype = "MM3";
                else if (partform.MM4.IsChecked == true)
                    curtype = "MM4";

                // The Question window is shown modelessly and refreshed so it paints before the
                // lookups and family loading; every return inside this branch closes it first or
                // happens after it is closed.
                Question qform = new Question();
                qform.Show();
                qform.Refresh();

                // getsys returns null unless a mechanical system type with this exact name exists.
                ElementId cc = getsys(document, "JALVIZO Trunking");
                if (cc == null)
                {
                    ExtApp.ErrorMsg("Cannot identify Duct System 'JALVIZO Trunking'.");
                    qform.Close();
                    return Result.Failed;
                }

                String nm = "";
                // The list from ExtApp.getsizesstr is read by position: index 2 is the name passed
                // to CheckDependants, and PlaceTrunkingDuct later uses indices 0 and 1 as duct
                // sizes.
                List<String> szs = ExtApp.getsizesstr(curtype, curopt);
                if (szs != null)
                {
                    nm = szs[2];
                }
                else
                {
                    ExtApp.ErrorMsg("Cannot find Jalvizo duct Real Name for '" + curtype + "'");
                    qform.Close();
                    return Result.Failed;
                }
                // Loading runs in its own transaction that is committed before GetDuctTypeDocument
                // opens another, since Revit allows only one open transaction on a document at a
                // time.
                using (Transaction trans = new Transaction(document))
                {
                    trans.Start("Load Family");
                    if (!ExtApp.CheckDependants(document, nm))
                    {
                        ExtApp.ErrorMsg("Cannot Load Jalvizo duct fittings for '" + curtype + "'");
                        // Disposing the started transaction without Commit rolls back anything
                        // loaded so far.
                        trans.Dispose();
                        qform.Close();
                        return Result.Failed;
                    }
                    trans.Commit();
                }
                qform.Close();

                ExtApp.SetSplitButtonToThisOrTop(curtype, ExtApp.sbLink);

                // Type and TypeSt are saved only after the families loaded, whereas the option
                // settings were saved as soon as the dialog was confirmed.
                Properties.Settings.Default.Type = curtype;
                Properties.Settings.Default.TypeSt = curtype;

                ElementId idret = null;
                // The T option selects the TOA form of the duct type name; the same name is built
                // again for the error text and for PlaceTrunkingDuct, so the three places must
                // change together.
                if (curopt.Contains("T"))  // TOA
                {
                    idret = GetDuctTypeDocument(document, uiApp, "JALVIZO_TrunkingLayoutTOA_" + curtype);
                }
                else
                {
                    idret = GetDuctTypeDocument(document, uiApp, "JALVIZO_Trunking_" + curtype);
                }

                // A null id means no duct type with that name is among the types similar to the
                // current default duct type.
                if (idret == null)
                {
                    if (curopt.Contains("T"))  // TOA
                    {
                        ExtApp.ErrorMsg("Duct Routing preference 'JALVIZO_TrunkingLayoutTOA_" + curtype + "' does not exist in this Project.");
                    }
                    else
                    {
                        ExtApp.ErrorMsg("Duct Routing preference 'JALVIZO_Trunking_" + curtype + "' does not exist in this Project.");
                    }
                    return Result.Failed;
                }

                if (curtype != null)
                {
                    // The size list is looked up a second time with the same type and options.
                    List<String> szss = ExtApp.getsizesstr(curtype, curopt);
                    if (szss != null)
                    {
                        if (curopt.Contains("T"))  // TOA
                            PlaceTrunkingDuct(uiApp, "JALVIZO_TrunkingLayoutTOA_" + curtype, idret, curtype, szss, cc);
                        else
                            PlaceTrunkingDuct(uiApp, "JALVIZO_Trunking_" + curtype, idret, curtype, szss, cc);
                    }
                    else
                    {
                        ExtApp.ErrorMsg("Duct type '" + curtype + "' undefined.");
                        return Result.Failed;
                    }
                }
            }
            else
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Holds, for one element type group name, every candidate type and the one that was the
        /// document default when collected; built only by GetDuctTypeDocument.
        /// </summary>
        public class Record
        {
            public string CategoryName { get; set; }
            public List<DefaultFamilyTypeCandidate> DefaultFamilyTypeCandidates { get; set; }
            public DefaultFamilyTypeCandidate DefaultFamilyType { get; set; }
        }

        /// <summary>
        /// One type that could become the default for its group; ToString returns the type name so
        /// it reads as that name wherever it is turned into text.
        /// </summary>
        public class DefaultFamilyTypeCandidate
        {
            public ElementTypeGroup TypeGroup { get; set; }
            public string Name { get; set; }
            public ElementId Id { get; set; }
            public ElementId CategoryId { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Makes the duct type named defnm the document default and returns its id, or null if no
        /// candidate has that name. Candidates are the types similar to the current default of the
        /// DuctType group, so a document with no default duct type yields null without a search. If
        /// several candidates share the name, each is set in turn and the last one wins.
        /// </summary>
        public static ElementId GetDuctTypeDocument(Document document, UIApplication app, string defnm)
        {
            ElementId retval = null;
            Document doc = document;
            SortedList<string, Record> candidatesList = new SortedList<string, Record>();

            // GetElementTypes returns at most this one group, since it keeps only the enum member
            // whose name equals the argument.
            IDictionary<string, ElementTypeGroup> elemTypes = GetElementTypes("DuctType");
            foreach (KeyValuePair<string, ElementTypeGroup> keyTypePair in elemTypes)
            {
                Record record = new Record();
                record.CategoryName = keyTypePair.Key;
                ElementId elemId = doc.GetDefaultElementTypeId(keyTypePair.Value);
                if (elemId == ElementId.InvalidElementId)
                {
                    // No default type defined for this type group
                    continue;
                }
                ElementType elemType = doc.GetElement(elemId) as ElementType;
                // GetSimilarTypes yields the types the current default could be swapped for, and
                // only these are searched for defnm.
                ICollection<ElementId> similarTypes = elemType.GetSimilarTypes();
                List<DefaultFamilyTypeCandidate> Candidates = new List<DefaultFamilyTypeCandidate>();
                foreach (ElementId et_id in similarTypes)
                {
                    Element etype = doc.GetElement(et_id);

                    DefaultFamilyTypeCandidate cand = new DefaultFamilyTypeCandidate()
                    {
                        TypeGroup = (ElementTypeGroup)Enum.Parse(typeof(ElementTypeGroup), keyTypePair.Key),
                        Name = etype.Name,
                        Id = et_id,
                        CategoryId = ElementId.InvalidElementId
                    };
                    Candidates.Add(cand);
                    if (et_id == elemId) record.DefaultFamilyType = cand;
                }
                if (Candidates.Count == 0)
                {
                    continue;
                }
                record.DefaultFamilyTypeCandidates = Candidates;
                candidatesList.Add(record.CategoryName, record);
            }
            foreach (Record rec in candidatesList.Values)
            {
                foreach (DefaultFamilyTypeCandidate cnd in rec.DefaultFamilyTypeCandidates)
                {
                    if (cnd.Name == defnm)
                    {
                        retval = cnd.Id;
                        // Each match opens its own transaction, so the caller must not hold an
                        // open one; Execute calls this only after the family-loading transaction
                        // is committed.
                        using (Transaction t = new Transaction(doc, "Set Jalvizo Duct Routing Preference"))
                        {
                            t.Start();
                            // Uses the document reached through app rather than doc; in Execute
                            // both are the active document.
                            app.ActiveUIDocument.Document.SetDefaultElementTypeId(cnd.TypeGroup, cnd.Id);
                            t.Commit();
                        }
                    }
                }
            }          
            return retval;
        }

        /// <summary>
        /// Maps a display name to a category's integer id, sorted by name, for every category used
        /// by a loaded family plus two built-in categories added first.
        /// </summary>
        private IDictionary<string, int> GetAllFamilyCateogries(Document document)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document);
            collector = collector.OfClass(typeof(Family));
            IList<Element> families = collector.ToElements();

            SortedDictionary<string, int> cats = new SortedDictionary<string, int>();

            // These two categories are seeded by their raw integer values before the family scan,
            // so they appear even when no family uses them.
            cats.Add(
              GetFamilyName((BuiltInCategory)(-2000003)),
              -2000003);

            cats.Add(
              GetFamilyName((BuiltInCategory)(-2000005)),
              -2000005);

            foreach (Family fmlie in families)
            {
                Category cat = fmlie.FamilyCategory;

                string name = string.Empty;
                int intValue = cat.Id.IntegerValue;

                // Negative ids are built-in categories and are named from the enum; positive ids
                // are user categories and use the category's own name.
                if (intValue < 0)
                {
                    name = GetFamilyName((BuiltInCategory)intValue);
                }
                else
                {
                    name = cat.Name;
                }

                // A repeated name keeps the first id added, so the seeded entries are never
                // overwritten.
                if (!cats.ContainsKey(name))
                    cats.Add(name, intValue);
            }
            return cats;
        }

        private string GetFamilyName(BuiltInCategory category)
        {
            // Drops the first four characters of the enum member name, so OST_DuctCurves becomes
            // DuctCurves.
            return category.ToString().Remove(0, 4);
        }

        /// <summary>
        /// Returns a sorted dictionary holding only the ElementTypeGroup members whose name matches
        /// nm exactly and case-sensitively; an unknown name gives an empty dictionary.
        /// </summary>
        public static IDictionary<string, ElementTypeGroup> GetElementTypes(string nm)
        {

            SortedDictionary<string, ElementTypeGroup> ret = new SortedDictionary<string, ElementTypeGroup>();
            foreach (ElementTypeGroup elemType in Enum.GetValues(typeof(ElementTypeGroup)))
            {
                string val = elemType.ToString();
                if (val == nm)
                {
                    ret.Add(val, elemType);
                }
            }
            return ret;
        }

        /// <summary>
        /// Finds a duct type by its type name through a parameter filter; the false argument makes
        /// the string comparison case-insensitive. Returns null when nothing matches, and which of
        /// several matches comes first is left to the collector.
        /// </summary>
        private static DuctType GetFirstDuctTypeNamed(Document doc, string name)
        {
            BuiltInParameter bip = BuiltInParameter.SYMBOL_NAME_PARAM;

            ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(bip));

            FilterStringRuleEvaluator fnrv
              = new FilterStringEquals();

            FilterRule fRule = new FilterStringRule(
              pvp, fnrv, name, false);

            ElementParameterFilter parameterFilter
              = new ElementParameterFilter(fRule);

            FilteredElementCollector a
              = new FilteredElementCollector(doc)
                .OfClass(typeof(DuctType))
                .WherePasses(parameterFilter);

            return a.FirstElement() as DuctType;
        }

        /// <summary>
        /// Creates one duct of type idret in system cc, sizes it from szs, writes res to the spec
        /// parameter, then selects it and sends key sequences through Press.Keys.
        /// </summary>
        public static void PlaceTrunkingDuct(UIApplication uiapp, string nm, ElementId idret, string res, List<String> szs, ElementId cc)
        {
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;

            // free is true for section and elevation views, which Execute also allows, and only
            // there are height and width swapped.
            bool free = true;
            if (doc.ActiveView.ViewType.ToString() == "ThreeD" || doc.ActiveView.ViewType.ToString() == "FloorPlan")
            {
                free = false;
            }


            FilteredElementCollector a0 = new FilteredElementCollector(doc);
            // Uses whatever level the collector yields first; no elevation or name is checked.
            Level level = a0.OfClass(typeof(Level)).FirstElement() as Level;

            // The shared flag on ExtApp is raised before the duct exists and stays set when this
            // method returns.
            ExtApp.AddingDummy = true;

            using (Transaction tx = new Transaction(doc))
            {
                tx.Start("Create dummy Duct");

                // The duct runs from the origin two feet along X, since Revit's internal length
                // unit is the foot; its position is fixed, not picked by the user.
                XYZ start = XYZ.Zero;
                XYZ end = new XYZ(2, 0, 0);

                Duct duct1 = Duct.Create(doc, cc, idret, level.Id, start, end);
                Element sduct = doc.GetElement(duct1.Id);

                Parameter fticheck = sduct.LookupParameter("Family and Type");
                // Sizes and the spec are written only when the type name contains JALVIZO in any
                // letter case.
                if (fticheck != null && !fticheck.IsReadOnly && fticheck.AsValueString().ToUpper().Contains("JALVIZO"))
                {
                    // In 3D and floor plan views szs[0] becomes the height and szs[1] the width;
                    // in sections and elevations the two are exchanged.
                    if (!free)
                    {
                        Parameter fitH = sduct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
                        // SetValueString reads the text in the project's display units, so the
                        // size strings are not converted here.
                        fitH.SetValueString(szs[0]);
                        Parameter fitW = sduct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
                        fitW.SetValueString(szs[1]);
                    }
                    else
                    {
                        Parameter fitH = sduct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
                        fitH.SetValueString(szs[1]);
                        Parameter fitW = sduct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
                        fitW.SetValueString(szs[0]);
                    }
                    // res is the type code chosen in the dialog; this lookup relies on the binding
                    // Execute checked before the dialog opened.
                    Parameter fiti = sduct.LookupParameter("Jalvizo Spec");
                    fiti.Set(res);
                }

                // Committed before the selection changes and key presses so the new duct is in the
                // model they act on.
                tx.Commit();

                ICollection<ElementId> ss = new System.Collections.ObjectModel.Collection<ElementId>();
                ElementId dn = duct1.Id;
                ss.Add(dn);
                // The selection is cleared and then set to just the new duct before each key
                // sequence.
                uidoc.Selection.SetElementIds(new List<ElementId>());
                uidoc.Selection.SetElementIds(ss);
                Press.Keys("CS");
                uidoc.Selection.SetElementIds(new List<ElementId>());
                uidoc.Selection.SetElementIds(ss);
                Press.Keys("DE");
                Press.Keys("DT");
            }
        }

        /// <summary>
        /// Returns an empty suffix for exactly one and "s" otherwise, so 0 and 2 both read as
        /// plural.
        /// </summary>
        private static string PluralSuffix(int n)
        {
            return (1 == n) ? "" : "s";
        }

        /// <summary>
        /// Returns the id of the mechanical system type whose name equals nm exactly, or null. The
        /// test uses the runtime class name, so other MEP system types such as piping ones are
        /// skipped; with several matches the last one wins.
        /// </summary>
        public static ElementId getsys(Document doc, string nm)
        {
            ElementId idret = null;

            IList<Element> list = new List<Element>();

            FilteredElementCollector a = new FilteredElementCollector(doc);

            List<System.Type> list2 = new List<System.Type>();
            list2.Add(typeof(MEPSystemType));

            ElementMulticlassFilter filter2
              = new ElementMulticlassFilter(list2);

            a.WherePasses(filter2);

            list
              = a.ToElements();

            foreach (Element systemType in list)
            {
                if (systemType.GetType().Name == "MechanicalSystemType" && systemType.Name == nm)
                {
                    idret = systemType.Id;
                    // Debug.Print writes only in builds where DEBUG is defined.
                    Debug.Print(systemType.GetType().ToString());
                }
            }
            return idret;
        }

        /// <summary>
        /// Process MEP systems one system type after the other
        /// and accumulate a report of their semi-hierarchical
        /// object relationship structure.
        /// </summary>
        private void TraverseSystems(Document doc)
        {
            // Collect a list of all MEP systems:

            FilteredElementCollector systems
              = new FilteredElementCollector(doc)
                .OfClass(typeof(MEPSystem));

            // Process all MEP systems and accumulate comprehensive system report string:

            int n;
            string name;
            string s;
            string[] elementsInSystem;

            StringBuilder report = new StringBuilder();

            // For each system the report lists its name, its base equipment, the owners of its
            // connector manager's connectors and its member elements, each owner or element
            // written as class name and id.
            foreach (MEPSystem sys in systems)
            {
                report.AppendLine("System Name: " + sys.Name);

                report.AppendLine("Base Equipment: " + sys.BaseEquipment);

                // Report elements in system connector manager:

                ConnectorSet connectors = sys.ConnectorManager.Connectors;

                int i = 0;
                n = connectors.Size;
                // The array is sized to the connector count; a connector without an owner leaves
                // its slot null, which string.Join writes as empty text.
                elementsInSystem = new string[n];
                name = string.Format("{0} element{1} in ConnectorManager: ",
                  n, PluralSuffix(n));

                foreach (Connector c in connectors)
                {
                    Element e = c.Owner;
                    if (null != e)
                    {
                        elementsInSystem[i++] = e.GetType().Name + " " + e.Id.ToString();
                    }
                }

                report.AppendLine(name + string.Join(", ", elementsInSystem));

                // Report elements in system:

                i = 0;
                n = sys.Elements.Size;
                elementsInSystem = new string[n];
                name = string.Format("{0} element{1} in System: ",
                  n, PluralSuffix(n));

                foreach (Element e in sys.Elements)
                {
                    elementsInSystem[i++] = e.GetType().Name + " " + e.Id.ToString();
                }

                report.AppendLine(name + string.Join(", ", elementsInSystem));
            }

            // Count enumerates the collector again to get the system total for the dialog title;
            // the 1 == n test matches PluralSuffix.
            n = systems.Count<Element>();
            s = string.Format("Traverse {0} MEP System{1}",
              n, 1 == n ? "" : "s");

            // The whole report goes into one TaskDialog as its main content.
            TaskDialog dlg = new TaskDialog(s);
            dlg.MainContent = report.ToString();
            dlg.Show();
        }

        /// <summary>
        /// Returns the first duct whose type parameter equals ductType's id, or null.
        /// </summary>
        private static Duct GetFirstDuctUsingType2(
          Document doc,
          DuctType ductType)
        {
            // The element type parameter holds an ElementId, so FilterElementIdRule with a
            // numeric-equals evaluator compares the duct's type id with ductType.Id.
            BuiltInParameter bip
              = BuiltInParameter.ELEM_TYPE_PARAM;

            ParameterValueProvider pvp
              = new ParameterValueProvider(
                new ElementId(bip));

            FilterNumericRuleEvaluator fnrv
              = new FilterNumericEquals();

            FilterRule fRule
              = new FilterElementIdRule(
                pvp, fnrv, ductType.Id);

            ElementParameterFilter parameterFilter
              = new ElementParameterFilter(fRule);

            FilteredElementCollector a
              = new FilteredElementCollector(doc)
                .OfClass(typeof(Duct))
                .WherePasses(parameterFilter);

            return a.FirstElement() as Duct;
        }

        /// <summary>
        /// Same query as GetFirstDuctUsingType2; returns null when no duct uses the type, and which
        /// of several comes first is left to the collector.
        /// </summary>
        private static Duct GetFirstDuctUsingType(Document doc, DuctType itmType)
        {
            BuiltInParameter bip = BuiltInParameter.ELEM_TYPE_PARAM;
            BuiltInCategory bic = BuiltInCategory.OST_DuctCurves;

            ParameterValueProvider pvp = new ParameterValueProvider(new ElementId(bip));

            FilterNumericRuleEvaluator fnrv = new FilterNumericEquals();

            FilterRule fRule = new FilterElementIdRule(pvp, fnrv, itmType.Id);

            ElementParameterFilter parameterFilter = new ElementParameterFilter(fRule);

            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Duct)).WherePasses(parameterFilter);

            return collector.FirstElement() as Duct;
        }
    }
    #endregion
}
