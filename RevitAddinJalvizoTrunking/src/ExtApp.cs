/*
 * Sets up the add-in when Revit starts and gives its commands a set of shared helpers. OnStartup
 * runs a licence check, builds a ribbon panel of split buttons and commands, and registers two
 * updaters, one for duct fittings and one for duct curves. It also subscribes to
 * ApplicationInitialized so the panel can be copied onto the built-in Systems tab, and it loads
 * the product XML into the static xmlfile. Later commands read that XML through getsizesstr and
 * getsizesnode. putit ties these together: it checks the view and the project, loads dependent
 * families inside a transaction, selects the matching split button and hands placement to ExtCmd1.
 * The addclips, addclipsLen and deleteclips helpers create or remove accessory instances tagged
 * with a parent id in ParentElementIdTrunk, and they need the caller to have the document open for
 * modification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Attributes;

using System.Xml;

using RevitAddinJalvizo;
using Microsoft.Win32;
using Autodesk.Windows;
using WinForm = System.Windows.Forms;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Manual transaction mode means code run through this class must open its own Transaction, as
    /// putit does when it loads families.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]


    // Creates interface from Revit's IExternalApplication interface, needed for OnStartup and OnShutdown, and possible updaters in the future.
    public class ExtApp : Autodesk.Revit.UI.IExternalApplication
    {
        /// <summary>
        /// Holds the Revit version number string, which OnStartup sets before anything else runs.
        /// CheckDependants uses it as a folder name, so family files are picked per release from
        /// Resources\Dependent\Families\&lt;version&gt;\&lt;Typ&gt;\.
        /// </summary>
        public static string SWVer = "";
        /// <summary>
        /// Holds the ids OnApplicationInitialized uses to find the built-in Systems tab, its
        /// electrical panel and the cable tray button in that panel.
        /// </summary>
        private String SystemTabId = "Systems";
        private String SystemPanelId = "electrical_rme";
        private String SystemButtonId = "ID_RBS_CABLE_TRAY";
        /// <summary>
        /// Holds the zero-based position of the cable tray button within its panel, set by
        /// OnApplicationInitialized. It stays 0 if the button is not found.
        /// </summary>
        private int SystemCnt = 0;

        /// <summary>
        /// These names rebuild the ids Revit gives this add-in's ribbon items. For example, the
        /// panel id is "CustomCtrl_%" + ApiTabName + "%" + ApiPanelName, and a button id adds a
        /// second "CustomCtrl_%" prefix and "%" + ApiButtonName.
        /// </summary>
        private String ApiTabName = "Jalvizo Products";
        private String ApiPanelName = "RAW_RevitAddinJalvizoTrunking";
        private String ApiButtonName = "JalvizoCableTray";
        private String ApiButtonText = "Jalvizo Cable\r\n Tray";



        /// <summary>
        /// Singleton MyVars
        /// </summary>
        public MyVars1 MyVars { get;  set; }
        /// <summary>
        /// Caches the controlled application at startup so that CreateRibbonPanel and the
        /// ApplicationInitialized hookup can use it outside OnStartup.
        /// </summary>
        public static  UIControlledApplication _cachedUiCtrApp;
        /// <summary>
        /// Loaded xml file
        /// </summary>
        public static XmlDocument xmlfile;

        public static ElementId LastModId;
        public static bool AddingDummy;
        /// <summary>
        /// Open xml file and read into xml file variable
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <returns></returns>
        public static XmlDocument Openxmlfile(out XmlDocument xmlfile)
        {
            String addinpath;
            XmlDocument xml = new XmlDocument();
            addinpath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            addinpath += "\\Resources\\Jalvizo Trunking.xml";
            addinpath = addinpath.Replace("file:\\", "");
            // If the XML file is missing, xml stays an empty document with no root element, so
            // getsizesstr and getsizesnode have nothing to query.
            if (File.Exists(addinpath))
            {
                xml.Load(addinpath);
            }

            // The loaded document reaches callers through the out parameter; OnStartup passes the
            // static xmlfile there, and the return value is always null.
            xmlfile = xml;
            return null;

        }

        /// <summary>
        /// Add clips to fittings
        /// </summary>
        /// <param name="eId"></param>
        /// <param name="doc"></param>
        /// <param name="clipPtNo"></param>
        /// <param name="suff"></param>
        /// <param name="clipCnt"></param>
        /// <param name="fact"></param>
        /// <param name="typ"></param>
        public static void addclips(ElementId elemId, Document doc, string clipPtno, string suff, int clipCnt, int fact, string typ)
        {
            short i = 0;
            Autodesk.Revit.DB.Element elem = doc.GetElement(elemId);
            XYZ org;
            // A fitting is point-based, so its insertion point is used as the origin. Any other
            // typ is read as curve-based, and the start point of its curve is used instead.
            if (typ == "Fitting")
            {
                LocationPoint lt = elem.Location as LocationPoint;

                org = lt.Point;

            }
            else
            {
                LocationCurve lc = elem.Location as LocationCurve;

                org = lc.Curve.GetEndPoint(0);
            }
            // A null part number means this element needs no clip, so nothing is created.
            if (clipPtno != null)
            {
                // Lowers the origin by 0.001 feet per unit of fact, in Revit's internal feet, so
                // that different clip kinds don't share one point. For example, fact 3 lowers the
                // origin by 0.003 feet.
                org = new XYZ(org.X, org.Y, org.Z - 0.001 * fact);
                FamilySymbol fs = null;

                // The symbol is first searched by its name, which is the part number followed by
                // the suffix.
                string nm = clipPtno + suff;
                // First throws when no symbol has that name. The empty catch leaves fs null, which
                // sends control to the family-based lookup below.
                try
                {
                    fs = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Where(q => q.Name == nm).First() as FamilySymbol;
                }
                catch { }
                if (fs != null)
                {
                    // A symbol must be active before instances can be placed from it. Regenerate
                    // makes the activation take effect before NewFamilyInstance runs.
                    if (!fs.IsActive)
                    {
                        fs.Activate();

                        doc.Regenerate();

                    }
                    i = 0;
                    // Places clipCnt instances in the active view; a count of zero or less places
                    // none.
                    while (i < clipCnt)
                    {
                        FamilyInstance fi1 = doc.Create.NewFamilyInstance(org, fs, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        // Each clip stores its parent's id as text. deleteclips and
                        // deleteclipsReal later find clips by comparing against this same ToString
                        // form.
                        fi1.LookupParameter("ParentElementIdTrunk").Set(elemId.ToString());
                        i++;
                        // Each further copy moves 0.001 feet down and 0.001 feet in negative Y.
                        // For example, three clips end up at Z-0.001f, then 0.001 lower, then
                        // 0.002 lower.
                        org = new XYZ(org.X, org.Y - .001, org.Z - .001);
                    }

                }
                else
                {

                    // Fallback lookup: finds a family whose name equals the part number plus the
                    // suffix, then takes from it the symbol whose name is exactly clipPtno.
                    FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
                    Family f = collector.FirstOrDefault<Element>(e => e.Name.Equals(nm)) as Family;
                    IList<ElementId> ids = new List<ElementId>();

                    FilteredElementCollector collector1 = new FilteredElementCollector(doc).WherePasses(new FamilySymbolFilter(f.Id));
                    foreach (Element symbol in collector1.ToElements())
                    {
                        // Only the first matching symbol is kept; any later symbol of the same
                        // name is skipped by the continue.
                        if (symbol.Name == clipPtno)
                        {
                            if (fs != null)
                            {
                                continue;
                            }
                            fs = symbol as FamilySymbol;
                        }
                    }
                    if (!fs.IsActive)
                    {
                        fs.Activate();
                        doc.Regenerate();
                    }
                    i = 0;
                    while (i < clipCnt)
                    {
                        FamilyInstance fi1 = doc.Create.NewFamilyInstance(org, fs, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        fi1.LookupParameter("ParentElementIdTrunk").Set(elemId.ToString());
                        i++;
                        org = new XYZ(org.X, org.Y - .001, org.Z - .001);
                    }
                }
            }

        }

        /// <summary>
        /// Add clips to fittings as a constant
        /// </summary>
        /// <param name="eId"></param>
        /// <param name="doc"></param>
        /// <param name="clipPtNo"></param>
        /// <param name="suff"></param>
        /// <param name="clipCnt"></param>
        /// <param name="fact"></param>
        /// <param name="typ"></param>
        public static void addclipsLen(ElementId elemId, Document doc, string clipPtno, string suff, double num, int fact, string typ, string desc, string ptno)
        {
            // Uses the same origin, lookup and activation steps as addclips, but places exactly
            // one instance and writes num into its Quantity parameter. This carries a length- or
            // amount-based quantity on one instance instead of placing copies. desc goes into
            // ModelReference and ptno into ModelNumber, but only when each is non-empty.
            Autodesk.Revit.DB.Element elem = doc.GetElement(elemId);
            XYZ org;
            if (typ == "Fitting")
            {
                LocationPoint lt = elem.Location as LocationPoint;

                org = lt.Point;

            }
            else
            {
                LocationCurve lc = elem.Location as LocationCurve;

                org = lc.Curve.GetEndPoint(0);
            }
            if (clipPtno != null)
            {
                // Raises the origin rather than lowering it: Z goes up by 0.001 feet per unit of
                // fact, the opposite way from addclips, so these instances stay apart from
                // count-based clips of the same factor.
                org = new XYZ(org.X, org.Y, org.Z + .001 * fact);
                FamilySymbol fs = null;

                string nm = clipPtno + suff;
                try
                {
                    fs = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Where(q => q.Name == nm).First() as FamilySymbol;
                }
                catch { }
                if (fs != null)
                {
                    if (!fs.IsActive)
                    {
                        fs.Activate();

                        doc.Regenerate();

                    }

                    FamilyInstance fi1 = doc.Create.NewFamilyInstance(org, fs, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    fi1.LookupParameter("ParentElementIdTrunk").Set(elemId.ToString());
                    fi1.LookupParameter("Quantity").Set(num);
                    // An empty desc leaves ModelReference as the family defines it. A value is
                    // written only when it differs from the current one, which avoids a needless
                    // parameter change.
                    if (desc != "")
                    {
                        Parameter p = fi1.LookupParameter("ModelReference");
                        if (p != null)
                        {
                            if (p.AsString() != desc)
                            {
                                p.Set(desc);
                            }
                        }
                    }
                    // An empty ptno likewise leaves ModelNumber untouched, and an equal value is
                    // not rewritten.
                    if (ptno != "")
                    {
                        Parameter p = fi1.LookupParameter("ModelNumber");
                        if (p != null)
                        {
                            if (p.AsString() != ptno)
                            {
                                p.Set(ptno);
                            }
                        }
                    }
                }
                else
                {

                    // In the family fallback, each parameter is checked for presence and read-only
                    // state before it is written. A family without a parameter, or with a locked
                    // one, is then left as it is instead of raising an error.
                    FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));
                    Family f = collector.FirstOrDefault<Element>(e => e.Name.Equals(nm)) as Family;
                    IList<ElementId> ids = new List<ElementId>();

                    FilteredElementCollector collector1 = new FilteredElementCollector(doc).WherePasses(new FamilySymbolFilter(f.Id));
                    foreach (Element symbol in collector1.ToElements())
                    {
                        if (symbol.Name == clipPtno)
                        {
                            if (fs != null)
                            {
                                continue;
                            }
                            fs = symbol as FamilySymbol;
                        }
                    }
                    // Unlike the first branch, this activation is not followed by Regenerate
                    // before the instance is created.
                    if (!fs.IsActive)
                    {
                        fs.Activate();

                    }
                    FamilyInstance fi1 = doc.Create.NewFamilyInstance(org, fs, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                    Parameter p = fi1.LookupParameter("ParentElementIdTrunk");
                    if (p != null && p.IsReadOnly != true)
                    {
                        if (p.AsString() != elemId.ToString())
                        {
                            p.Set(elemId.ToString());
                        }
                    }
                    Parameter p1 = fi1.LookupParameter("Quantity");
                    if (p1 != null && p1.IsReadOnly != true)
                    {
                        // This is an exact double comparison, so any difference in the stored
                        // quantity, however small, causes a write.
                        if (p1.AsDouble() != num)
                        {
                            p1.Set(num);
                        }
                    }
                    if (desc != "")
                    {
                        Parameter p3 = fi1.LookupParameter("ModelReference");
                        if (p3 != null && p3.IsReadOnly != true)
                        {
                            if (p3.AsString() != desc)
                            {
                                p3.Set(desc);
                            }
                        }
                    }
                    if (ptno != "")
                    {



                        Parameter p2 = fi1.LookupParameter("ModelNumber");
                        if (p2 != null && p2.IsReadOnly != true)
                        {
                            if (p2.AsString() != ptno)
                            {
                                p2.Set(ptno);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Delete any clipping elements that are hanging around when a fitting is deleted
        /// </summary>
        /// <param name="elemId"></param>
        /// <param name="doc"></param>
        public static void deleteclips(ElementId elemId, Document doc)
        {
            // Collects every duct fitting and duct accessory instance whose ParentElementIdTrunk
            // equals the given id in ToString form, then removes them all with one Delete call.
            // The string form must match the one written by addclips and addclipsLen, or tagged
            // clips will be missed.
            Parameter pr;
            IList<ElementId> clips = new List<ElementId>();
            // Filtering on the parameter's presence first means the AsString calls below never see
            // a missing parameter.
            IEnumerable<Element> eCollectCl = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctFitting).OfClass(typeof(FamilyInstance)).Where(e => e.LookupParameter("ParentElementIdTrunk") != null);
            IEnumerable<Element> eCollectCl1 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance)).Where(e => e.LookupParameter("ParentElementIdTrunk") != null);

            foreach (Element e in eCollectCl)
            {
                pr = e.LookupParameter("ParentElementIdTrunk");
                if (pr.AsString() == elemId.ToString())
                {
                    clips.Add(e.Id);
                }
            }
            foreach (Element e in eCollectCl1)
            {
                pr = e.LookupParameter("ParentElementIdTrunk");
                if (pr.AsString() == elemId.ToString())
                {
                    clips.Add(e.Id);
                }
            }
            // One Delete call removes all matches from both categories together.
            doc.Delete(clips);

        }

        /// <summary>
        /// Delete actual clipping elements that are hanging around when a fitting is deleted
        /// </summary>
        /// <param name="elemId"></param>
        /// <param name="doc"></param>
        public static void deleteclipsReal(ElementId elemId, Document doc)
        {
            // Searches the same way as deleteclips, but keeps any tagged instance whose family
            // name contains "(A)". Only the other children of the element are deleted.
            Parameter pr;
            IList<ElementId> clips = new List<ElementId>();
            IEnumerable<Element> eCollectCl = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctFitting).OfClass(typeof(FamilyInstance)).Where(e => e.LookupParameter("ParentElementIdTrunk") != null);
            IEnumerable<Element> eCollectCl1 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance)).Where(e => e.LookupParameter("ParentElementIdTrunk") != null);

            foreach (Element e in eCollectCl)
            {
                pr = e.LookupParameter("ParentElementIdTrunk");
                if (pr.AsString() == elemId.ToString())
                {
                    // GetElement fetches the element again as a FamilyInstance, which gives access
                    // to its symbol and from there its family's name.
                    FamilyInstance fi = doc.GetElement(e.Id) as FamilyInstance;
                    if (!fi.Symbol.Family.Name.Contains("(A)"))
                    {
                        clips.Add(e.Id);
                    }
                }

            }
            foreach (Element e in eCollectCl1)
            {
                pr = e.LookupParameter("ParentElementIdTrunk");
                if (pr.AsString() == elemId.ToString())
                {
                    FamilyInstance fi = doc.GetElement(e.Id) as FamilyInstance;
                    if (!fi.Symbol.Family.Name.Contains("(A)"))
                    {
                        clips.Add(e.Id);
                    }
                }
            }
            doc.Delete(clips);

        }

        /// <summary>
        /// Report an error message
        /// </summary>
        /// <param name="msg"></param>
        public static void ErrorMsg(string msg)
        {
            // Shows a modal warning dialog with msg as the main instruction; Show blocks until the
            // user closes it.
            Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("Jalvizo Application Error");
            td.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
            td.MainInstruction = msg;
            td.Show();
        }

        /// <summary>
        /// Load families if they do not exist
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="Typ"></param>
        /// <returns></returns>
        public static bool CheckDependants(Document doc, string Typ)
        {
            // Get list of Dependent Families
            bool ret = true;
            // Lists every .rfa file in the version- and type-specific folder under the add-in's
            // Resources directory. It loads any file whose name without extension is not already a
            // family name in the document, so existing families are never reloaded or overwritten.
            // LoadFamily changes the document, so putit calls this inside its "Load Family"
            // transaction.
            String addinpath = "";
            addinpath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            // Strips the "file:\" prefix left by CodeBase; for example, "file:\C:\Addins" becomes
            // "C:\Addins".
            if (addinpath.StartsWith(@"file:\"))
            {
                addinpath = @addinpath.Substring(@"file:\".Length);
            }

            string strDir = addinpath + @"\Resources\Dependent\Families\" + SWVer + @"\" + Typ + @"\";  // _rfa folder with RFA families
            // GetFiles throws when the folder does not exist, and putit's catch then reports the
            // exception text. An empty folder loads nothing and returns true.
            string[] depFamList = Directory.GetFiles(strDir, @"*.rfa");

            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));

            FamilyManager2020v2.familyloadoptions loadOptions = new FamilyManager2020v2.familyloadoptions();
            foreach (string depfile in depFamList)
            {
                string nstr = Path.GetFileNameWithoutExtension(depfile);

                // The same collector is enumerated again for each file, so every check sees all
                // families in the document.
                Family fam = collector.FirstOrDefault<Element>(e => e.Name.Equals(nstr)) as Family;

                if (fam == null)
                {
                    // validate the file exists
                    if (!File.Exists(depfile))
                    {
                        ErrorMsg(string.Format("Please ensure that the family file '{0}' exists in '{1}'.", nstr, @"\Resources\Dependent\Families\" + SWVer + @"\" + Typ + @"\"));
                        ret = false;
                    }
                    doc.LoadFamily(depfile, loadOptions, out fam);

                }

            }
            // Returns true unless some file was reported missing. Whether LoadFamily itself
            // succeeded does not change the result.
            return ret;

        }

        /// <summary>
        /// Helper function to round to 9 decimal places
        /// </summary>
        /// <param name="inputValue"></param>
        /// <returns></returns>
        public static double Roundit(double inputValue)
        {
            // Math.Round rounds midpoints to the nearest even digit by default. For example,
            // 1.0000000004 becomes 1.0 and 0.1234567895 becomes 0.123456790.
            inputValue = Math.Round(inputValue, (9));
            return inputValue;
        }

        /// <summary>
        /// Retrieve strings according to window range
        /// </summary>
        /// <param name="res"></param>
        /// <param name="opt"></param>
        /// <returns></returns>
        public static List<string> getsizesstr(string res, string opt)
        {
            // Builds a fixed-order list from the Range element named res, and callers read it by
            // position. The order is 0 Width, 1 Height, 2 RealFolder (putit reads strin[2]), 3 and
            // 4 Cover name and value, 5 and 6 Divider, 7 and 8 Screening, and 9 and 10
            // ScreeningExt. After these come 11 Desc, 12 RealName and 13 res itself.
            List<String> strin = new List<String>();
            //rib name
            XmlNode rib = xmlfile.DocumentElement.SelectSingleNode("//Products/Ranges/Range[@name='" + res + "']");

            if (rib != null)
            {
                try
                {
                    // FirstChild of each element is its text node. A missing element makes the
                    // indexer return null, so the access throws and control lands in the catch.
                    XmlNode jt1 = rib["Width"].FirstChild;
                    string width = jt1.Value;
                    XmlNode jt2 = rib["Height"].FirstChild;
                    string height = jt2.Value;
                    XmlNode jt5 = rib["RealName"].FirstChild;
                    string realName = jt5.Value;
                    XmlNode jt8 = rib["RealFolder"].FirstChild;
                    string realFolder = jt8.Value;
                    XmlNode jt111 = rib["Desc"].FirstChild;
                    string Desc = jt111.Value;
                    // For the four option groups, the group's label comes from its name attribute
                    // and its value from the text of its second child node, Item(1). This means
                    // the order of children in the XML matters.
                    XmlNode jt3 = rib["Cover"].ChildNodes.Item(1);
                    string Cover = rib["Cover"].Attributes["name"].Value;
                    string Cover1 = jt3.FirstChild.Value;
                    XmlNode jt4 = rib["Divider"].ChildNodes.Item(1);
                    string Divider = rib["Divider"].Attributes["name"].Value;
                    string Divider1 = jt4.FirstChild.Value;
                    XmlNode jt40 = rib["Screening"].ChildNodes.Item(1);
                    string Screening = rib["Screening"].Attributes["name"].Value;
                    string Screening1 = jt40.FirstChild.Value;
                    XmlNode jt401 = rib["ScreeningExt"].ChildNodes.Item(1);
                    string ScreeningExt = rib["ScreeningExt"].Attributes["name"].Value;
                    string ScreeningExt1 = jt401.FirstChild.Value;

                    strin.Add(width);
                    strin.Add(height);
                    strin.Add(realFolder);
                    strin.Add(Cover);
                    strin.Add(Cover1);
                    strin.Add(Divider);
                    strin.Add(Divider1);
                    strin.Add(Screening);
                    strin.Add(Screening1);
                    strin.Add(ScreeningExt);
                    strin.Add(ScreeningExt1);
                    strin.Add(Desc);
                    strin.Add(realName);
                    strin.Add(res);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Invalid xml children.");
                }
            }

            else
            {
                // When no Range matches, a dialog names the missing range and the list comes back
                // empty.
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Range not found in xml file." + Environment.NewLine + "Name - 'Range' - '" + res + "'");
            }
            return strin;
        }


        /// <summary>
        /// Retrieve xml node according to window range
        /// </summary>
        /// <param name="res"></param>
        /// <param name="fitting"></param>
        /// <returns></returns>
        public static XmlNode getsizesnode(string res, string fitting)
        {
            // Returns the Fitting element named fitting inside the Range named res. It returns
            // null after showing an error dialog when either name has no match.
            XmlNode retnode = null;
            //rib name
            XmlNode rib = xmlfile.DocumentElement.SelectSingleNode("//Products/Ranges/Range[@name='" + res + "']/Fitting[@name='" + fitting + "']");

            if (rib != null)
            {
                retnode = rib;
            }

            else
            {
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Fitting not found in xml file." + Environment.NewLine + "Fitting - '" + res + "'" + Environment.NewLine + "Fitting must be within a Revit Space.");
            }
            return retnode;
        }



        /// <summary>
        /// Manual idle handler to capture viewport size - works better than DesignAreaExtenets
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void idleHandler99a(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // Records the four edges of the drawing area from the sending UIApplication into the
            // shared MyVars1 singleton. It does this only while the singleton's UIAPP is null, and
            // the check is repeated on every idle call.
            if (MyVars1.singleton.UIAPP == null)
            {
                UIApplication uiapp = sender as UIApplication;
                MyVars1.singleton.lef = uiapp.DrawingAreaExtents.Left;
                MyVars1.singleton.rig = uiapp.DrawingAreaExtents.Right;
                MyVars1.singleton.top = uiapp.DrawingAreaExtents.Top;
                MyVars1.singleton.bot = uiapp.DrawingAreaExtents.Bottom;
            }
        }

        /// <summary>
        /// Return the bindings 
        /// </summary>
        /// <param name="map"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Binding GetBinding(BindingMap map, String name)
        {
            // Walks the project's parameter bindings and returns the first whose definition name
            // matches exactly, or null. putit uses a null result for its spec parameter to detect
            // a project that lacks the shared setup.
            DefinitionBindingMapIterator iter = map.ForwardIterator();
            iter.Reset();
            while (iter.MoveNext())
            {
                if (iter.Key.Name == name)
                {
                    return iter.Current as Binding;
                }
            }
            return null;
        }

        /// <summary>
        /// Check that the add-in is authorised
        /// </summary>
        /// <returns></returns>

        public bool secure()
        {

            // Returns true at once when the PreReq value in Resources\Settings.ini matches a fixed
            // string. Otherwise it checks the stored Auth setting, which must be two numeric parts
            // joined by a hyphen, with the first part equal to a value derived from the second. If
            // that check fails, the Register form is shown, and only an OK result grants access.
            // OnStartup builds nothing when this returns false.
            bool auth = false;

            string addinpath = "";
            addinpath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (addinpath.StartsWith(@"file:\"))
            {
                addinpath = @addinpath.Substring(@"file:\".Length);
            }

            Inifile ini = new Inifile(addinpath + @"\Resources\Settings.ini");
            string prereq = ini.IniReadValue("Settings", "PreReq");

            if (prereq == "124598")
            {
                return true;
            }

            else
            {
                string s = Properties.Settings.Default.Auth;
                if (s != "")
                {

                    // Any Auth value that does not have exactly one hyphen, or has a non-numeric
                    // part, fails here and falls through to the Register form.
                    string[] words = s.Split('-');
                    if (words.Length == 2)
                    {
                        string n0 = words[0];
                        string n1 = words[1];
                        if (Register.IsNumeric(n0) && Register.IsNumeric(n1))
                        {
                            double g1 = double.Parse(n1) / 12345;
                            // The "0." format rounds to a whole number with no decimal point; for
                            // example, 12.6 formats as "13" and 12.4 as "12".
                            if (string.Format("{0:0.}", g1) == n0)
                            {
                                auth = true;
                            }
                        }
                    }
                }

                if (!auth)
                {
                    Register sf = new Register(Properties.Settings.Default);
                    WinForm.DialogResult res;
                    // ShowDialog blocks startup until the user closes the Register form.
                    res = sf.ShowDialog();
                    if (res == WinForm.DialogResult.OK)
                    {
                        auth = true;
                    }
                }
                return auth;
            }

        }

        /// <summary>
        /// Startup method
        /// </summary>
        /// <param name="uiCApp"></param>
        /// <returns></returns>
        public Autodesk.Revit.UI.Result OnStartup(Autodesk.Revit.UI.UIControlledApplication uiCApp)
        {
            // The application and version are cached first because CreateRibbonPanel and
            // CheckDependants read them.
            _cachedUiCtrApp = uiCApp;
            SWVer = uiCApp.ControlledApplication.VersionNumber;
            try
            {
                // When the check fails, the method returns Failed, and no ribbon, updaters or XML
                // are set up.
                if (secure())
                {
                    #region Create a new RibbonPanel
                    RibbonPanel ribbonPanel = CreateRibbonPanel();
                    #endregion

#region Register updaters

                    // Each updater is registered as optional and triggered on addition, deletion,
                    // geometry change and any change to its category. ElementUpdater1 watches duct
                    // fittings and ElementUpdater2 watches duct curves, and GetChangeTypeAny
                    // already covers the other three triggers.
                    ElementUpdater1 updater = new ElementUpdater1(uiCApp.ActiveAddInId);
                    UpdaterRegistry.RegisterUpdater(updater, true);
                    ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_DuctFitting);
                    UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeElementDeletion());
                    UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeGeometry());
                    UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), filter, Element.GetChangeTypeAny());

                    ElementUpdater2 updater2 = new ElementUpdater2(uiCApp.ActiveAddInId);
                    UpdaterRegistry.RegisterUpdater(updater2, true);
                    ElementCategoryFilter filter2 = new ElementCategoryFilter(BuiltInCategory.OST_DuctCurves);
                    UpdaterRegistry.AddTrigger(updater2.GetUpdaterId(), filter2, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(updater2.GetUpdaterId(), filter2, Element.GetChangeTypeElementDeletion());
                    UpdaterRegistry.AddTrigger(updater2.GetUpdaterId(), filter2, Element.GetChangeTypeGeometry());
                    UpdaterRegistry.AddTrigger(updater2.GetUpdaterId(), filter2, Element.GetChangeTypeAny());
#endregion
                    // Hook up ribbon rearrangement once the application is initialised
                    _cachedUiCtrApp.ControlledApplication.ApplicationInitialized += new EventHandler<ApplicationInitializedEventArgs>(OnApplicationInitialized);
                    // The XML is loaded after the ribbon and updaters. getsizesstr and
                    // getsizesnode rely on it being in place before any command runs.
                    Openxmlfile(out xmlfile);

                    return Autodesk.Revit.UI.Result.Succeeded;
                }
                else
                {
                    return Autodesk.Revit.UI.Result.Failed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Autodesk.Revit.UI.Result.Failed;
            }
        }
        private void dialogBoxShowing(object source, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs args)
        {
            if (args.HelpId.Equals(1031))
            {
                UIApplication app = source as UIApplication;
                UIDocument uidoc = app.ActiveUIDocument;
                var sel = uidoc.Selection.GetElementIds();
                foreach (ElementId id in sel)
                {
                }
            }

        }
        /// <summary>
        /// Method to swap out buttons on the ribbon from the base button to this one
        /// </summary>
        /// <param name="nm"></param>
        public static void swapRib(string nm)
        {
            // Searches the live ribbon for this add-in's tab and panel, then renames the split
            // button whose id ends in splitButton1 so that its id ends in nm. The match uses the
            // full CustomCtrl_% ids Revit builds for custom items. After a rename the old id no
            // longer matches, so a second call finds nothing to change.
            RibbonControl ribCntr = ComponentManager.Ribbon;

            RibbonTab rt = null;
            Autodesk.Windows.RibbonPanel rp = null;
            RibbonTab rt1 = null;
            Autodesk.Windows.RibbonPanel rp1 = null;
            Autodesk.Windows.RibbonItem ri1 = null;
            RibbonSplitButton sp = null;

            foreach (RibbonTab tab in ribCntr.Tabs)
            {
                foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                {
                    if (tab.Id == "Jalvizo Products")
                    {
                        rt1 = tab;

                        foreach (Autodesk.Windows.RibbonPanel panel1 in tab.Panels)
                        {
                            if (panel1.Source.Id == "CustomCtrl_%Jalvizo Products%RAW_RevitAddinJalvizoTrunking")
                            {
                                rp1 = panel;

                                foreach (Autodesk.Windows.RibbonItem i1 in panel.Source.Items)
                                {
                                    if (i1.Id == "CustomCtrl_%CustomCtrl_%Jalvizo Products%RAW_RevitAddinJalvizoTrunking%splitButton1")
                                    {
                                        ri1 = i1;
                                        sp = i1 as RibbonSplitButton;
                                        sp.Id = "CustomCtrl_%CustomCtrl_%Jalvizo Products%RAW_RevitAddinJalvizoTrunking%" + nm;

                                    }
                                }
                            }


                        }
                    }
                }
            }
        }
/// <summary>
/// Method to swap out buttons on the ribbon from the API to this one
/// </summary>
/// <param name="nm"></param>
        public static void aa(string nm)
        {
            // On the Systems tab, it records the zero-based position of the cable tray button
            // within the electrical panel. On this add-in's tab, it renames every split button in
            // the panel so that each id ends in nm.
            RibbonControl ribCntr = ComponentManager.Ribbon;

            RibbonTab rt = null;
            Autodesk.Windows.RibbonPanel rp = null;
            RibbonTab rt1 = null;
            Autodesk.Windows.RibbonPanel rp1 = null;
            Autodesk.Windows.RibbonItem ri1 = null;
            RibbonSplitButton sp = null;
            int cnt = 0;

            foreach (RibbonTab tab in ribCntr.Tabs)
            {
                if (tab.Id == "Systems")
                {
                    rt = tab;
                    foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                    {
                        if (panel.Source.Id == "electrical_rme")
                        {
                            rp = panel;
                            int cnt1 = 0;

                            foreach (Autodesk.Windows.RibbonItem i in panel.Source.Items)
                            {
                                cnt1++;
                                if (i.Id == "ID_RBS_CABLE_TRAY")
                                {

                                    // cnt1 counts from 1, so subtracting one gives a zero-based
                                    // index; for example, the third item gives 2.
                                    cnt = cnt1 - 1;
                                    break;
                                }

                            }
                            break;
                        }
                    }
                }
                else if (tab.Id == "Jalvizo Products")
                {
                    rt1 = tab;
                    foreach (Autodesk.Windows.RibbonPanel panel1 in tab.Panels)
                    {
                        if (panel1.Source.Id == "CustomCtrl_%Jalvizo Products%RAW_RevitAddinJalvizoTrunking")
                        {
                            rp1 = panel1;

                            foreach (Autodesk.Windows.RibbonItem i1 in panel1.Source.Items)
                            {
                                if (i1.GetType().Name == "RibbonSplitButton")
                                {
                                    ri1 = i1;
                                    sp = i1 as RibbonSplitButton;
                                    sp.Id = "CustomCtrl_%CustomCtrl_%Jalvizo Products%RAW_RevitAddinJalvizoTrunking%" + nm;

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create Revit Model Changed External event hookup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
        {
            // Get "Systems" Tab                                                          
            RibbonControl ribCntr = ComponentManager.Ribbon;

            // Runs from the ApplicationInitialized hookup, so the built-in tabs are in place when
            // the ribbon is searched. It looks for the Systems tab and panel and for this add-in's
            // tab, panel and button, and it records the button's position in SystemCnt on the way.
            RibbonTab rt = null;
            Autodesk.Windows.RibbonPanel rp = null;
            RibbonTab rt1 = null;
            Autodesk.Windows.RibbonPanel rp1 = null;
            Autodesk.Windows.RibbonItem ri1 = null;

            foreach (RibbonTab tab in ribCntr.Tabs)
            {
                if (tab.Id == SystemTabId)
                {
                    rt = tab;
                    foreach (Autodesk.Windows.RibbonPanel panel in tab.Panels)
                    {
                        if (panel.Source.Id == SystemPanelId)
                        {
                            rp = panel;
                            int cnt1 = 0;

                            foreach (Autodesk.Windows.RibbonItem i in panel.Source.Items)
                            {
                                cnt1++;
                                if (i.Id == SystemButtonId)
                                {

                                    // The break here and the one after the panel loop stop the
                                    // search once the button and the panel have been found.
                                    SystemCnt = cnt1 - 1;
                                    break;
                                }

                            }
                            break;
                        }
                    }
                }
                else if (tab.Id == ApiTabName)
                {
                    rt1 = tab;
                    foreach (Autodesk.Windows.RibbonPanel panel1 in tab.Panels)
                    {
                        if (panel1.Source.Id == "CustomCtrl_%" + ApiTabName + "%" + ApiPanelName)
                        {
                            rp1 = panel1;

                            foreach (Autodesk.Windows.RibbonItem i1 in panel1.Source.Items)
                            {
                                // The button id nests the panel id, so it carries two CustomCtrl_%
                                // prefixes followed by the tab, panel and button names.
                                if (i1.Id == "CustomCtrl_%CustomCtrl_%" + ApiTabName + "%" + ApiPanelName + "%" + ApiButtonName)
                                {
                                    ri1 = i1;

                                }
                            }
                        }


                    }
                }
            }
            
            // The add-in panel is added to the Systems tab only when all five lookups succeeded;
            // otherwise the ribbon is left unchanged.
            if (rt != null && rp != null && rt1 != null && rp1 != null && ri1 != null)
            {
                rt.Panels.Add(rp1);


            }

        }
        /// <summary>
        /// Application shutdown event
        /// </summary>
        /// <param name="uiCApp"></param>
        /// <returns></returns>
        public Autodesk.Revit.UI.Result OnShutdown(Autodesk.Revit.UI.UIControlledApplication uiCApp)
        {
            try
            {
                // Each updater is unregistered by the UpdaterId taken from a fresh instance
                // created with the same add-in id as at startup.
                UpdaterRegistry.UnregisterUpdater((new ElementUpdater1(uiCApp.ActiveAddInId)).GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater((new ElementUpdater2(uiCApp.ActiveAddInId)).GetUpdaterId());
                // Drops the cached XML document at shutdown.
                xmlfile = null;
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Autodesk.Revit.UI.Result.Failed;
            }
        }


        private void ComponentManager_UIElementActivated(object sender, Autodesk.Windows.UIElementActivatedEventArgs e)
        {
            // Acts only when the activated item's id is ID_TBC_BUTTON. It then starts a fixed web
            // address through Process.Start, which opens it with the system's default handler.
            if (e != null && e.Item != null && e.Item.Id != null && e.Item.Id == "ID_TBC_BUTTON")
            {
                string s = System.Reflection.Assembly.GetExecutingAssembly().Location;
                s = System.IO.Path.Combine(
                  System.IO.Path.GetDirectoryName(s), "test.html");
                s = ("http://thebuildingcoder.typepad.com");
                System.Diagnostics.Process.Start(s);
            }
        }



        /// <summary>
        /// Method to add the links at the bottom of the ribbon
        /// </summary>
        /// <param name="panel"></param>
        private void AddSplitButton(RibbonPanel panel)
        {
            // Builds fourteen push buttons, each named after a range code and bound to a _Ri<code>
            // command class in this assembly, and places them in one split button. The split
            // button is kept in sbLink so that putit can later bring the range just used to the
            // front.
            PushButtonData pb2 = new PushButtonData("ME3", "ME3", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiME3");
            PushButtonData pb3 = new PushButtonData("MEC3", "MEC3", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMEC3");
            PushButtonData pb4 = new PushButtonData("MTD3", "MTD3", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMTD3");
            PushButtonData pb5 = new PushButtonData("MTDQ3", "MTDQ3", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMTDQ3");
            PushButtonData pb6 = new PushButtonData("MTS3", "MTS3", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMTS3");
            PushButtonData pb7 = new PushButtonData("MTD4", "MTD4", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMTD4");
            PushButtonData pb8 = new PushButtonData("MTDQ4", "MTDQ4", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMTDQ4");
            PushButtonData pb9 = new PushButtonData("MTS4", "MTS4", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMTS4");
            PushButtonData pb10 = new PushButtonData("MT60", "MT60", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMT60");
            PushButtonData pb11 = new PushButtonData("MT105", "MT105", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMT105");
            PushButtonData pb12 = new PushButtonData("MM1", "MM1", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMM1");
            PushButtonData pb13 = new PushButtonData("MM2", "MM2", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMM2");
            PushButtonData pb14 = new PushButtonData("MM3", "MM3", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMM3");
            PushButtonData pb15 = new PushButtonData("MM4", "MM4", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking._RiMM4");


            // The name splitButton1 becomes the tail of the item id that swapRib looks for.
            SplitButtonData sb1 = new SplitButtonData("splitButton1", "Split");
            sbLink = panel.AddItem(sb1) as SplitButton;


            sbLink.AddPushButton(pb2);
            sbLink.AddPushButton(pb3);
            sbLink.AddPushButton(pb4);
            sbLink.AddPushButton(pb5);
            sbLink.AddPushButton(pb6);
            sbLink.AddPushButton(pb7);
            sbLink.AddPushButton(pb8);
            sbLink.AddPushButton(pb9);
            sbLink.AddPushButton(pb10);
            sbLink.AddPushButton(pb11);
            sbLink.AddPushButton(pb12);
            sbLink.AddPushButton(pb13);
            sbLink.AddPushButton(pb14);
            sbLink.AddPushButton(pb15);


        }
        /// <summary>
        /// Holds the shared range split button. It is null until CreateRibbonPanel has run, and
        /// putit passes it to SetSplitButtonToThisOrTop.
        /// </summary>
        public static SplitButton sbLink;
        /// <summary>
        /// Builds a second split button holding the two options commands, Command and Command1,
        /// which share the same large and small icons.
        /// </summary>
        private void AddSplitButton1(RibbonPanel panel)
        {
            PushButtonData pb2 = new PushButtonData("JalvizoTrunk1", "Change Options\r\nTrunking Network", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking.Command");
            pb2.ToolTip = "Change Trunking Network Options.";
            pb2.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.Options32x32.bmp");
            pb2.Image = BmpImageSource("RevitAddinJalvizoTrunking.Resources.Options16x16.bmp");

            PushButtonData pb3 = new PushButtonData("JalvizoTrunk2", "Change Options\r\nSelection", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking.Command1");
            pb3.ToolTip = "Change Trunking Options.";
            pb3.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.Options32x32.bmp");
            pb3.Image = BmpImageSource("RevitAddinJalvizoTrunking.Resources.Options16x16.bmp");


            SplitButtonData sb1 = new SplitButtonData("splitButton2", "Split1");
            SplitButton sb = panel.AddItem(sb1) as SplitButton;
            sb.AddPushButton(pb2);
            sb.AddPushButton(pb3);
        }

        /// <summary>
        /// Makes current the push button whose Name equals _bName, or the first item when none
        /// matches. putit passes the range name, which matches the button names given in
        /// AddSplitButton; for example, "MT60" selects that button. With no items, pb[0] throws.
        /// </summary>
        public static void SetSplitButtonToThisOrTop(string _bName, SplitButton _splitButton)
        {

            IList<Autodesk.Revit.UI.PushButton> pb = _splitButton.GetItems();
            foreach (Autodesk.Revit.UI.PushButton x in pb)
            {
                if (x.Name.Equals(_bName))
                {
                    _splitButton.CurrentButton = x;
                    return;
                }

            }
            _splitButton.CurrentButton = pb[0];
        }
        /// <summary>
        /// Method to Create ribbon elements
        /// </summary>
        /// <returns></returns>
        private RibbonPanel CreateRibbonPanel()
        {
            RibbonPanel ribbonPanel = null;
            // Create Tab
            try
            {
                // CreateRibbonTab throws when a tab of that name already exists, and the empty
                // catch lets the panel join that existing tab.
                _cachedUiCtrApp.CreateRibbonTab("Jalvizo Products");
            }
            catch { }


            // Create Ribbon Panel 
            ribbonPanel = _cachedUiCtrApp.CreateRibbonPanel("Jalvizo Products", System.Guid.NewGuid().ToString());
            // The panel is created under a fresh GUID so its creation name cannot clash, and Name
            // is then set to the value ApiPanelName holds. The ribbon searches build that value
            // into their ids.
            ribbonPanel.Name = "RAW_RevitAddinJalvizoTrunking";
            ribbonPanel.Title = "Jalvizo UPVC Trunking";

            // Add Cable Tray to jalvizo options
            AddSplitButton(ribbonPanel);

            // Items appear on the panel in the order AddItem is called, so the range split button
            // comes first, followed by this command.
            PushButtonData b = new PushButtonData(
            "CmdJalvizoTrunking", "Jalvizo\r\n Trunking", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking.ExtCmd1"
            );

            PushButton pb = ribbonPanel.AddItem(b) as PushButton;
            pb.ToolTip = "Run the Jalvizo Trunking command with range selection";
            pb.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.Trunking32x32.bmp");
            pb.Image = BmpImageSource("RevitAddinJalvizoTrunking.Resources.Trunking16x16.bmp");

            PushButtonData b2 = new PushButtonData(
            "JalvizoRealFamilies", "Jalvizo create\r\nReal fittings", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking.CmdRealFamilies"
            );
            PushButton pb2 = ribbonPanel.AddItem(b2) as PushButton;
            pb2.ToolTip = "Swap layout to real fittings.";
            pb2.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.MakeReal32x32.bmp");
            pb2.Image = BmpImageSource("RevitAddinJalvizoTrunking.Resources.MakeReal16x16.bmp");

            // Add options split button
            AddSplitButton1(ribbonPanel);

            // Create Push button for Export to Excel
            PushButtonData bb = new PushButtonData(
            "JalvizoCableTrunkingExcel", "Jalvizo Enquiry\r\nExport to Excel", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RevitAddinJalvizo.dll"), "RevitAddinJalvizo.ExtCmd5"
            );

            PushButton pbb = ribbonPanel.AddItem(bb) as PushButton;
            pbb.ToolTip = "Export Enquiry to Excel.";
            pbb.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.ExtCmd32x32.bmp");
            pbb.Image = BmpImageSource("RevitAddinJalvizoTrunking.Resources.ExtCmd16x16.bmp");


            // Create Push button for Open in Excel
            PushButtonData bb1 = new PushButtonData(
            "JalvizoCableTrunkingExcelOpen", "Open Jalvizo\r\nEnquiry", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RevitAddinJalvizo.dll"), "RevitAddinJalvizo.ExtCmd6"
            );

            PushButton pbb1 = ribbonPanel.AddItem(bb1) as PushButton;
            pbb1.ToolTip = "Open Enquiry in Excel.";
            pbb1.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.ExtCmd632x32.bmp");
            pbb1.Image = BmpImageSource("RevitAddinJalvizoTrunking.Resources.ExtCmd616x16.bmp");


            // Create Push button for Help
            PushButtonData bb2 = new PushButtonData(
            "JalvizoCableTrunkingHelp", "Help", Assembly.GetExecutingAssembly().Location, "RevitAddinJalvizoTrunking.ExtCmd7"
            );

            // The Help button gets only a large image, so no small icon is set for it.
            PushButton pbb2 = ribbonPanel.AddItem(bb2) as PushButton;
            pbb2.ToolTip = "Help.";
            pbb2.LargeImage = BmpImageSource("RevitAddinJalvizoTrunking.Resources.help.bmp");

            return ribbonPanel;
        }

        /// <summary>
        /// Main routine to swap out elements from API
        /// </summary>
        /// <param name="res"></param>
        /// <param name="commandData"></param>
        /// <returns></returns>
        public static Result putit(string res, ExternalCommandData commandData)
        {
            // Runs the main flow for one range res. It stores res in settings, rejects family
            // documents and any view other than 3D, floor plan, section or elevation, and checks
            // that the project has the spec parameter binding. It then reads FamNames from
            // Settings.ini, finds the duct system while a Question form is shown, and reads the
            // range from the XML. Finally it loads the range's families in a transaction, selects
            // the matching split button, and calls ExtCmd1.PlaceTrunkingDuct with the routing
            // preference named from a fixed prefix plus res.
            Question F1 = null;
            try
            {

                RevitAddinJalvizoTrunking.Properties.Settings.Default.Type = res;
                RevitAddinJalvizoTrunking.Properties.Settings.Default.TypeSt = res;

                string opt = "";
                UIApplication uiApp = commandData.Application;
                Document doc = uiApp.ActiveUIDocument.Document;
                if (doc.IsFamilyDocument)
                {
                    ErrorMsg("This command can only be used in a project, not in a family file.");
                    return Result.Failed;
                }
                // The view type is compared by its enum name, so only these four exact names pass
                // this check.
                if (doc.ActiveView.ViewType.ToString() != "ThreeD" && doc.ActiveView.ViewType.ToString() != "FloorPlan" && doc.ActiveView.ViewType.ToString() != "Section" && doc.ActiveView.ViewType.ToString() != "Elevation")
                {
                    ErrorMsg("This command can only be used in 3D, Floor Plan, Section or Elevation views.");
                    return Result.Failed;
                }

                BindingMap map = doc.ParameterBindings;

                if (GetBinding(map, "Jalvizo Spec") == null)
                {
                    ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");

                    return Result.Failed;
                }

                String addinpath = "";
                addinpath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                if (addinpath.StartsWith(@"file:\"))
                {
                    addinpath = @addinpath.Substring(@"file:\".Length);
                }

                Inifile ini = new Inifile(addinpath + @"\Resources\Settings.ini");
                ExtCmd1.FamNames = ini.IniReadValue("Settings", "FamNames");

                // F1 is closed on every early return after this point and in the catch, so the
                // waiting form does not stay open after a failure.
                F1 = new Question();
                F1.Show();
                F1.Refresh();

                ElementId sysTypeId = ExtCmd1.getsys(doc, "JALVIZO Trunking");
                
                if (sysTypeId == null)
                {
                    ErrorMsg("Cannot identify Duct System 'JALVIZO Trunking'.");
                    F1.Close();
                    return Result.Failed;
                }
                
                string realFolder = "";
                List<string> strin = getsizesstr(res, opt);
                if (strin != null && strin.Count > 0)
                {
                    // strin[2] is RealFolder in getsizesstr's order, and it becomes the Typ
                    // subfolder from which CheckDependants loads families.
                    realFolder = strin[2];
                }
                else
                {
                    ErrorMsg("Cannot find Jalvizo duct Real Name for '" + res + "'");
                    F1.Close();
                    return Result.Failed;
                }
                // Load families, but do not over ride the families
                using (Transaction trans = new Transaction(doc))
                {
                    trans.Start("Load Family");
                    if (!CheckDependants(doc, realFolder))
                    {
                        ErrorMsg("Cannot Load Jalvizo duct fittings for '" + res + "'");
                        // Disposing a started transaction without Commit rolls back any families
                        // already loaded in it.
                        trans.Dispose();
                        F1.Close();
                        return Result.Failed;
                    }
                    trans.Commit();
                }
                F1.Close();
                // Runs after the families are in place, so the split button shows this range as
                // the current choice for the next use.
                SetSplitButtonToThisOrTop(res, sbLink);
                RevitAddinJalvizoTrunking.Properties.Settings.Default.Type = res;
                RevitAddinJalvizoTrunking.Properties.Settings.Default.TypeSt = res;

                // The routing preference name is the fixed prefix joined to res; a null id means
                // the project lacks that duct type, and the command stops.
                ElementId natRoutId = ExtCmd1.GetDuctTypeDocument(doc, uiApp, "JALVIZO_Trunking_" + res);
                
                if (natRoutId == null)
                {
            
                    ErrorMsg("Duct Routing preference 'JALVIZO_Trunking_" + res + "' does not exist in this Project.");
                    return Result.Failed;
                }

                if (res != null)
                {
                    List<string> strin1 = getsizesstr(res, opt);
                    if (strin1 != null)
                    {
                        ExtCmd1.PlaceTrunkingDuct(uiApp, "JALVIZO_Trunking_" + res, natRoutId, res, strin1, sysTypeId);
                    }
                    else
                    {
                        ErrorMsg("Duct type '" + res + "' undefined.");
                        return Result.Failed;
                    }
                }
                return Result.Succeeded;

            }
            catch (Exception ex)
            {
                // Any exception closes the form if it was opened and shows the full exception text
                // before the command reports Failed.
                if (F1 != null) F1.Close();
                ErrorMsg(ex.ToString());
                return Result.Failed;
            }
        }





        /// <summary>
        /// Function to display BMP images
        /// </summary>
        /// <param name="embeddedPath"></param>
        /// <returns></returns>
        private ImageSource BmpImageSource(string embeddedPath)
        {
            // Reads a BMP embedded as a manifest resource in this assembly and returns its first
            // frame for a ribbon image. The resource name is the default namespace plus the folder
            // and file name. A wrong name gives a null stream, and the decoder then throws, which
            // stops the ribbon build.
            Stream stream = GetType().Assembly.GetManifestResourceStream(embeddedPath);
            BmpBitmapDecoder decoder = new BmpBitmapDecoder(stream,
              BitmapCreateOptions.PreservePixelFormat,
              BitmapCacheOption.Default);
            return decoder.Frames[0];
        }
    }
}
