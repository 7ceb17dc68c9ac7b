/*
 * A Revit dynamic updater keeps cable tray parameters and accessory counts in step with a size
 * catalogue. For each added or modified element, Execute calls stuffitCableTrays, which filters
 * for tray elements and builds a size key from the Height and Width display strings. It looks that
 * key up in an XML catalogue through readxmltray, then writes the catalogue values into the
 * element's parameters, or resets them to placeholders when the size is missing. After writing, it
 * removes and re-adds divider and coupling accessories through ElementUpdater2MWT. Execute loads
 * the XML once and reads the coupling type and divider count from user settings, and every element
 * in the same call shares these values. Only added elements can raise warning bubbles; deleted
 * elements only have their accessories removed.
 */
#region Namespaces
using System;
using System.Reflection;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.IO;
using DB = Autodesk.Revit.DB;
using IVC.NotifyBox;
using IVC.NotifyBox.Controls;
using IVC.NotifyBox.ViewModel.Enums;
using System.Drawing;
using System.Xml;
#endregion

namespace RevitAddinJalvizo
{
    /// <summary>
    /// Revit calls Execute with each batch of changes this updater is registered for, and
    /// identifies the updater through the id returned by GetUpdaterId.
    /// </summary>
    public class ElementUpdater1MWT : IUpdater
    {
        /// <summary>
        /// Holds the add-in id passed to the constructor; it is one half of the updater id built
        /// below.
        /// </summary>
        private AddInId mAddinId = null;
        /// <summary>
        /// Built once in the constructor from the add-in id and a fixed GUID, and returned
        /// unchanged by GetUpdaterId for the life of the object.
        /// </summary>
        private UpdaterId mUpdaterId = null;
        // constructor takes the AddInId for the add-in associated with this updater

        public static XmlDocument Openxmlfile(out XmlDocument xmlfile)
        {
            string strAppPath;
            string strCodeDoc;
            XmlDocument docXML = new XmlDocument();
            // CodeBase is a file URI, so GetDirectoryName yields a path that starts with "file:\"
            // followed by the drive; the Replace below removes that prefix so File.Exists gets a
            // plain path.
            strAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            strCodeDoc = strAppPath;
            strCodeDoc += "\\Resources\\Jalvizo.xml";
            // The prefix is stripped after the file name is appended; Replace removes every
            // occurrence of "file:\", not just a leading one.
            strCodeDoc = strCodeDoc.Replace("file:\\", "");
            if (File.Exists(strCodeDoc))
            {
                // Load throws on a malformed file, and nothing here catches that, so the exception
                // leaves Execute.
                docXML.Load(strCodeDoc);
            }
            xmlfile = docXML;
            return null;
        }
        public ElementUpdater1MWT(AddInId id)
        {
            mAddinId = id;

            // Revit identifies the updater by this GUID together with the add-in id, so changing
            // it makes the updater a different registration.
            mUpdaterId = new UpdaterId(mAddinId, new Guid("a82e6cd1-b385-403a-ac42-aa616cbaa6ed"));
        }

        /// <summary>
        /// Handles added elements first, then deleted, then modified, all in the same call.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            XmlDocument xmlfile;
            // The catalogue is loaded once per call and the same document is passed to every
            // stuffitCableTrays call below.
            Openxmlfile(out xmlfile);
            string CouplingType = "";
            int DivNum;
            bool popupFlag = true;
            // Family documents are rejected before any element is read, so nothing in the batch is
            // changed.
            if (doc.IsFamilyDocument)
            {
                ExtCmd4.ErrorMsg("This command can only be used in a project, not in a family file.");
                return;
            }
            // The coupling type selects which pair of catalogue fields sets the coupling counts in
            // stuffitCableTrays; when the setting is null, "MCQC" is stored and used.
            string setType = RevitAddinJalvizo.Properties.Settings.Default.Type.ToString();
            if (setType != null) { CouplingType = setType; } else
            {
                RevitAddinJalvizo.Properties.Settings.Default.Type = "MCQC";
                CouplingType = "MCQC";
            }
            string setDivNum = RevitAddinJalvizo.Properties.Settings.Default.DivNum.ToString();
            // Convert.ToInt16 throws a FormatException if the stored setting is not a whole
            // number, which stops Execute before any element is processed.
            if (setDivNum != null) { DivNum = Convert.ToInt16(setDivNum); } else
            {
                RevitAddinJalvizo.Properties.Settings.Default.DivNum = "0";
                DivNum = 0;
            }
            #region Read Inifile
            string strAppPath = "";
            strAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            // Same prefix removal as in Openxmlfile, but only a leading "file:\" is cut off here.
            if (strAppPath.StartsWith("file:\\"))
            {
                strAppPath = strAppPath.Substring("file:\\".Length);
            }
            // Of the values read from this file, only WarningBubble is used in this method.
            Inifile ini = new Inifile(strAppPath + "\\Resources\\Settings.ini");

