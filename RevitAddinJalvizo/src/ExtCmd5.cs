/*
 * Exports two Revit schedules, the SWCT and the Parts enquiry schedules found by name, into an
 * Excel form copied from an .xlsx template with EPPlus. Execute reads the start cell and the line
 * capacity of the template's "Main" and "Continuation" sheets from their cells A50 and B50. It
 * then writes the SWCT rows, followed by the Parts rows, as one numbered list. The first lines
 * fill Main, and later lines go to copies of Continuation named "Continuation-0", "Continuation-1"
 * and so on, one per block. The workbook is saved as the project path plus ".xlsx", and the user
 * is offered to open it.
 */
#region Namespaces
using System;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Reflection;
using System.Text.RegularExpressions;

using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Diagnostics;

#endregion


namespace RevitAddinJalvizo
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ExtCmd5 : IExternalCommand
    {
        /// <summary>
        /// Null until Execute runs; the Cached properties throw if read before that.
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
            get { return CachedUiApp.ActiveUIDocument.Document; }
        }

        //Returns the first index past the last readable cell
        private int getRowColumnCount(ViewSchedule view, SectionType sectionType, bool countRows)
        {
            // Probes GetCellText from index 1, along column 1 when counting rows or along row 1
            // when counting columns, until Revit throws ArgumentException. For a section with rows
            // 0 to 5, indexes 1 to 5 succeed and 6 throws, so 6 is returned; the loops below use
            // it as an exclusive limit.
            int index = 1;

            while (true)
            {
                try
                {
                    if (countRows)
                        view.GetCellText(sectionType, index, 1);
                    else
                        view.GetCellText(sectionType, 1, index);

                    index++;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    return index;
                }
            }
        }
        public static string IncrementXLColumn(string Address)
        {
            // Splits the address into its upper-case letters and its digits, then moves one column
            // right: "C10" gives "D10" and "Z5" gives "AA5". An address without exactly those two
            // parts, such as "c10", gives null.
            MatchCollection mcol = Regex.Matches(Address, @"([A-Z]+)|(\d+)");
            if (2 != mcol.Count) { return null; }
            return incCol(mcol[0].Value) + mcol[1].Value;
        }

        private static string incCol(string col)
        {
            // An empty head means a carry ran past the leftmost letter, so a new "A" is added; for
            // example, "ZZ" becomes "AAA".
            if (col == "") { return "A"; }
            string sHead = col.Substring(0, col.Length - 1);
            char cTail = col[col.Length - 1];
            // Increments the last letter; a 'Z' becomes 'A' and carries into the head, so "AZ"
            // gives "BA".
            return (cTail == 'Z') ? incCol(sHead) + "A" : sHead + (++cTail);
        }

        public static bool IsInteger(double number)
        {
            // True when the value has no fractional part, such as 2.0 but not 0.25; it marks the
            // first line of each continuation block below.
            return number == Math.Truncate(number);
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
            UIDocument uidoc = a.ActiveUIDocument;
            Document _doc = CachedDoc;
            bool exported = false;
            String error = "";
            int rowCount = 0;
            int columnCount1 = 0;
            int rowCount2 = 0;
            int columnCount2 = 0;
            int rowIndex = -1; // Due To increment at start
            ExcelWorksheet ws = null;
            // Number of the current continuation copy; it is kept across both loops so the Parts
            // lines continue on the same sheet.
            int moveSheetIndex = 0;
            String currentColumnAlphabet = "";
            int currentFirstRow = 0;
            int currentRowIndex = 0;
            // contLines and mainLines are the line capacities read from B50 of Continuation and
            // Main; they stay 0 if those cells do not hold whole numbers.
            int contLines = 0;
            int mainLines = 0;

            //Ensure doc is a project document
            if (_doc.IsFamilyDocument)
            {
                ErrorMsg("This command can only be used in a project, not in a family file.");
                return Autodesk.Revit.UI.Result.Failed;
            }

            //Ensure doc is already saved
            if (_doc.PathName == "")
            {
                ErrorMsg("The Project must be saved before using this command.");
                return Autodesk.Revit.UI.Result.Failed;
            }

            try
            {
                Autodesk.Revit.DB.View currentView = uidoc.ActiveView;

                // The template is expected in the Resources folder beside the add-in assembly.
                // GetDirectoryName on the CodeBase URI leaves a "file:\" prefix, which the Replace
                // removes.
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                path += @"\Resources\Excel Enquiry Form REVIT.xlsx";
                path = path.Replace(@"file:\", "");

                if(!File.Exists(path))
                {
                    ErrorMsg("Quotation Template not found.");

                    return Autodesk.Revit.UI.Result.Failed;
                }

                Autodesk.Revit.DB.ViewSchedule swct_scheduleView = null;
                Autodesk.Revit.DB.ViewSchedule parts_scheduleView = null;

                FilteredElementCollector collectSchedule =
                    new FilteredElementCollector(_doc)
                    .OfClass(typeof(ViewSchedule));

                // Matched by exact name, and both schedules must exist; if two schedules share a
                // name, the later one in collector order is kept.
                foreach (ViewSchedule vs in collectSchedule)
                {
                    if(vs.Name == "Jalvizo Enquiry (SWCT)")
                    {
                        swct_scheduleView = vs;
                    }

                    if(vs.Name == "Jalvizo Enquiry (Parts)")
                    {
                        parts_scheduleView = vs;
                    }
                }                

                if (swct_scheduleView == null || parts_scheduleView == null)
                {
                    ErrorMsg("Enquiry Schedule - Not found.");
                    return Autodesk.Revit.UI.Result.Failed;
                }

                //Export SWCT Schedule
                uidoc.ActiveView = swct_scheduleView;

                // For example, "C:\Jobs\Tower.rvt" gives "C:\Jobs\Tower.rvt.xlsx", the same name
                // that ExtCmd6 opens.
                string filename = _doc.PathName + ".xlsx";

                FileInfo newFile = new FileInfo(filename);

                // An earlier export is deleted so each run starts from a fresh copy of the
                // template; the FileInfo is recreated so its Exists state is current.
                if (newFile.Exists)
                {
                    newFile.Delete();
                    newFile = new FileInfo(filename);
                }
                

                FileInfo templateFile = new FileInfo(path);

                SectionType sectionType = SectionType.Body;

                // Building the package from newFile and templateFile starts the workbook as a copy
                // of the template; nothing is written to disk until Save.
                using (ExcelPackage package = new ExcelPackage(newFile, templateFile))
                {
                    ExcelWorksheet mainWS = package.Workbook.Worksheets["Main"];
                    // Cells[50,1] is A50 and Cells[50,2] is B50. A50 holds the address of the
                    // first number cell, such as "B10", and B50 holds the number of lines the
                    // sheet takes. Convert.ToString turns an empty cell into "", which fails the
                    // check below.
                    string fromCell = Convert.ToString(mainWS.Cells[50,1].Value);
                    string fromCellValueRef = Convert.ToString(mainWS.Cells[50,2].Value);

                    ExcelWorksheet contWS = package.Workbook.Worksheets["Continuation"];
                    string toCell = Convert.ToString(contWS.Cells[50,1].Value);
                    string toCellValueRef = Convert.ToString(contWS.Cells[50,2].Value);


                    if (!fromCell.Equals("") && !toCell.Equals("") && !fromCellValueRef.Equals("") && !toCellValueRef.Equals(""))
                    {
                        exported = true;

                        int fromCellRow = 0;
                        int toCellRow = 0; 
                        // Only the first character is taken as the column, so the start address
                        // needs a single-letter column. "B10" gives column "B" and row 10, and a
                        // non-numeric remainder leaves the row at 0.
                        string fromColumAlphabet = fromCell.Substring(0, 1);
                        int parsed = 0;

                        if (Int32.TryParse(fromCell.Substring(1), out parsed))
                        {
                            fromCellRow = int.Parse(fromCell.Substring(1));
                        }

                        if(Int32.TryParse(fromCellValueRef.Substring(0), out parsed))
                        {
                            mainLines = int.Parse(fromCellValueRef.Substring(0));
                        }

                        string toColumAlphabet = toCell.Substring(0, 1);
                        if (Int32.TryParse(toCell.Substring(1), out parsed))
                        {
                            toCellRow = int.Parse(toCell.Substring(1));
                        }

                        if (Int32.TryParse(toCellValueRef.Substring(0), out parsed))
                        {
                            contLines = int.Parse(toCellValueRef.Substring(0));
                        }

                        

                        // These counts are exclusive limits. Body rows 0 and 1 are never exported,
                        // because both loops start at row 2.
                        rowCount = getRowColumnCount(swct_scheduleView, sectionType, true);
                        columnCount1 = getRowColumnCount(swct_scheduleView, sectionType, false);
                        rowCount2 = getRowColumnCount(parts_scheduleView, sectionType, true);
                        columnCount2 = getRowColumnCount(parts_scheduleView, sectionType, false);

                        bool initMain = false;
                        bool initCont = false;
                        for (int row = 2; row < rowCount; row++)
                        {
                            // rowIndex numbers lines across both schedules from 0. The written
                            // number is rowIndex + 1, and the sheet is chosen from rowIndex rather
                            // than from the schedule row.
                            rowIndex++;
                            if (rowIndex < mainLines)
                            {
                                if(!initMain)
                                {
                                    initMain = true;
                                    ws = package.Workbook.Worksheets["Main"];
                                }else{
                                    ws = package.Workbook.Worksheets["Main"];
                                }
                                currentColumnAlphabet = fromColumAlphabet;
                                currentFirstRow = fromCellRow;
                                // Here rowIndex equals row - 2, so this is rowIndex + fromCellRow;
                                // with start "B10", schedule row 2 goes to row 10 and row 3 to row
                                // 11.
                                currentRowIndex = row + currentFirstRow - 2;
                            }
                            else
                            {
                                // Lines past Main are split into blocks of contLines. Example:
                                // with Main holding 30 and continuation blocks of 40, line 70
                                // gives 1.0 and opens "Continuation-1".
                                double blockPos = ((double) (rowIndex - mainLines))/((double)contLines);

                                bool isInt = (IsInteger(blockPos));
                                
                                if (isInt)
                                {
                                    
                                    moveSheetIndex = Convert.ToInt32(blockPos);
                                    if (!initCont || package.Workbook.Worksheets["Continuation-" + moveSheetIndex] == null)
                                    {                                        
                                        initCont = true;
                                        ws = null;
                                        // A new copy of the Continuation sheet is made at the
                                        // first line of each block, even when every block is one
                                        // line; no second copy is made for the same block.
                                        ws = package.Workbook.Worksheets.Copy("Continuation", "Continuation-" + moveSheetIndex);
                                    }
                                }else{
                                    // Lines inside a block write to the sheet copied at the
                                    // block's first line. Clearing initCont lets the next block's
                                    // first line make its own copy.
                                    initCont = false;
                                    ws = package.Workbook.Worksheets["Continuation-"+ moveSheetIndex];

                                }

                                currentColumnAlphabet = toColumAlphabet;
                                currentFirstRow = toCellRow;
                                
                                // Places the line within its block. With 30 Main lines, blocks of
                                // 40 and start row 5, rowIndex 30 (schedule row 32) gives 32 - 30
                                // + 5 - 2 - 0 = 5, the first row of "Continuation-0"; rowIndex 70
                                // gives row 5 of "Continuation-1".
                                currentRowIndex = row - mainLines + currentFirstRow - 2 - (moveSheetIndex * contLines);
                            }

                            string currentIndex = currentColumnAlphabet + currentRowIndex;

                            // The line number goes in the start cell and the schedule columns
                            // follow to its right; with start "B10", B10 holds the number and C10,
                            // D10 hold the first two columns.
                            ws.Cells[currentIndex].Value = (rowIndex + 1).ToString();

                            for (int column = 0; column < columnCount1; column++)
                            {                                
                                // The address moves one cell right before each write, so schedule
                                // column 0 lands beside the number.
                                currentIndex = IncrementXLColumn(currentIndex);
                                try
                                {
                                    // A cell Revit cannot read throws ArgumentException, which
                                    // leaves that sheet cell blank and lets the row continue.
                                    string data = swct_scheduleView.GetCellText(sectionType, row, column);

                                    ws.Cells[currentIndex].Value = data;
                                }
                                catch (Autodesk.Revit.Exceptions.ArgumentException)
                                {

                                }

                            }


                        }

                        // Index of the last SWCT line, for example 34 after 35 lines; the Parts
                        // formula below uses it to continue the numbering.
                        int setMoveSheetIndexTo = rowIndex;

                        uidoc.ActiveView = parts_scheduleView;

                        // Parts rows extend the same list, so rowIndex, moveSheetIndex, initCont
                        // and ws carry over from the SWCT loop.
                        for (int row = 2; row < rowCount2; row++)
                        {



                            rowIndex++;
                            if (rowIndex < mainLines)
                            {
                                if (!initMain)
                                {
                                    initMain = true;
                                    ws = package.Workbook.Worksheets["Main"];
                                }
                                else
                                {
                                    ws = package.Workbook.Worksheets["Main"];
                                }
                                currentColumnAlphabet = fromColumAlphabet;
                                currentFirstRow = fromCellRow;
                                // Gives the same position as the SWCT loop, where row +
                                // fromCellRow - 2 equals rowIndex + fromCellRow; after 3 SWCT
                                // lines starting at row 10, the first Parts line goes to row 13.
                                currentRowIndex = rowIndex + currentFirstRow;
                            }
                            else
                            {
                                double blockPos = ((double)(rowIndex - mainLines)) / ((double)contLines);

                                bool isInt = (IsInteger(blockPos));

                                if (isInt)
                                {

                                    moveSheetIndex = Convert.ToInt32(blockPos);
                                    if (!initCont || package.Workbook.Worksheets["Continuation-" + moveSheetIndex] == null)
                                    {
                                        initCont = true;
                                        ws = null;
                                        ws = package.Workbook.Worksheets.Copy("Continuation", "Continuation-" + moveSheetIndex);
                                    }
                                }
                                else
                                {
                                    initCont = false;
                                    ws = package.Workbook.Worksheets["Continuation-" + moveSheetIndex];

                                }

                                currentColumnAlphabet = toColumAlphabet;
                                currentFirstRow = toCellRow;

                                // Here rowIndex = setMoveSheetIndexTo + row - 1, so this reduces
                                // to rowIndex - mainLines + toCellRow - moveSheetIndex *
                                // contLines, as in the SWCT loop. After 35 SWCT lines, with 30
                                // Main lines, blocks of 40 and start row 5, Parts row 2 has
                                // rowIndex 35 and goes to 1 + 34 + 2 - 30 + 5 - 2 - 0 = 10 on
                                // "Continuation-0".
                                currentRowIndex = 1 + setMoveSheetIndexTo + row - mainLines + currentFirstRow - 2 - (moveSheetIndex * contLines);
                            }

                            string currentIndex = currentColumnAlphabet + currentRowIndex;

                            ws.Cells[currentIndex].Value = (rowIndex + 1).ToString();

                            for (int column = 0; column < columnCount2; column++)
                            {
                                currentIndex = IncrementXLColumn(currentIndex);
                                try
                                {
                                    string data = parts_scheduleView.GetCellText(sectionType, row, column);

                                    ws.Cells[currentIndex].Value = data;
                                }
                                catch (Autodesk.Revit.Exceptions.ArgumentException)
                                {

                                }

                            }


                        }

                        package.Workbook.Worksheets.MoveToEnd("Continuation");
                        package.Save();
                    }else{
                        // When any of the four A50/B50 values is empty, nothing is exported; the
                        // package is still saved, and the file is deleted after the using block.
                        error = "Problem with Quotation Template";
                        exported = false;
                        package.Save();
                    }
                    
                }


                if(!exported)
                {
                    
                    // Removes the file saved without data, restores the view that was active
                    // before the export and shows the reason.
                    if(newFile.Exists)
                    {
                        newFile.Delete();
                    }
                    uidoc.ActiveView = currentView;
                    ErrorMsg(error);
                    return Autodesk.Revit.UI.Result.Failed;
                }

                // The schedules were made the active view during the export, so the user's earlier
                // view is restored.
                uidoc.ActiveView = currentView;

                if (exported)
                {

                    TaskDialog open_excel = new TaskDialog("Jalvizo Enquiry Excel Export");
                    open_excel.MainContent = "Enquiry Form '" + filename + "' Created.\nOpen it now ?";
                    TaskDialogCommonButtons buttons_open = (TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
                    open_excel.CommonButtons = buttons_open;

                    TaskDialogResult tdr_oe = open_excel.Show();
                    if (TaskDialogResult.Yes == tdr_oe)
                    {
                        // Process.Start with a file path opens it in the program associated with
                        // .xlsx files.
                        Process.Start(filename);
                    }
                }
                
                return Autodesk.Revit.UI.Result.Succeeded;
                
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from EPPlus or from the file deletion, returns
                // Failed with its full text in msg.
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
            // Shows a modal warning dialog with msg as its main instruction.
            TaskDialog mainDialog = new TaskDialog("Jalvizo Application Error");
            mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            mainDialog.MainInstruction = msg;
            mainDialog.Show();
        }
        #endregion // Methods
    }

}
