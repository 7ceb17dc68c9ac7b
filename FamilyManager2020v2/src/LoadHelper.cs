/*
 * Loads a family type into the active Revit document. IsRevitFamilyLoaded looks for the family
 * named in MyVars1.singleton.FamilyName. LoadInActiveDocuemnt then gathers its type names from a
 * .txt type catalog, a .fm cache or the family itself, and lets the user pick one through
 * DialogTest when there are several. It then reuses the matching symbol or loads it from
 * lfInfo.Path, storing its id in MyVars1.singleton.Symb when needPrompt is set.
 * LoadedFamilyDropHandler turns a dropped ElementId into a placement request, and LocalForms holds
 * the DialogTest form.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using FamilyManager2020v2.Properties;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

using System.Windows.Forms;
using System.Windows.Media;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Cursor = System.Windows.Forms.Cursor;
using Document = Autodesk.Revit.DB.Document;
using ElementType = Autodesk.Revit.DB.ElementType;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using TextBox = Autodesk.Revit.UI.TextBox;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Windows.Controls;

namespace FamilyManager2020v2
{
    /// <summary>
    /// Manual transaction mode matches the methods below, which start, commit and roll back their
    /// own Transaction objects.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LoadHelper
    {
        /// <summary>
        /// Holds no state; the loading members are static and the helpers are nested classes.
        /// </summary>
        public LoadHelper()
        { }



        /// <summary>
        /// Returns the first Family in the active document whose Name equals
        /// MyVars1.singleton.FamilyName, or null when none matches.
        /// </summary>
        public static Family IsRevitFamilyLoaded(UIApplication uiApp)
        {
            IEnumerator<Element> enumerator = null;
            Family family = null;
            Family loadedFamily = null;
            var found = false;
            var activeDocument = uiApp.ActiveUIDocument.Document;
            try
            {
                var transaction = new Transaction(activeDocument, "Family Browser Insert");
                var collector = new FilteredElementCollector(activeDocument);
                using (var families = collector.OfClass(typeof(Family)))
                {
                    enumerator = families.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        family = (Family)enumerator.Current;
                        // Passing false to CompareString selects a binary comparison, so "Door"
                        // and "door" do not match.
                        if (Operators.CompareString(family.Name, MyVars1.singleton.FamilyName, false) == 0)
                        {
                            loadedFamily = family;
                            found = true;
                            break;
                        }
                    }
                }
            }
            catch
            { }
            // Any exception during the scan is swallowed, and the caller gets null, just as if no
            // family matched.
            return loadedFamily;
        }


        /// <summary>
        /// Returns true on every path that ends normally; success is shown through lfInfo.Types and
        /// MyVars1.singleton.Symb, not the return value.
        /// </summary>
        public static bool LoadInActiveDocuemnt(UIApplication uiApp, LoaderFileInfo lfInfo, bool needPrompt, bool silence)
        {
            var typeName = string.Empty;
            ElementId symID = null;
            var typeNames = new List<string>();

            // A non-null family selects the update branch, and null selects the branch that loads
            // a new family.
            var loadedFamily = IsRevitFamilyLoaded(uiApp);
            
            var familyFile = MyVars1.singleton.FamilyFile;
            // The .txt file is a type catalog kept next to the family file under the same name;
            // the .fm file is the plain list this method writes as a cache.
            var filepathIndex = MyVars1.singleton.FamilyPath + "\\" + MyVars1.singleton.FamilyName + ".txt";
            var filepathIndexFm = MyVars1.singleton.FamilyPath + "\\" + MyVars1.singleton.FamilyName + ".fm";

            if (loadedFamily != null)// update existing family loaded in project
            {
                if (System.IO.File.Exists(filepathIndex))
                {
                    try
                    {
                        // Only the catalog's first character is read as the field separator. A
                        // header starting with a comma makes every later line split on commas.
                        var streamReader = System.IO.File.OpenText(filepathIndex);
                        string separator = streamReader.ReadLine();
                        streamReader.Close();

                        // An empty or missing first line gives an empty separator. Strings.Split
                        // then returns the whole line as one field, so each line becomes one type
                        // name.
                        separator = Strings.Left(separator, 1);


                        var lines = new List<string>(System.IO.File.ReadAllLines(filepathIndex));
                        var lastIndex = checked(lines.Count - 1);
                        // Index 0 is the header, so type rows start at 1. With only a header,
                        // lastIndex is 0 and no names are added.
                        for (var index = 1; index <= lastIndex; ++index)
                        {
                            var fields = Strings.Split(lines[index], separator, -1, CompareMethod.Binary);

                            // The first field is the type name. Tabs are removed and doubled
                            // quotes collapsed, so 12"" x 24"" becomes 12" x 24".
                            fields[0] = fields[0].Replace("\t", "");
                            fields[0] = fields[0].Replace("\"\"", "\"");
                            typeName = fields[0];
                            typeNames.Add(typeName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is recorded and cleared at once; names already added before
                        // it stay in typeNames.
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }
                }
                else if (System.IO.File.Exists(filepathIndexFm))
                {
                    try
                    {
                        // Each line of the cache, including any blank one, becomes one type name
                        // as written.
                        string[] lines = System.IO.File.ReadAllLines(filepathIndexFm);
                        foreach (string line in lines)
                        {
                            typeNames.Add(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }
                }
                else
                {
                    // Without a catalog or cache, the names come from the symbols already in the
                    // loaded family.
                    var application = MyVars1.singleton.UIAPP;
                    var activeUIDocument = application.ActiveUIDocument.Application.ActiveUIDocument;
                    var document = application.ActiveUIDocument.Document;
                    var transaction = new Transaction(document, "FakeLoading");
                    transaction.Start();
                    var familySymbolIds = loadedFamily.GetFamilySymbolIds();
                    foreach (var id in familySymbolIds)
                    {
                        var element = document.GetElement(id) as FamilySymbol;
                        typeName = element.Name;
                        symID = element.Id;
                        typeNames.Add(typeName);
                    }
                    // Rolling back leaves the document as it was before the transaction started.
                    transaction.RollBack();
                }
                lfInfo.Types = typeNames;
                lfInfo.HasCatalog = true;
                lfInfo.AllTypes = false;
                // Callers and the dialog read the same list through lfInfo.Types and
                // MyVars1.singleton.Types.
                MyVars1.singleton.Types = typeNames;
                // With several types, the dialog picks one and returns its name through
                // MyVars1.singleton.name. With one type, that name is used. With none, no type is
                // chosen and nothing is loaded.
                if (MyVars1.singleton.Types.Count > 1)
                {
                    var localForms = new LocalForms(uiApp);
                    localForms.CreateForm("DialogTest");
                    var showDialog = true;
                    // Each time the dialog closes with a non-empty CommandToLaunch, that command
                    // runs and the dialog opens again. An empty CommandToLaunch ends the loop.
                    while (showDialog)
                    {
                        if (localForms.DialogTestForm == null)
                            localForms.DialogTestForm = new DialogTest(uiApp);
                        //To make sure the dialog opens just under the command.
                        localForms.DialogTestForm.Location = MyVars1.singleton.mPoint;
                        localForms.DialogTestForm.ShowDialog();
                        var commandToLaunch = localForms.DialogTestForm.CommandToLaunch;
                        if (commandToLaunch == "")
                        {
                            showDialog = false;
                        }
                        else
                        {
                            localForms.DialogTestForm.LaunchCommand();
                        }
                    }
                    typeName = MyVars1.singleton.name;
                }
                else
                {
                    // With exactly one type this is that type; with none, typeName becomes null.
                    typeName = typeNames.FirstOrDefault();
                }
                if (lfInfo == null)
                {
                    return true;
                }
                // Passed as the IFamilyLoadOptions that Revit consults while loading a symbol from
                // the family file.
                var silentLoadOption = new familyloadoptions();
                var uiDocument = uiApp.ActiveUIDocument;
                var doc = uiApp.ActiveUIDocument.Document;
                // No further work happens when the list is empty: nothing is loaded and Symb is
                // left unchanged.
                if (lfInfo.Types != null && lfInfo.Types.Count > 0)
                {
                    var transaction1 = new Transaction(doc, "LoadFamily");
                    transaction1.Start();
                    FamilySymbol newSym = null;
                    if (loadedFamily != null)
                    {
                        var stringSet = new HashSet<string>();
                        foreach (var type in lfInfo.Types)
                            stringSet.Add(type);
                        var elementIdList = new List<ElementId>();
                        // FamilySymbolFilter limits the collector to the types that already belong
                        // to the loaded family.
                        var filteredElementCollector = new FilteredElementCollector(doc).WherePasses(new FamilySymbolFilter(loadedFamily.Id));
                        foreach (var element in filteredElementCollector.ToElements())
                        {
                            // A symbol is reused only if its name is in the list and equals the
                            // chosen typeName. The continue keeps the first match if several share
                            // that name.
                            if (stringSet.Contains(element.Name) && element.Name == typeName)
                            {
                                if (newSym != null)
                                    continue;
                                newSym = element as FamilySymbol;
                            }
                            else
                                elementIdList.Add(element.Id);
                        }
                    }
                    transaction1.Commit();
                    transaction1.Dispose();
                    // The non-short-circuit & evaluates both operands. A matching symbol is only
                    // reused when needPrompt is true; otherwise the else path still calls
                    // LoadFamilySymbol for typeName.
                    if (newSym != null & needPrompt)
                    {
                        try
                        {
                            MyVars1.singleton.Symb = newSym.Id;
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        FamilySymbol typeOut = null;
                        using (var transaction2 = new Transaction(doc, "LoadFamily2"))
                        {
                            transaction2.Start();
                            // Loads the single chosen type from the file at lfInfo.Path, inside
                            // its own committed transaction.
                            doc.LoadFamilySymbol(lfInfo.Path, typeName, silentLoadOption, out typeOut);
                            transaction2.Commit();
                        }
                        if (typeOut != null & needPrompt)
                        {
                            // Symb is set only when Revit returned a symbol and a prompt was
                            // requested.
                            MyVars1.singleton.Symb = typeOut.Id;
                        }
                    }
                }
            }
            else // load new type manager
            {
                // Reads type names in the same way as the update branch: the catalog first, then
                // the .fm cache, then the family itself.
                if (System.IO.File.Exists(filepathIndex))
                {
                    try
                    {
                        var streamReader = System.IO.File.OpenText(filepathIndex);
                        string separator = streamReader.ReadLine();
                        streamReader.Close();

                        separator = Strings.Left(separator, 1);


                        var lines = new List<string>(System.IO.File.ReadAllLines(filepathIndex));
                        var lastIndex = checked(lines.Count - 1);
                        for (var index = 1; index <= lastIndex; ++index)
                        {
                            var fields = Strings.Split(lines[index], separator, -1, CompareMethod.Binary);

                            fields[0] = fields[0].Replace("\t", "");
                            fields[0] = fields[0].Replace("\"\"", "\"");
                            typeName = fields[0];
                            typeNames.Add(typeName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }
                }
                else if (System.IO.File.Exists(filepathIndexFm))
                {
                    try
                    {
                        string[] lines = System.IO.File.ReadAllLines(filepathIndexFm);
                        foreach (string line in lines)
                        {
                            typeNames.Add(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }
                }
                else
                {
                    var application = MyVars1.singleton.UIAPP;
                    var activeUIDocument = application.ActiveUIDocument.Application.ActiveUIDocument;
                    var document = application.ActiveUIDocument.Document;
                    // The family file is loaded only to list its types. The rollback below removes
                    // it again, so nothing stays in the document.
                    var transaction = new Transaction(document, "FakeLoading");
                    transaction.Start();
                    Family family = null;
                    

                    // When LoadFamily returns false, no family comes back, and no names are added
                    // from this source.
                    if(document.LoadFamily(familyFile, new familyloadoptions(), out family))
                    {
                        var familySymbolIds = family.GetFamilySymbolIds();
                        foreach (var id in familySymbolIds)
                        {
                            var element = document.GetElement(id);
                            typeName = element.Name;
                            symID = id;
                            typeNames.Add(typeName);
                        }
                    }
                    transaction.RollBack();
                }
                lfInfo.Types = typeNames;
                lfInfo.HasCatalog = true;
                lfInfo.AllTypes = false;
                MyVars1.singleton.Types = typeNames;
                // The cache is written only when it does not already exist and types were found,
                // one type name per line. The next call then reads it instead of the catalog or
                // the family file. This code never rewrites an existing cache.
                if (!System.IO.File.Exists(filepathIndexFm) && typeNames.Count > 0)
                {
                    try
                    {
                        var streamWriter = new System.IO.StreamWriter(filepathIndexFm);
                        foreach (var line in typeNames)
                        {
                            streamWriter.WriteLine(line);
                        }
                        streamWriter.Close();
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }
                }       


                // The chosen type is picked in the same way as in the update branch: the dialog
                // when there are several types, otherwise the first name or null.
                if (MyVars1.singleton.Types.Count > 1)
                {
                    var localForms = new LocalForms(uiApp);
                    localForms.CreateForm("DialogTest");
                    var showDialog = true;
                    while (showDialog)
                    {
                        if (localForms.DialogTestForm == null)
                            localForms.DialogTestForm = new DialogTest(uiApp);
                        //To make sure the dialog opens just under the command.
                        localForms.DialogTestForm.Location = MyVars1.singleton.mPoint;
                        localForms.DialogTestForm.ShowDialog();
                        var commandToLaunch = localForms.DialogTestForm.CommandToLaunch;
                        if (commandToLaunch == "")
                        {
                            showDialog = false;
                        }
                        else
                        {
                            localForms.DialogTestForm.LaunchCommand();
                        }
                    }
                    typeName = MyVars1.singleton.name;
                }
                else
                {
                    typeName = typeNames.FirstOrDefault();
                }
                if (lfInfo == null)
                {
                    return true;
                }
                var silentLoadOption = new familyloadoptions();
                var uiDocument = uiApp.ActiveUIDocument;
                var doc = uiApp.ActiveUIDocument.Document;
                // In this branch, the transaction runs even with an empty list, but no name
                // matches, so it commits with nothing loaded.
                if (lfInfo.Types != null)
                {
                    FamilySymbol typeOut = null;
                    using (Transaction transaction1 = new Transaction(doc, "LoadFamily"))
                    {
                        transaction1.Start();
                        // LoadFamilySymbol runs once for each list entry equal to typeName. With a
                        // duplicate name, typeOut holds the result of the last call.
                        foreach (string type in lfInfo.Types)
                        {
                            if (typeName == type)
                            {
                                doc.LoadFamilySymbol(lfInfo.Path, type, silentLoadOption, out typeOut);
                            }
                        }
                        transaction1.Commit();
                    }
                    // As in the update branch, Symb is written only for a returned symbol when
                    // needPrompt is true.
                    if (typeOut != null & needPrompt)
                        MyVars1.singleton.Symb = typeOut.Id;
                }
            }

            return true;
        }


        /// <summary>
        /// Handles a drop by asking Revit to start placing the dropped family type in the active
        /// view.
        /// </summary>
        public class LoadedFamilyDropHandler : IControllableDropHandler, IDropHandler
        {

            /// <summary>
            /// Accepts every drop regardless of data or target view; Execute decides whether
            /// anything happens.
            /// </summary>
            public bool CanExecute(UIDocument document, object data, ElementId dropViewId)
            {
                return true;
            }

            /// <summary>
            /// data must be an ElementId. Any other object makes the cast throw, and the catch
            /// below shows the message.
            /// </summary>
            public void Execute(UIDocument document, object data)
            {
                try
                {
                    // Get Type Id
                    ElementId symID = (ElementId)data;

                    // Get Family Symbol using GetElement
                    FamilySymbol newSym = document.Document.GetElement(symID) as FamilySymbol;

                    // An id that is not a FamilySymbol, or a view that reports it cannot be
                    // printed, makes the drop do nothing.
                    if (newSym != null)
                    {
                        // Check Active View Can Be Printed
                        if (document.ActiveView.CanBePrinted == true)
                        {
                            // Set cursor back to same spot as ribbon button
                            Cursor.Position = MyVars1.singleton.mPoint;
                            // Family Type RPT
                            document.PostRequestForElementTypePlacement(newSym);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The true argument makes the prefix check ignore case. Exceptions with this
                    // message are dropped silently, and all others are shown to the user.
                    if (ex.Message.StartsWith("Unprocessed internal exception is caught.", true, CultureInfo.DefaultThreadCurrentCulture))
                    {
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }

        }

        /// <summary>
        /// Creates and holds the DialogTest form for one UIApplication, matching forms by name.
        /// </summary>
        public class LocalForms
        {
            public LocalForms(Autodesk.Revit.UI.UIApplication uiApp)
            {
                mUI = uiApp;
            }
            Autodesk.Revit.UI.ExternalCommandData mCommandData;  // reference to Revit UI
            Autodesk.Revit.UI.UIApplication mUI; // reference to Revit UIAPP; initialized when LocalForms is constructed
            public DialogTest DialogTestForm { get; set; }

            /// <summary>
            /// "DialogTest" is the only name handled; any other name leaves DialogTestForm
            /// unchanged.
            /// </summary>
            public void CreateForm(string nameForm)
            {
                if (nameForm == "DialogTest")
                {
                    DialogTestForm = new DialogTest(mUI);
                    return; 
                }
            }

            /// <summary>
            /// Adopts an existing form only if its Name is "DialogTest"; the cast assumes that such
            /// a form really is a DialogTest.
            /// </summary>
            public void AssignChildToLocalForm(System.Windows.Forms.Form childForm)
            {
                if (childForm.Name == "DialogTest")
                {
                    DialogTestForm = (DialogTest)childForm;
                    return;
                }
            }

            /// <summary>
            /// Runs the pending command of a form named "DialogTest"; forms with other names are
            /// ignored.
            /// </summary>
            public void LaunchDialogCommand(System.Windows.Forms.Form childForm)
            {
                if (childForm.Name == "DialogTest")
                {
                    DialogTest t = (DialogTest)childForm;
                    t.LaunchCommand();
                    return;
                }
            }
        }
    }
}