            string UseSRad = ini.IniReadValue("Settings", "UseSRadP");
            string SRadP = ini.IniReadValue("Settings", "SRadP");
            string SRadMin = ini.IniReadValue("Settings", "SRadMin");
            string UseLookup = ini.IniReadValue("Settings", "UseLookup");
            string ForceRad = ini.IniReadValue("Settings", "ForceRad");
            string WarningBubble = ini.IniReadValue("Settings", "WarningBubble");
            #endregion
            string returnstr = "";

            // A single call to GetAddedElementIds() on the UpdaterData object returns all of the 
            // elements that were newly created
            ICollection<ElementId> addedIds = data.GetAddedElementIds();
            // Iterate through each of the newly created elements to adjust.
            foreach (ElementId id in addedIds)
            {
                // The return value tells the outcome. "false" means the size is non-standard or
                // the project defaults are missing. "MCG" means an MCG tray with a non-standard
                // size. "true" means the required families could not be loaded. An empty string
                // means a catalogue size was found, or the element is not a Jalvizo tray.
                returnstr = stuffitCableTrays(id, doc, xmlfile, CouplingType, DivNum);
                // A "true" result, meaning families could not be loaded, has no branch here and
                // shows no bubble, because stuffitCableTrays has already shown its own error
                // message.
                if (returnstr == "false")
                {
                    // The comparison is exact and case-sensitive, so any other text in the ini
                    // file, including "True", turns the bubbles off.
                    if (WarningBubble == "true")
                    {
                        int left = MyVars1.singleton.lef;
                        int right = MyVars1.singleton.rig;
                        int top = MyVars1.singleton.top;
                        int bot = MyVars1.singleton.bot;
                        // Converts the stored left, right, top and bottom edges into the x, y,
                        // width, height form that Rectangle takes. For example, lef 100, rig 500,
                        // top 50 and bot 250 give Rectangle(100, 50, 400, 200).
                        System.Drawing.Rectangle rec = new System.Drawing.Rectangle(left, top, right - left, bot - top);
                        // The NotificationDuration.Long setting keeps this message up longer than
                        // the MCG message below, which uses Medium.
                        NotifyBox.Show("Jalvizo Warning", "Fitting is not a Jalvizo Standard.\nStandard Height - 30 55 75 106\nStandard Widths - 50 100 150 200\n" + "\t\t300 400 450 " + "\n" + "\t\t500 600", NotificationIcon.Warning, NotificationDuration.Long, rec);
                    }
                }
                else if (returnstr == "MCG")
                {
                    // Same bounds calculation as above. This branch is reached only when the size
                    // is missing from the catalogue and the element name contains "MCG".
                    if (WarningBubble == "true")
                    {
                        int left = MyVars1.singleton.lef;
                        int right = MyVars1.singleton.rig;
                        int top = MyVars1.singleton.top;
                        int bot = MyVars1.singleton.bot;
                        System.Drawing.Rectangle rec = new System.Drawing.Rectangle(left, top, right - left, bot - top);
                        NotifyBox.Show("Jalvizo Warning", "Fitting is not a MCG Jalvizo Standard of\n60x60, 60x100,\n60x150, 60x200.", NotificationIcon.Warning, NotificationDuration.Medium, rec);
                    }
                }
            }

            // A single call to GetDeletedElementIds() on the UpdaterData object returns all of the 
            // elements that were newly deleted. 
            ICollection<ElementId> delIds = data.GetDeletedElementIds();
            // Iterate through each of the deleted elements and remove their clips
            foreach (ElementId id in delIds)
            {
                // Deleted elements no longer exist in the document, so only their id is passed on
                // for accessory removal.
                ElementUpdater2MWT.deleteclips(id, doc);
            }

