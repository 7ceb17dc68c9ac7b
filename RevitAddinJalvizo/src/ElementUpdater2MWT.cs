/*
 * Keeps Jalvizo cable tray fittings in a Revit project in step with a product catalogue held in
 * Resources\Jalvizo.xml beside the assembly. For each added or modified element, Execute hands the
 * element to stuffitCableTraysFittings. That method builds a product code from the family name and
 * size parameters, looks the code up through readxmlFitting, and writes the code number and length
 * back onto the element. Accessory instances are tied to their fitting only by a ParentElementId
 * text parameter that holds the fitting's id: deleteclips removes every instance whose text
 * matches, and addclips places new ones for each nonzero count in the catalogue entry. Fittings
 * not in the catalogue get code "Unknown", zero length and no accessories, and Execute can then
 * show a warning bubble inside the rectangle stored in the MyVars1 singleton.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Xml;
using System.Reflection;
using System.IO;
using IVC.NotifyBox.Controls;
using IVC.NotifyBox.ViewModel.Enums;


namespace RevitAddinJalvizo
{
    /// <summary>
    /// Shared holder reached through the static singleton field. Execute reads lef, rig, top and
    /// bot from it as the left, right, top and bottom edges of the warning bubble's area; if they
    /// are never set, all four stay 0 and the rectangle is empty.
    /// </summary>
    public class MyVars1
    {
        /// <summary>
        /// The one shared instance, created by the static field initializer; code reads and writes
        /// values through this field rather than through new instances.
        /// </summary>
        public static MyVars1 singleton = new MyVars1();
        public UIApplication UIAPP { get; set; }
        /// <summary>
        /// Left edge; Execute uses rig - lef as the bubble width, so rig is expected to be at least
        /// lef.
        /// </summary>
        public int lef { get; set; }
        public int rig { get; set; }
        /// <summary>
        /// Top edge; Execute uses bot - top as the bubble height.
        /// </summary>
        public int top { get; set; }
        public int bot { get; set; }
    }


    /// <summary>
    /// This is a Revit updater for Jalvizo cable tray fittings. On add or change it sets the code,
    /// length and accessories, and on delete it removes the accessories.
    /// </summary>
    public class ElementUpdater2MWT : IUpdater
    {

        /// <summary>
        /// Add-in id passed in by the creator; it is combined with the GUID below to form the
        /// updater id.
        /// </summary>
        private AddInId mAddinId = null;
        private UpdaterId mUpdaterId = null;

        /// <summary>
        /// Builds the updater id once, so GetUpdaterId returns the same object for the lifetime of
        /// this instance.
        /// </summary>
        public ElementUpdater2MWT(AddInId id)
        {
            mAddinId = id;
            // Revit identifies an updater by this add-in id and GUID pair, so changing the GUID
            // makes Revit treat it as a different updater.
            mUpdaterId
              = new UpdaterId(
                mAddinId,
                new Guid("A82E6CD1-B385-403A-AC42-AA616CBAA8FD"));
        }

        /// <summary>
        /// Loads the catalogue into the out parameter; the return value is always null, so callers
        /// must use xmlfile. When the file does not exist, xmlfile is a new XmlDocument with
        /// nothing loaded.
        /// </summary>
        public static XmlDocument Openxmlfile(out XmlDocument xmlfile)
        {
            String codeBase;
            XmlDocument docXML = new XmlDocument();

            // CodeBase is a file URI, and Path.GetDirectoryName keeps the scheme in front, giving
            // a path like file:\C:\Addins. The Replace below strips that prefix so File.Exists and
            // Load receive a plain path.
            codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            codeBase += "\\Resources\\Jalvizo.xml";
            codeBase = codeBase.Replace(@"file:\", "");
            if (File.Exists(codeBase))
            {
                docXML.Load(codeBase);
            }
            xmlfile = docXML;
            return null;
        }

        /// <summary>
        /// Called by Revit with the changes that triggered the updater. The catalogue is loaded
        /// once per call and shared by every element. Added ids are processed first, then deleted
        /// ids, then modified ids, and at most one warning is shown at the end, chosen by the last
        /// non-"true" result.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();

            XmlDocument xmlfile;
            Openxmlfile(out xmlfile);

            string ctyp ="";
            string needFinish="true";
            string divNo;


            // A family document has no project elements to update, so the call stops before any
            // element is touched.
            if (doc.IsFamilyDocument)
            {
                ExtCmd4.ErrorMsg("This command can only be used in a project, not in a family file.");
                return;
            }

            // Reads the Type setting; when it is null, the fallback "MCQC" is stored back into the
            // settings as well as used locally.
            String Type = RevitAddinJalvizo.Properties.Settings.Default.Type.ToString();
            if (Type != null)
            {
                ctyp = Type;
            }
            else
            {
                RevitAddinJalvizo.Properties.Settings.Default.Type = "MCQC";
                ctyp = "MCQC";
            }

            // Same fallback pattern for DivNum, with "1" as the default.
            String DivNum = RevitAddinJalvizo.Properties.Settings.Default.DivNum.ToString();
            if (DivNum != null)
            {
                divNo = DivNum;
            }
            else
            {
                RevitAddinJalvizo.Properties.Settings.Default.DivNum = "1";
                divNo = "1";
            }


            String codeBase = "";
            codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            // Same prefix strip as in Openxmlfile, but done only when the prefix is actually
            // present.
            if (codeBase.StartsWith(@"file:\"))
            {
                codeBase = codeBase.Substring(@"file:\".Length);
            }

            // Values are raw strings and are later compared with the exact text "true", so any
            // other spelling counts as off. In this method only WarningBubble decides anything;
            // stuffitCableTraysFittings reads the same file again for each element.
            Inifile iniFile = new Inifile(codeBase + "\\Resources\\Settings.ini");
            string UseSRadP = iniFile.IniReadValue("Settings", "UseSRadP");
            string SRadP = iniFile.IniReadValue("Settings", "SRadP");
            string SRadMin = iniFile.IniReadValue("Settings", "SRadMin");
            string UseLookup = iniFile.IniReadValue("Settings", "UseLookup");
            string ForceRad = iniFile.IniReadValue("Settings", "ForceRad");
            string WarningBubble = iniFile.IniReadValue("Settings", "WarningBubble");


            // The three sets are taken once, so elements that this call creates or deletes (the
            // accessories) are not added to these loops.
            ICollection<ElementId> added = data.GetAddedElementIds();
            ICollection<ElementId> deleted = data.GetDeletedElementIds();
            ICollection<ElementId> modified = data.GetModifiedElementIds();
            
            foreach (ElementId id in added)
            {
                // needFinish keeps the last warning result; a later standard fitting does not
                // clear it.
                string res = stuffitCableTraysFittings(id, doc, xmlfile);
                if (res != "true") needFinish = res;
            }

            // Deleted fittings no longer exist, so only their id is used: deleteclips matches it
            // against the ParentElementId text of the accessory instances.
            foreach (ElementId id in deleted)
            {
                deleteclips(id, doc);
            }

            // Handled the same way as added ids. stuffitCableTraysFittings deletes a fitting's
            // accessories before placing new ones, so repeated edits do not pile up accessories.
            foreach (ElementId id in modified)
            {
                string res = stuffitCableTraysFittings(id, doc, xmlfile);
                if (res != "true") needFinish = res;
            }


            // "false" comes from a non-MCG fitting missing from the catalogue and "MCG" from an
            // MCG one. Because only the last failure is kept, an MC failure followed by an MCG
            // failure in the same call shows only the MCG message.
            if (needFinish == "false")
            {
                if (WarningBubble == "true")
                {
                    int lef = MyVars1.singleton.lef;
                    int rig = MyVars1.singleton.rig;
                    int top = MyVars1.singleton.top;
                    int bot = MyVars1.singleton.bot;
                    // Rectangle takes x, y, width and height; for example, lef 100, rig 400, top
                    // 50 and bot 250 give Rectangle(100, 50, 300, 200).
                    System.Drawing.Rectangle myRectangle = new System.Drawing.Rectangle(lef, top, rig - lef, bot - top);
                    NotifyBox.Show("Jalvizo Warning", "Fitting is not a Jalvizo Standard.\nStandard Height - 30 55 60 75 106\nStandard Widths - 50 100 150 200\n\t\t300 400 450 \n\t\t500 600", NotificationIcon.Error, NotificationDuration.ShortDuration, myRectangle);
                }
            }
            else if (needFinish == "MCG")
            {
                if (WarningBubble == "true")
                {
                    int lef = MyVars1.singleton.lef;
                    int rig = MyVars1.singleton.rig;
                    int top = MyVars1.singleton.top;
                    int bot = MyVars1.singleton.bot;
                    System.Drawing.Rectangle myRectangle = new System.Drawing.Rectangle(lef, top, rig - lef, bot - top);
                    NotifyBox.Show("Jalvizo Warning", "Fitting is not a MCG Jalvizo Standard of\n60x60, 60x100,\n60x150, 60x200.", NotificationIcon.Error, NotificationDuration.ShortDuration, myRectangle);
                }
            }


            //need to do some cleanup as sometimes things seem to be not released and this causes some 
            //issue with things like updaters
            GC.Collect();
            GC.WaitForPendingFinalizers();

        }

        /// <summary>
        /// Extra text Revit can show about this updater; here it is just the class name.
        /// </summary>
        public string GetAdditionalInformation()
        {
            return "ElementUpdater2MWT";
        }

        public ChangePriority
          GetChangePriority()
        {
            // Tells Revit which group of changes this updater belongs to when it orders updaters.
            return ChangePriority.FloorsRoofsStructuralWalls;
        }

        /// <summary>
        /// Returns the id built in the constructor; registration and triggers refer to the updater
        /// by this id.
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            return mUpdaterId;
        }

        /// <summary>
        /// The display name Revit uses for this updater.
        /// </summary>
        public string GetUpdaterName()
        {
            return "ElementUpdater2MWT";
        }


        /// <summary>
        /// Finds the PART named size under the element typ in the catalogue and returns the text of
        /// its first nine child nodes through p1 to p9. The caller maps p1 to the fitting length
        /// and p2 to p9 to eight accessory counts, so meaning depends on position, not on child
        /// element names. found becomes true as soon as the PART exists, even if it has no
        /// children, in which case all outputs stay "".
        /// </summary>
        public static string readxmlFitting(string typ, string size, XmlDocument xmlfile, out string p1, out string p2, out string p3, out string p4, out string p5, out string p6, out string p7, out string p8, out string p9, out bool found)
        {
            p1 = "";
            p2 = "";
            p3 = "";
            p4 = "";
            p5 = "";
            p6 = "";
            p7 = "";
            p8 = "";
            p9 = "";
            found = false;

            // For example, typ "Ninty_Deg_Right_Angle_Bend" with size "MC55100" gives
            // //Products/Ninty_Deg_Right_Angle_Bend/PART[@name='MC55100']. Both values are
            // inserted into the expression as they are.
            XmlNode part = xmlfile.DocumentElement.SelectSingleNode("//Products/" + typ + "/PART[@name='" + size + "']");
            if (part != null)
            {
                found = true;
                if (part.FirstChild != null)
                {
                    // Each step goes to the next sibling and reads its first child's value, which
                    // is its text content, so every one of the nine entries needs a text child.
                    XmlNode n1 = part.FirstChild;
                    p1 = n1.FirstChild.Value;
                    XmlNode n2 = n1.NextSibling;
                    p2 = n2.FirstChild.Value;
                    XmlNode n3 = n2.NextSibling;
                    p3 = n3.FirstChild.Value;
                    XmlNode n4 = n3.NextSibling;
                    p4 = n4.FirstChild.Value;
                    XmlNode n5 = n4.NextSibling;
                    p5 = n5.FirstChild.Value;
                    XmlNode n6 = n5.NextSibling;
                    p6 = n6.FirstChild.Value;
                    XmlNode n7 = n6.NextSibling;
                    p7 = n7.FirstChild.Value;
                    XmlNode n8 = n7.NextSibling;
                    p8 = n8.FirstChild.Value;
                    XmlNode n9 = n8.NextSibling;
                    p9 = n9.FirstChild.Value;
                }
            }

            // Forces a full collection and waits for finalizers on every lookup, which means once
            // per processed fitting.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Results come only through the out parameters; the return value is always null.
            return null;
        }



        /// <summary>
        /// Updates one element. It returns "true" when the element is skipped or matched the
        /// catalogue, "false" when a non-MCG Jalvizo fitting had no catalogue entry, and "MCG" when
        /// an MCG fitting had none. Execute treats any value other than "true" as a warning.
        /// </summary>
        public static string stuffitCableTraysFittings(ElementId id, Document doc, XmlDocument xmlfile)
        {
            Element ele = doc.GetElement(id);

            Autodesk.Revit.DB.Parameter pCodNo;

            Autodesk.Revit.DB.Parameter cLen;


            string fitLength = "";
            // u1 starts as "--", but readxmlFitting overwrites every out value whenever it runs.
            // When code stays empty it is not called, found stays false, and the u values are
            // never read.
            string u1 = "--";
            string code = "";
            string u2 = "";
            string u3 = "";
            string u4 = "";
            string u5 = "";
            string u6 = "";
            string u7 = "";
            string u8 = "";
            // Holds the text of the second child of a WIDTH entry in lookup mode; only its first
            // token is parsed.
            string smallRadMax="false";
            bool found = false;
            string result = "true";
            string band;


            string codeBase = "";
            codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (codeBase.StartsWith(@"file:\"))
            {
                codeBase = codeBase.Substring(@"file:\".Length);
            }

            // Settings.ini is read again for every element. UseLookup chooses between the
            // catalogue and the ini rules for sorting bends, and ForceRad controls snapping of
            // large bends.
            Inifile iniFile = new Inifile(codeBase + "\\Resources\\Settings.ini");
            string UseSRadP = iniFile.IniReadValue("Settings", "UseSRadP");
            string SRadP = iniFile.IniReadValue("Settings", "SRadP");
            string SRadMin = iniFile.IniReadValue("Settings", "SRadMin");
            string UseLookup = iniFile.IniReadValue("Settings", "UseLookup");
            string ForceRad = iniFile.IniReadValue("Settings", "ForceRad");
            string WarningBubble = iniFile.IniReadValue("Settings", "WarningBubble");


            string stdRadius = "";

            // Only elements whose family and type name contains "Jalvizo" are processed.
            pCodNo = ele.LookupParameter("Family and Type");
            // The parameter must exist and be writable; otherwise nothing below runs and "true" is
            // returned, so skipped elements never cause a warning.
            if (pCodNo != null && !pCodNo.IsReadOnly)
            {
                string famAndType = pCodNo.AsValueString().ToString();
                if (famAndType.Contains("Jalvizo"))
                {

                    BindingMap map = doc.ParameterBindings;
                    // The "Code No" binding shows that the project has the Jalvizo parameters.
                    // Without it, the method returns "true" so no standards warning is shown.
                    Binding bind = ExtCmd4.GetBinding(map, "Code No");
                    if (bind == null)
                    {
                        ExtCmd4.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                        return "true";
                    }

                    // Failing here also returns "true", so missing families produce this error
                    // message once per processed element but no standards bubble.
                    if (ExtCmd4.CheckDependants(doc) == false)
                    {
                        ExtCmd4.ErrorMsg("Error - Required families cannot be loaded.");
                        return "true";
                    }

                    // Names the catalogue element searched under Products. It stays empty for the
                    // lookup-mode width query and when no case sets it.
                    string section = "";

                    string famName = "";
                    // The display string of the Family parameter is the family name matched by the
                    // switch below.
                    famName = ele.LookupParameter("Family").AsValueString().ToString();
                    // MCG families share the MC case labels. For example, "Jalvizo MCG Cable Tray
                    // Horizontal Bend" becomes "Jalvizo Cable Tray Horizontal Bend" with band
                    // "MCG". The replace needs spaces on both sides of MCG, or the name falls to
                    // the default case.
                    if (famName.Contains("MCG"))
                    {
                        band = "MCG";

                        famName = famName.Replace(" MCG ", " ");
                    }
                    else
                    {
                        band = "MC";
                    }
                    // Exact, case-sensitive family names; any other Jalvizo family gets a message
                    // box and returns "true" without changes.
                    switch (famName)
                    {
                        case "Jalvizo Cable Tray Horizontal Bend":                               //2. WIDTH         
                            // Sizes come from display strings cut at the first space, so "100 mm"
                            // becomes "100". Codes and comparisons therefore depend on the
                            // project's display units and number format.
                            string xx = ele.LookupParameter("Tray Width").AsValueString();
                            Char[] trimWid1 = { ' ' };
                            string[] xxsb = xx.Split(trimWid1);
                            xx = xxsb[0];
                            string xy = ele.LookupParameter("Tray Height").AsValueString();
                            Char[] trimHei1 = { ' ' };
                            string[] xysb = xy.Split(trimHei1);
                            xy = xysb[0];
                            double radMax = 0;
                            // Lookup mode takes the small-radius limit and the standard radius
                            // from the catalogue per width; otherwise the limit comes from
                            // Settings.ini.
                            if (UseLookup == "true")
                            {
                                // section is still empty here, so width 100 gives
                                // //Products/WIDTHS/WIDTH[@name='100 mm']. Catalogue WIDTH names
                                // must carry the " mm" suffix exactly.
                                XmlNode xmlNW = xmlfile.DocumentElement.SelectSingleNode("//Products/WIDTHS" + section + "/WIDTH[@name='" + xx + " mm']");
                                if (xmlNW != null)
                                {
                                    if (xmlNW.FirstChild != null)
                                    {
                                        // First child of the WIDTH entry is the standard radius
                                        // text and the second is the small-radius limit. For
                                        // example, "150 mm" parses to 150; double.Parse follows
                                        // the current culture's decimal separator.
                                        XmlNode n = xmlNW.FirstChild;
                                        stdRadius = n.FirstChild.Value;
                                        XmlNode tt = n.NextSibling;
                                        smallRadMax = tt.FirstChild.Value;
                                        Char[] trimRadMax = { ' ' };
                                        string[] smallRadMaxsb = smallRadMax.Split(trimRadMax);
                                        radMax = double.Parse(smallRadMaxsb[0]);
                                        string xs = "";
                                        xs = ele.LookupParameter("Bend Radius").AsValueString();
                                        Char[] radTrim1 = { ' ' };
                                        string[] xssb = xs.Split(radTrim1);
                                        xs = xssb[0];
                                        // Radii up to and including the limit are small bends. For
                                        // example, with a limit of 150, a radius of 150 is small
                                        // and 151 is large.
                                        if (double.Parse(xs) <= radMax)
                                        {
                                            section = "Small_Radius_Bend";
                                        }
                                        else
                                        {
                                            section = "Large_Radius_Bend";
                                            // Only large bends are snapped to the standard radius,
                                            // and only when ForceRad is exactly "true".
                                            if (ForceRad == "true")
                                            {
                                                Autodesk.Revit.DB.Parameter radTest = ele.LookupParameter("Bend Radius");
                                                if (radTest != null && !radTest.IsReadOnly)
                                                {
                                                    // stdRadius is the first child of the WIDTH entry. It is
                                                    // compared as a display string and written back with
                                                    // SetValueString, so it must be in a unit format the
                                                    // parameter accepts.
                                                    if (radTest.AsValueString() != stdRadius)
                                                    {
                                                        try
                                                        {
                                                            radTest.SetValueString(stdRadius);
                                                        }
                                                        catch (Exception exx)
                                                        {
                                                            MessageBox.Show(exx.Message);
                                                            throw exx;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Code is band, then height, then width. For example, MC
                                        // with height 55 and width 100 gives "MC55100". If the
                                        // WIDTH entry is missing, code stays empty, the catalogue
                                        // lookup is skipped, and the fitting is reported as
                                        // non-standard.
                                        code = band + xy + xx;
                                    }
                                }
                            }
                            else
                            {
                                // For example, SRadP "1.5" and width 200 give a limit of 300, and
                                // a bend radius of 250 is then a small bend. Without UseSRadP,
                                // SRadMin is used as a fixed limit.
                                if (UseSRadP == "true")
                                {
                                    radMax = double.Parse(SRadP) * double.Parse(xx);
                                }
                                else
                                {
                                    radMax = double.Parse(SRadMin);
                                }
                                // A computed limit of exactly 0 falls back to 100.
                                if (radMax == 0)
                                {
                                    radMax = 100;
                                }
                                string xs = "";
                                xs = ele.LookupParameter("Bend Radius").AsValueString();
                                Char[] radTrim1 = { ' ' };
                                string[] xssb = xs.Split(radTrim1);
                                xs = xssb[0];
                                if (double.Parse(xs) <= radMax)
                                {
                                    section = "Small_Radius_Bend";
                                }
                                else
                                {
                                    section = "Large_Radius_Bend";
                                }
                                code = band + xy + xx;
                            }
                            break;
                        case "Jalvizo Cable Tray Horizontal Right Angle Bend":                    //2. WIDTH                    
                            // Right-angle bends have one fixed catalogue section and need no
                            // radius test.
                            section = "Ninty_Deg_Right_Angle_Bend";                                       //1. Family TestType                   
                            string x5 = ele.LookupParameter("Tray Width").AsValueString();
                            Char[] trimWid5 = { ' ' };
                            string[] x5sb = x5.Split(trimWid5);
                            x5 = x5sb[0];
                            string x6 = ele.LookupParameter("Tray Height").AsValueString();
                            Char[] trimHei51 = { ' ' };
                            string[] x6sb = x6.Split(trimHei51);
                            x6 = x6sb[0];
                            code = band + x6 + x5;
                            break;
                        // Tees use "Tray Width 1" as the width in the code.
                        case "Jalvizo Cable Tray Tee Right Angle":                               //4. MAIN WIDTH                 
                            section = "Tee_Junction_Right_Angle";                                      //1. Family TestType                          
                            string x52 = ele.LookupParameter("Tray Width 1").AsValueString();
                            Char[] trimWid52 = { ' ' };
                            string[] x52sb = x52.Split(trimWid52);
                            x52 = x52sb[0];
                            string x62 = ele.LookupParameter("Tray Height").AsValueString();
                            Char[] trimHei5 = { ' ' };
                            string[] x62sb = x62.Split(trimHei5);
                            x62 = x62sb[0];
                            code = band + x62 + x52;
                            break;
                        case "Jalvizo Cable Tray Tee Radius":                               //2. MAIN WIDTH                     
                            section = "Tee_Junction_Radius";                                      //1. Family Type   
                            string x5r2 = ele.LookupParameter("Tray Width 1").AsValueString();
                            Char[] trimWid5r = { ' ' };
                            string[] x5sbr = x5r2.Split(trimWid5r);
                            x5r2 = x5sbr[0];
                            string x6r2 = ele.LookupParameter("Tray Height").AsValueString();
                            Char[] trimHei5r = { ' ' };
                            string[] x6sbr = x6r2.Split(trimHei5r);
                            x6r2 = x6sbr[0];
                            code = band + x6r2 + x5r2;
                            break;
                        // Vertical bends set no code, so readxmlFitting is skipped, found stays
                        // false, and the element gets "Unknown" plus a warning result.
                        case "Jalvizo Cable Tray Vertical Outside Bend":
                            section = "??";
                            break;
                        case "Jalvizo Cable Tray Vertical Inside Bend":
                            section = "??";
                            break;
                        case "Jalvizo Cable Tray 4-Way Crossover Radius":                                //2. MAIN WIDTH                                             
                            section = "Four_Way_Cross_Over_Radius";                                         //1. Family Type                                      
                            string x53 = ele.LookupParameter("Tray Width 1").AsValueString();
                            Char[] trimWid4 = { ' ' };
                            string[] x53sb = x53.Split(trimWid4);
                            x53 = x53sb[0];
                            string x63 = ele.LookupParameter("Tray Height").AsValueString();
                            Char[] trimHei4 = { ' ' };
                            string[] x63sb = x63.Split(trimHei4);
                            x63 = x63sb[0];
                            code = band + x63 + x53;
                            break;
                        case "Jalvizo Cable Tray 4-Way Crossover Flat":                               //2. MAIN WIDTH                      
                            section = "Four_Way_Cross_Over_Flat";                                         //1. Family Type                                    
                            string x54 = ele.LookupParameter("Tray Width 1").AsValueString();
                            Char[] trimWid41 = { ' ' };
                            string[] x54sb = x54.Split(trimWid41);
                            x54 = x54sb[0];
                            string x64 = ele.LookupParameter("Tray Height").AsValueString();
                            Char[] trimHei41 = { ' ' };
                            string[] x64sb = x64.Split(trimHei41);
                            x64 = x64sb[0];
                            code = band + x64 + x54;
                            break;
                        // Three case labels lead to the same reducer logic: this one and "Jalvizo
                        // Tray  Reducer" have a double space, and "Jalvizo Tray Reducer" has one.
                        case "Jalvizo Tray  Reducer TEST":                               //2. MAIN WIDTH                                        
                            section = "Reducers";                                         //1. Family Type      
                            string x55 = ele.LookupParameter("TH1").AsValueString();
                            Char[] trimHei55 = { ' ' };
                            string[] x5sbb = x55.Split(trimHei55);
                            x55 = x5sbb[0];
                            Autodesk.Revit.DB.Parameter y5;
y5 = ele.LookupParameter("TH2");
                            string y55 = y5.AsValueString().ToString();
                            Char[] trimHeibbb = { ' ' };
                            string[] hsbbb = y55.Split(trimHeibbb);
                            y55 = hsbbb[0];
                            string x56 = ele.LookupParameter("TW1").AsValueString();
                            Char[] trimHeib = { ' ' };
                            string[] hsb = x56.Split(trimHeib);
                            x56 = hsb[0];
                            Autodesk.Revit.DB.Parameter y6;
y6 = ele.LookupParameter("TW2");
                            string y56 = y6.AsValueString().ToString();
                            Char[] trimHeibb = { ' ' };
                            string[] hsbb = y56.Split(trimHeibb);
                            y56 = hsbb[0];
                            // A reducer qualifies only when both heights match and the two widths
                            // differ and are non-empty. Its code puts the smaller width first. For
                            // example, TH 55/55 with TW1 300 and TW2 150 gives "MC55150-300".
                            // Otherwise the code is "Unknown", which is still looked up like any
                            // other code.
                            if (x56 != y56 && x56 != "" && y56 != "" && x55 == y55)
                            {
                                // Widths are compared as integers, not as strings, so "50" sorts
                                // below "150".
                                if (int.Parse(x56) < int.Parse(y56))
                                    code = band + x55 + x56 + "-" + y56;
                                else
                                    code = band + y55 + y56 + "-" + x56;
                            }
                            else
                                code = "Unknown";
                            break;
                        case "Jalvizo Tray Reducer":                               //2. MAIN WIDTH    
                            section = "Reducers";                                         //1. Family Type      
                            string x55r = ele.LookupParameter("TH1").AsValueString();
                            Char[] trimHei55r = { ' ' };
                            string[] x5sbbr = x55r.Split(trimHei55r);
                            x55r = x5sbbr[0];
                            Autodesk.Revit.DB.Parameter y5r = ele.LookupParameter("TH2");
                            string y55r = y5r.AsValueString().ToString();
                            Char[] trimHeibbbr = { ' ' };
                            string[] hsbbbr = y55r.Split(trimHeibbbr);
                            y55r = hsbbbr[0];
                            string x56r = ele.LookupParameter("TW1").AsValueString();
                            Char[] trimHeibr = { ' ' };
                            string[] hsbr = x56r.Split(trimHeibr);
                            x56r = hsbr[0];
                            Autodesk.Revit.DB.Parameter y6r = ele.LookupParameter("TW2");
                            string y56r = y6r.AsValueString().ToString();
                            Char[] trimHeibbr = { ' ' };
                            string[] hsbbr = y56r.Split(trimHeibbr);
                            y56r = hsbbr[0];
                            // Same rule as the reducer case above; the swapped branch uses the TH2
                            // height, which equals TH1 here.
                            if (x56r != y56r && x56r != "" && y56r != "" && x55r == y55r)
                            {
                                if (int.Parse(x56r) < int.Parse(y56r))
                                    code = band + x55r + x56r + "-" + y56r;
                                else
                                    code = band + y55r + y56r + "-" + x56r;
                            }
                            else
                                code = "Unknown";
                            break;
                        case "Jalvizo Tray  Reducer":                               //2. MAIN WIDTH      
                            section = "Reducers";                                         //1. Family Type      
                            Autodesk.Revit.DB.Parameter hh;
hh = ele.LookupParameter("TH1");
                            string x55RA = hh.AsValueString().ToString();
                            Char[] trimHei55RA = { ' ' };
                            string[] x5sbbRA = x55RA.Split(trimHei55RA);
                            x55RA = x5sbbRA[0];
                            Autodesk.Revit.DB.Parameter y5RA;
y5RA = ele.LookupParameter("TH2");
                            string y55RA = y5RA.AsValueString().ToString();
                            Char[] trimHeibbbRA = { ' ' };
                            string[] hsbbbRA = y55RA.Split(trimHeibbbRA);
                            y55RA = hsbbbRA[0];
                            string x56RA = ele.LookupParameter("TW1").AsValueString();
                            Char[] trimHeibRA = { ' ' };
                            string[] hsbRA = x56RA.Split(trimHeibRA);
                            x56RA = hsbRA[0];
                            Autodesk.Revit.DB.Parameter y6RA;
y6RA = ele.LookupParameter("TW2");
                            string y56RA = y6RA.AsValueString().ToString();
                            Char[] trimHeibbRA = { ' ' };
                            string[] hsbbRA = y56RA.Split(trimHeibbRA);
                            y56RA = hsbbRA[0];
                            // Same reducer rule again; the condition checks the heights in the
                            // opposite order, with the same meaning.
                            if (x56RA != y56RA && x56RA != "" && y56RA != "" && y55RA == x55RA)
                            {
                                if (int.Parse(x56RA) < int.Parse(y56RA))
                                    code = band + x55RA + x56RA + "-" + y56RA;
                                else
                                    code = band + y55RA + y56RA + "-" + x56RA;
                            }
                            else
                                code = "Unknown";
                            break;
                        // Any Jalvizo family not listed shows a message and returns "true", so the
                        // standards warning is not raised for it.
                        default:
                            MessageBox.Show("Undefined Family Type");
                            return "true";
                    }

                    // An empty code means no case or lookup produced one, so found stays false and
                    // the not-found branch runs.
                    if (code != "")
                    {
                        readxmlFitting(section, code, xmlfile, out fitLength, out u1, out u2, out u3, out u4, out u5, out u6, out u7, out u8, out found);
                    }

                    if (found)
                    {
                        // Writes happen only when the stored value differs, so re-processing an
                        // unchanged fitting does not rewrite the code.
                        pCodNo = ele.LookupParameter("Code No");
                        if (pCodNo != null && !pCodNo.IsReadOnly)
                        {
                            // Errors are shown to the user and then rethrown, so they leave
                            // Execute.
                            if (pCodNo.AsString() != code)
                            {
                                try
                                {
                                    pCodNo.Set(code);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                    throw ex;
                                }
                            }
                        }

                        cLen = ele.LookupParameter("Cable Tray Length");
                        if (cLen != null && !cLen.IsReadOnly)
                        {
                            // fitLength has no unit suffix, so a display string such as "600 mm"
                            // never equals "600" and the length is written again on each pass.
                            // "--" in the catalogue means no length, and 0 is stored.
                            if (cLen.AsValueString() != fitLength)
                            {
                                try
                                {
                                    if (fitLength != "--")
                                    {
                                        cLen.SetValueString(fitLength + " mm");
                                    }
                                    else
                                    {
                                        cLen.Set(0.0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                    throw ex;
                                }
                            }
                        }

                        // Existing accessories are removed first so the placed set always matches
                        // the current catalogue counts.
                        deleteclips(id, doc);
                        // u1 to u8 map in order to eight accessory part numbers. fact 2 to 9 sets
                        // each stack's starting depth. "0" or "--" means none; any other value
                        // must parse as an integer.
                        if (u1 != "0" && u1 != "--")
                        {
                            addclips(id, doc, "MCCA(A)", int.Parse(u1), 2, "Fitting");
                        }
                        if (u2 != "0" && u2 != "--")
                        {
                            addclips(id, doc, "MCCL(A)", int.Parse(u2), 3, "Fitting");
                        }
                        if (u3 != "0" && u3 != "--")
                        {
                            addclips(id, doc, "MCM620NW(A)", int.Parse(u3), 4, "Fitting");
                        }
                        if (u4 != "0" && u4 != "--")
                        {
                            addclips(id, doc, "MCQLS(A)", int.Parse(u4), 5, "Fitting");
                        }
                        if (u5 != "0" && u5 != "--")
                        {
                            addclips(id, doc, "MCQLL(A)", int.Parse(u5), 6, "Fitting");
                        }
                        if (u6 != "0" && u6 != "--")
                        {
                            addclips(id, doc, "MCCB(A)", int.Parse(u6), 7, "Fitting");
                        }
                        if (u7 != "0" && u7 != "--")
                        {
                            addclips(id, doc, "MCSP90(A)", int.Parse(u7), 8, "Fitting");
                        }
                        if (u8 != "0" && u8 != "--")
                        {
                            addclips(id, doc, "MCSP(A)", int.Parse(u8), 9, "Fitting");
                        }
                    }
                    else
                    {
                        // The returned value picks the warning text Execute shows: MCG families
                        // get the MCG size list.
                        if (band == "MCG")
                        {
                            result = "MCG";
                        }
                        else
                        {
                            result = "false";
                        }

                        pCodNo = ele.LookupParameter("Code No");
                        if (pCodNo != null && !pCodNo.IsReadOnly)
                        {
                            // Here the current value is read with AsValueString, unlike the
                            // AsString read in the found branch.
                            if (pCodNo.AsValueString() != "Unknown")
                            {
                                try
                                {
                                    pCodNo.Set("Unknown");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                    throw ex;
                                }
                            }
                        }

                        cLen = ele.LookupParameter("Cable Tray Length");
                        if (cLen != null && !cLen.IsReadOnly)
                        {
                            // fitLength is "" in this branch whether or not the lookup ran, so the
                            // length is set to 0 unless its display string is already empty.
                            if (cLen.AsValueString() != fitLength)
                            {
                                try
                                {
                                    cLen.Set(0.0);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                    throw ex;
                                }
                            }
                        }

                        // A fitting that no longer matches keeps no accessories.
                        deleteclips(id, doc);
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Places clipCnt instances of the family type named clipPtno under the element and tags
        /// each one with the element's id. typ "Fitting" takes the element's insertion point; any
        /// other typ takes the start point of its location curve.
        /// </summary>
        public static void addclips(ElementId elemId, Document doc, string clipPtno, int clipCnt, int fact, string typ)
        {
            Element ele = doc.GetElement(elemId);

            XYZ orgPT;


            short k;

            if (typ == "Fitting")
            {
                LocationPoint loc = ele.Location as LocationPoint;
                orgPT = loc.Point;
            }
            else
            {
                LocationCurve curve = ele.Location as LocationCurve;
                orgPT = curve.Curve.GetEndPoint(0);

            }

            if (clipPtno != null)
            {

                // Only X and Y come from the element; Z is replaced by -10 * fact in Revit
                // internal units. For example, fact 4 starts the stack at Z = -40, so different
                // accessory types start at different depths.
                orgPT = new XYZ(orgPT.X, orgPT.Y, (-10 * fact));

                FamilySymbol sym = null;
                try
                {
                    // Matches on type name alone, and the first match wins. First throws when
                    // nothing matches; the empty catch turns that into a null sym, which reaches
                    // the error message below.
                    sym = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Where(q => q.Name == clipPtno).First() as FamilySymbol;
                }
                catch
                {
                }

                if (sym != null)
                {
                    // Revit requires a family type to be active before instances of it can be
                    // placed.
                    if (!sym.IsActive)
                        sym.Activate();
                    // clipCnt of 0 or less places nothing.
                    for (k = 0; k < clipCnt; k++)
                    {
                        // Instances are placed in the view active at the time of the change.
                        FamilyInstance newClip = doc.Create.NewFamilyInstance(orgPT, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        // The id text written here is what deleteclips later compares, so both
                        // must use ElementId.ToString.
                        newClip.LookupParameter("ParentElementId").Set(elemId.ToString());

                        // Each further instance moves 1 unit down in Y and 10.1 down in Z. For
                        // example, fact 2 with three instances gives Z of -20, -30.1 and -40.2.
                        orgPT = new XYZ(orgPT.X, orgPT.Y - 1, orgPT.Z - 10.1);
                    }
                }
                else
                {
                    // The missing family is reported without an exception, and the caller goes on
                    // with the remaining accessory types.
                    ExtCmd4.ErrorMsg("Error - Family '" + clipPtno + "' not found.");
                }
            }
        }

        /// <summary>
        /// Deletes every generic model family instance whose ParentElementId text equals the given
        /// id. It works the same for deleted fittings, since only the id is needed.
        /// </summary>
        public static void deleteclips(ElementId elemId, Document doc)
        {
            Autodesk.Revit.DB.Parameter pParentId;

            IList<ElementId> deleteList = new List<ElementId>();

            // The filter keeps only instances that have the parameter, so the loop below can read
            // it without a null check.
            IEnumerable<Element> clips = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance)).Where(e => e.LookupParameter("ParentElementId") != null);
            foreach (Element e in clips)
            {
                pParentId = e.LookupParameter("ParentElementId");

                // Plain string comparison with the same id format addclips writes.
                if (pParentId.AsString() == elemId.ToString())
                {
                    deleteList.Add(e.Id);
                }
            }
            // All matches are removed in one call.
            doc.Delete(deleteList);
        }



    }
}