            // A single call to GetModifiedElementIds() on the UpdaterData object returns all of the 
            // elements that were modified
            ICollection<ElementId> modIds = data.GetModifiedElementIds();
            // Iterate through each of the modified elements to adjust.
            foreach (ElementId id in modIds)
            {
                // Modified elements go through the same update as added ones, but their results
                // raise no warning bubbles.
                returnstr = stuffitCableTrays(id, doc, xmlfile, CouplingType, DivNum);
                if (returnstr == "false")
                {
                    popupFlag = false;
                }
            }
            // garbage collection
            xmlfile = null;
            // Forces a full collection and waits for finalizers before Execute returns.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

        }

        /// <summary>
        /// Returns the same text as GetUpdaterName.
        /// </summary>
        public string GetAdditionalInformation()
        {
            return "ElementUpdater1MWT";
        }

        public ChangePriority GetChangePriority()
        {
            // The Views priority tells Revit where in its order of updaters this one runs.
            return ChangePriority.Views;
        }

        public UpdaterId GetUpdaterId()
        {
            // Returns the id built in the constructor; it must match the id used when the updater
            // is registered.
            return mUpdaterId;
        }

        public string GetUpdaterName()
        {
            return "ElementUpdater1MWT";
        }

        /// <summary>
        /// Finds the TRAY element whose name attribute equals size, then reads the text of its
        /// child elements strictly by position: children 1 to 8 go to p1 to p8 and children 9 to 15
        /// to t1 to t7. The result travels only through the out parameters, and the return value is
        /// always null. Each TRAY that has children needs at least fifteen, each with a text node,
        /// in that order. With fewer, the NextSibling chain reaches null and throws a
        /// NullReferenceException.
        /// </summary>
        public static string readxmltray(string size, XmlDocument xmlfile, out string p1, out string p2, out string p3, out string p4, out string p5, out string p6, out string p7, out string p8, out bool found,
            out string t1, out string t2, out string t3, out string t4, out string t5, out string t6, out string t7)
        {
            // Every output is reset to an empty string first, so a size that is not found leaves
            // all fields empty.
            p1 = "";
            p2 = "";
            p3 = "";
            p4 = "";
            p5 = "";
            p6 = "";
            p7 = "";
            p6 = "";
            p8 = "";
            found = false;
            t1 = "";
            t2 = "";
            t3 = "";
            t4 = "";
            t5 = "";
            t6 = "";
            t7 = "";

            // The leading "//" searches the whole document for Products/TRAYS/TRAY, and the name
            // must match size exactly. For example, Height "55 mm" and Width "100 mm" give size
            // "55 mmx100 mm", so the attribute must hold that text, unit suffixes included.
            XmlNode node = xmlfile.DocumentElement.SelectSingleNode("//Products/TRAYS/TRAY[@name='" + size + "']");
            if (node != null)
            {
                found = true;
                // A matching TRAY with no child elements still sets found to true, but every
                // output stays empty.
                if (node.FirstChild != null)
                {
                    XmlNode xn = node.FirstChild;
                    // FirstChild of each field element is its text node, so an empty element such
                    // as <X/> has no FirstChild and throws here.
                    p1 = xn.FirstChild.Value;
                    XmlNode xn2 = xn.NextSibling;
                    p2 = xn2.FirstChild.Value;
                    XmlNode xn3 = xn2.NextSibling;
                    p3 = xn3.FirstChild.Value;
                    XmlNode xn4 = xn3.NextSibling;
                    p4 = xn4.FirstChild.Value;
                    XmlNode xn5 = xn4.NextSibling;
                    p5 = xn5.FirstChild.Value;
                    XmlNode xn6 = xn5.NextSibling;
                    p6 = xn6.FirstChild.Value;
                    XmlNode xn7 = xn6.NextSibling;
                    p7 = xn7.FirstChild.Value;
                    XmlNode xn8 = xn7.NextSibling;
                    p8 = xn8.FirstChild.Value;
                    XmlNode xn9 = xn8.NextSibling;
                    t1 = xn9.FirstChild.Value;
                    XmlNode xn10 = xn9.NextSibling;
                    t2 = xn10.FirstChild.Value;
                    XmlNode xn11 = xn10.NextSibling;
                    t3 = xn11.FirstChild.Value;
                    XmlNode xn12 = xn11.NextSibling;
                    t4 = xn12.FirstChild.Value;
                    XmlNode xn13 = xn12.NextSibling;
                    t5 = xn13.FirstChild.Value;
                    XmlNode xn14 = xn13.NextSibling;
                    t6 = xn14.FirstChild.Value;
                    XmlNode xn15 = xn14.NextSibling;
                    t7 = xn15.FirstChild.Value;
                }
            }
            else
            {
                found = false;
            }
            // Setting the parameters to null only clears this method's local references; the
            // caller's XmlDocument stays loaded.
            node = null;
            xmlfile = null;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            return null;
        }

        /// <summary>
        /// Reads the tray's measured size, looks it up in the catalogue and brings the tray's
        /// parameters into line with the result. When the size is found, catalogue values are
        /// written and accessories are re-added. When it is not, the fields are reset to
        /// placeholders and accessories are only removed. Any exception from a parameter read or
        /// write is shown in a message box and then rethrown, which stops the whole Execute call.
        /// </summary>
        public static string stuffitCableTrays(ElementId id, Document doc, XmlDocument xmlfile, string CouplingType, int DivNum)
        {
            string p1 = "";
            string p2 = "";
            string p3 = "";
            string p4 = "";
            string p5 = "";
            string p6 = "";
            string p7 = "";
            string p8 = "";
            string t1 = "";
            string t2 = "";
            string t3 = "";
            string t4 = "";
            string t5 = "";
            string t6 = "";
            string t7 = "";
            bool found = false;
            string family = "";
            string strAppPath = "";
            // Same prefix removal as in Execute, so the ini path resolves beside the add-in
            // assembly.
            strAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (strAppPath.StartsWith("file:\\"))
            {
                strAppPath = strAppPath.Substring("file:\\".Length);
            }
            // Get the element and make sure it is a Jalvizo family
            Element e = doc.GetElement(id);
            // This filter decides which elements are trays. Only elements whose writable "Family
            // and Type" text contains "Jalvizo" are processed. All other elements return an empty
            // string and are left unchanged.
            Parameter FT = e.LookupParameter("Family and Type");
            if (FT != null)
            {
                if (!FT.IsReadOnly)
                {
                    string Comp = FT.AsValueString();
                    if (Comp.Contains("Jalvizo"))
                    {
                        // Check the standards are loaded as params
                        BindingMap BM = doc.ParameterBindings;
                        // A binding for the shared parameter "Code No" is taken as the sign that
                        // the project's defaults have been transferred; without it, the method
                        // returns "false".
                        if (ExtCmd4.GetBinding(BM, "Code No") != null)
                        {
                            // When CheckDependants reports false, the method returns "true" before
                            // reading or writing anything on the element.
                            if (ExtCmd4.CheckDependants(doc))
                            {

                                #region Read Inifile
                                Inifile ini = new Inifile(strAppPath + "\\Resources\\Settings.ini");

                                string UseSRad = ini.IniReadValue("Settings", "UseSRadP");
                                string SRadP = ini.IniReadValue("Settings", "SRadP");
                                string SRadMin = ini.IniReadValue("Settings", "SRadMin");
                                string UseLookup = ini.IniReadValue("Settings", "UseLookup");
                                string ForceRad = ini.IniReadValue("Settings", "ForceRad");
                                string WarningBubble = ini.IniReadValue("Settings", "WarningBubble");
                                #endregion

                                // Both parameters must exist on any element that passes the filter
                                // above, because AsValueString is called on the lookup result
                                // without a null check.
                                string Width = e.LookupParameter("Width").AsValueString();
                                string Height = e.LookupParameter("Height").AsValueString();
                                // The key is built from display strings, so it depends on the
                                // project's length units. With millimetre display, Height "75 mm"
                                // and Width "200 mm" give "75 mmx200 mm".
                                string newsize = Height + "x" + Width;
                                double Length = 0;
                                double fullsize = 0;

                                readxmltray(newsize, xmlfile, out p1, out p2, out p3, out p4, out p5, out p6, out p7, out p8, out found, out t1, out t2, out t3, out t4, out t5, out t6, out t7);

                                // found is true only when a matching TRAY node exists; its field
                                // values may still be empty.
                                if (found)
                                {
                                    // Modify the parameters as needed
                                    fullsize = Convert.ToDouble(p4);
                                    Parameter paramLength = e.LookupParameter("Length");
                                    if (paramLength != null && paramLength.HasValue)
                                    {
                                        try
                                        {
                                            // Length comes from the parameter's display text, so
                                            // the parse succeeds only when that text is a plain
                                            // number. Otherwise the message is shown and the
                                            // exception rethrown. A missing or valueless Length
                                            // parameter leaves Length at 0.
                                            Length = Convert.ToDouble(paramLength.AsValueString());
                                        }
                                        catch (Exception ex)
                                        {
                                            System.Windows.MessageBox.Show(ex.Message);
                                            throw ex;
                                        }
                                    }
                                    else
                                    {
                                        Length = 0;
                                    }
                                    // Cable Tray FCS
                                    Parameter tray1 = e.LookupParameter("Code No");
                                    // Each parameter is written only when its current value
                                    // differs from the target, so unchanged values cause no write.
                                    // Missing and read-only parameters are skipped without error.
                                    if (tray1 != null && !tray1.IsReadOnly)
                                    {
                                        if (tray1.AsString() != p1)
                                        {
                                            try
                                            {
                                                // Set with a string requires a text parameter; any
                                                // exception from Set is shown in a message box and
                                                // then rethrown.
                                                tray1.Set(p1);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray2 = e.LookupParameter("Longitudinal Wire Quantity");
                                    if (tray2 != null && !tray2.IsReadOnly)
                                    {
                                        if (tray2.AsString() != p2)
                                        {
                                            try
                                            {
                                                tray2.Set(p2);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray3 = e.LookupParameter("Longitudinal Wire Diameter");
                                    if (tray3 != null && !tray3.IsReadOnly)
                                    {
                                        if (tray3.AsString() != p3)
                                        {
                                            try
                                            {
                                                tray3.Set(p3);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter trayL = e.LookupParameter("Cable Tray Length");
                                    if (trayL != null && !trayL.IsReadOnly)
                                    {
                                        // Here paramLength is the tray's "Length" parameter. The "
                                        // mm" suffix makes SetValueString read the number as
                                        // millimetres, whatever the project units are.
                                        if (trayL.AsValueString() != paramLength.AsValueString())
                                        {
                                            try
                                            {
                                                trayL.SetValueString(paramLength.AsValueString() + " mm");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray4 = e.LookupParameter("Lateral Wire Quantity");
                                    if (tray4 != null && !tray4.IsReadOnly)
                                    {
                                        // Lateral Wire Quantity takes the fifth field, p5, because
                                        // p4 is used only for fullsize. The numbering of the tray
                                        // variables and the p fields is off by one from here
                                        // through tray7.
                                        if (tray4.AsString() != p5)
                                        {
                                            try
                                            {
                                                tray4.Set(p5);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray5 = e.LookupParameter("Lateral Wire Diameter");
                                    if (tray5 != null && !tray5.IsReadOnly)
                                    {
                                        if (tray5.AsString() != p6)
                                        {
                                            try
                                            {
                                                tray5.Set(p6);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray6 = e.LookupParameter("Tray Weight");
                                    if (tray6 != null && !tray6.IsReadOnly)
                                    {
                                        // Tray Weight is compared and written as display text, so
                                        // p7 must be in a form SetValueString can parse under the
                                        // project's units.
                                        if (tray6.AsValueString() != p7)
                                        {
                                            try
                                            {
                                                tray6.SetValueString(p7);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray7 = e.LookupParameter("Lateral Wire Length");
                                    if (tray7 != null && !tray7.IsReadOnly)
                                    {
                                        if (tray7.AsString() != p8)
                                        {
                                            try
                                            {
                                                tray7.Set(p8);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray8 = e.LookupParameter("Tray Size");
                                    if (tray8 != null && !tray8.IsReadOnly)
                                    {
                                        if (tray8.AsString() != newsize)
                                        {
                                            try
                                            {
                                                // Tray Size records the key built above, so it holds
                                                // the display-formatted height and width text.
                                                tray8.Set(newsize);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray9 = e.LookupParameter("Coupler Type");
                                    if (tray9 != null && !tray9.IsReadOnly)
                                    {
                                        if (tray9.AsString() != CouplingType)
                                        {
                                            try
                                            {
                                                // Stores the coupling type from the user settings,
                                                // the same value that picks the coupling branch
                                                // below.
                                                tray9.Set(CouplingType);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray10 = e.LookupParameter("Divider Quantity");
                                    if (tray10 != null && !tray10.IsReadOnly)
                                    {
                                        if (tray10.AsString() != DivNum.ToString())
                                        {
                                            try
                                            {
                                                // Set receives the int itself, so the parameter is
                                                // written as an integer, while the comparison above
                                                // is done on text.
                                                tray10.Set(DivNum);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    // Look to see if there are any accidental RWC families. If so, delete them.
                                    ElementUpdater2MWT.deleteclips(id, doc);
                                    // Add Accessories to Tray
                                    // Cable Divider
                                    string ACDiv = "";
                                    // Only these four exact display strings get a divider; any
                                    // other height, or a height shown in other units, leaves ACDiv
                                    // empty and no divider is added.
                                    if (Height == "30 mm")
                                    {
                                        ACDiv = "MCD30(A)";
                                    }
                                    else if (Height == "55 mm")
                                    {
                                        ACDiv = "MCD55(A)";
                                    }
                                    else if (Height == "75 mm")
                                    {
                                        ACDiv = "MCD75(A)";
                                    }
                                    else if (Height == "106 mm")
                                    {
                                        ACDiv = "MCD106(A)";
                                    }
                                    if (ACDiv != "")
                                    {
                                        // One set of dividers is added for each started 3000 mm
                                        // run. For example, with DivNum 2 and a length of 7000
                                        // mm, the count is 2 × ceil(7000/3000) = 2 × 3 = 6. A
                                        // length of 0 gives no dividers.
                                        int Divqty = Convert.ToInt32(DivNum * Math.Ceiling(Length / 3000));
                                        // The integer before "Tray" is 4 for dividers and 2 or 3
                                        // for the two coupling lines below; it is passed to
                                        // addclips as is.
                                        ElementUpdater2MWT.addclips(id, doc, ACDiv, Divqty, 4, "Tray");
                                    }
                                    // Coupling Type
                                    if (CouplingType == "MCQC")
                                    {
                                        // A field of "0" or "--" skips that coupling line; any
                                        // other value must parse as an integer, or int.Parse
                                        // throws a FormatException.
                                        if (t2 != "0" && t2 != "--")
                                        {
                                            // The coupling count is the number of whole catalogue
                                            // lengths in the run, times the per-length count from
                                            // the catalogue. For example, with Length 7000 and
                                            // fullsize 3000, floor(2.33) = 2, and t2 "2" gives 4
                                            // couplings. A run shorter than fullsize gives 0. A
                                            // fullsize of 0 makes the division infinite or NaN,
                                            // and Convert.ToInt32 throws an OverflowException.
                                            int QtyFrom2Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t2) * QtyFrom2Coupling, 2, "Tray");
                                        }
                                        if (t3 != "0" && t3 != "--")
                                        {
                                            int QtyFrom3Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t3) * QtyFrom3Coupling, 3, "Tray");
                                        }
                                    }
                                    else if (CouplingType == "MCSSC")
                                    {
                                        if (t4 != "0" && t4 != "--")
                                        {
                                            // Same calculation as for MCQC, using t4 for this
                                            // coupling line.
                                            int QtyFrom2Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t4) * QtyFrom2Coupling, 2, "Tray");
                                        }
                                        if (t5 != "0" && t5 != "--")
                                        {
                                            int QtyFrom3Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            // Same calculation, using t5 for this coupling line.
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t5) * QtyFrom3Coupling, 3, "Tray");
                                        }
                                    }
                                    else if (CouplingType == "MCCA")
                                    {
                                        if (t6 != "0" && t6 != "--")
                                        {
                                            // Same calculation, using t6 for this coupling line.
                                            int QtyFrom2Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t6) * QtyFrom2Coupling, 2, "Tray");
                                        }
                                        if (t7 != "0" && t7 != "--")
                                        {
                                            int QtyFrom3Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            // Same calculation, using t7 for this coupling line.
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t7) * QtyFrom3Coupling, 3, "Tray");
                                        }
                                    }
                                    else if (CouplingType == "MCFJC")
                                    {
                                        if (t1 != "0" && t1 != "--")
                                        {
                                            int QtyFrom2Coupling = Convert.ToInt32(Math.Floor(Length / fullsize));
                                            // MCFJC has only this single coupling line, counted
                                            // from t1.
                                            ElementUpdater2MWT.addclips(id, doc, CouplingType + "(A)", int.Parse(t1) * QtyFrom2Coupling, 2, "Tray");
                                        }
                                    }
                                }
                                else
                                {
                                    // The return value depends only on the element name: a name
                                    // containing "MCG" returns "MCG", and any other name returns
                                    // "false".
                                    if (e.Name.Contains("MCG"))
                                    {
                                        family = "MCG";
                                    }
                                    else
                                    {
                                        family = "false";
                                    }
                                    Parameter tray1 = e.LookupParameter("Code No");
                                    if (tray1 != null && !tray1.IsReadOnly)
                                    {
                                        // Code No is compared as display text but set as a string;
                                        // on a text parameter both forms give the same text.
                                        if (tray1.AsValueString() != "Unknown")
                                        {
                                            try
                                            {
                                                tray1.Set("Unknown");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray2 = e.LookupParameter("Longitudinal Wire Quantity");
                                    if (tray2 != null && !tray2.IsReadOnly)
                                    {
                                        if (tray2.AsString() != "")
                                        {
                                            try
                                            {
                                                tray2.Set("");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray3 = e.LookupParameter("Longitudinal Wire Diameter");
                                    if (tray3 != null && !tray3.IsReadOnly)
                                    {
                                        if (tray3.AsString() != "")
                                        {
                                            try
                                            {
                                                tray3.Set("");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter trayL = e.LookupParameter("Cable Tray Length");
                                    if (trayL != null && !trayL.IsReadOnly)
                                    {
                                        // The reset uses SetValueString with an explicit "mm"
                                        // suffix, so zero is written regardless of the project
                                        // units.
                                        if (trayL.AsValueString() != "0 mm")
                                        {
                                            try
                                            {
                                                trayL.SetValueString("0 mm");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray4 = e.LookupParameter("Lateral Wire Quantity");
                                    if (tray4 != null && !tray4.IsReadOnly)
                                    {
                                        if (tray4.AsString() != "")
                                        {
                                            try
                                            {
                                                tray4.Set("");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray5 = e.LookupParameter("Lateral Wire Diameter");
                                    if (tray5 != null && !tray5.IsReadOnly)
                                    {
                                        if (tray5.AsString() != "")
                                        {
                                            try
                                            {
                                                tray5.Set("");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray6 = e.LookupParameter("Tray Weight");
                                    if (tray6 != null && !tray6.IsReadOnly)
                                    {
                                        if (tray6.AsValueString() != "0")
                                        {
                                            try
                                            {
                                                // The weight is zeroed through its display form,
                                                // which SetValueString parses under the project's
                                                // units.
                                                tray6.SetValueString("0");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray7 = e.LookupParameter("Lateral Wire Length");
                                    if (tray7 != null && !tray7.IsReadOnly)
                                    {
                                        if (tray7.AsString() != "")
                                        {
                                            try
                                            {
                                                tray7.Set("");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray8 = e.LookupParameter("Tray Size");
                                    if (tray8 != null && !tray8.IsReadOnly)
                                    {
                                        if (tray8.AsString() != newsize)
                                        {
                                            try
                                            {
                                                // Tray Size still records the measured size, even
                                                // though it has no catalogue entry.
                                                tray8.Set(newsize);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray9 = e.LookupParameter("Coupler Type");
                                    if (tray9 != null && !tray9.IsReadOnly)
                                    {
                                        if (tray9.AsString() != "")
                                        {
                                            try
                                            {
                                                tray9.Set("");
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    Parameter tray10 = e.LookupParameter("Divider Quantity");
                                    if (tray10 != null && !tray10.IsReadOnly)
                                    {
                                        if (tray10.AsValueString() != "0")
                                        {
                                            try
                                            {
                                                // The divider count is reset to 0 here, even when
                                                // the user setting asks for more.
                                                tray10.Set(0);
                                            }
                                            catch (Exception ex)
                                            {
                                                System.Windows.MessageBox.Show(ex.Message);
                                                throw ex;
                                            }
                                        }
                                    }
                                    // Look to see if there are any accidental RWC families. If so, delete them.
                                    ElementUpdater2MWT.deleteclips(id, doc);

                                }
                            }
                            else
                            {
                                ExtCmd4.ErrorMsg("Error - Required families cannot be loaded.");
                                // Stops processing this element; Execute shows no bubble for this
                                // result, so the only notice is the error message above.
                                return "true";
                            }
                        }
                        else
                        {
                            ExtCmd4.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                            // Returns the same value as an unknown size, so an added element in a
                            // project without the defaults also gets the non-standard-size warning
                            // bubble, after this error message.
                            return "false";
                        }
                    }
                }
            }
            // family stays empty when the element was not processed by the filter or when a
            // catalogue size was found, and holds "MCG" or "false" only after a failed lookup.
            return family;
        }
    }
}
