/*
 * Places an instance of the family type whose id is stored in MyVars1.singleton.Symb, either from
 * its ribbon button or through the public static Place. Place centres the mouse cursor on Revit's
 * drawing area and records that point in MyVars1. It then rereads DropOff from Settings.ini:
 * "TRUE" in any letter case posts a type-placement request, and any other value starts a
 * drag-and-drop handled by LoadHelper's drop handler. Both paths need a printable active view. The
 * first such check goes through MyVars1's UIApplication, so that must be set beforehand. A nested
 * helper flashes a Form1 window under the cursor.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using wf = System.Windows.Forms;
using RevitAddinJalvizo;

namespace FamilyManager2020v2
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd2 : IExternalCommand
    {
        #region CachedProps
        private static ExternalCommandData cachedCmdData;

        public static UIApplication CachedUiApp
        {
            get { return cachedCmdData.Application; }
        }

        public static Autodesk.Revit.ApplicationServices.Application CachedApp
        {
            get { return CachedUiApp.Application; }
        }

        public static Document CachedDoc
        {
            get { return CachedUiApp.ActiveUIDocument.Document; }
        }


        #endregion

        public Result Execute(ExternalCommandData cmdData, ref string msg, Autodesk.Revit.DB.ElementSet elemSet)
        {
            cachedCmdData = cmdData;
            // Uses the command's own UIApplication for placement. The first view check inside
            // Place still goes through MyVars1.singleton.UIAPP.
            return Place(cmdData.Application, ref msg);
        }

        /// <summary>
        /// The placement itself, also started by the pane's RequestHandler once a type is loaded.
        /// </summary>
        public static Result Place(UIApplication uiApp, ref string msg)
        {
            // Returns Succeeded once a placement has been started or a view error has been shown.
            // It returns Failed only when no type id is stored or something throws, and then puts
            // the exception text in msg.
            try
            {
                ElementId loadedElementId = MyVars1.singleton.Symb;

                if (loadedElementId != null)
                {
                    int top = uiApp.DrawingAreaExtents.Top;
                    int left = uiApp.DrawingAreaExtents.Left;
                    int right = uiApp.DrawingAreaExtents.Right;
                    int bottom = uiApp.DrawingAreaExtents.Bottom;
                    // DrawingAreaExtents is in screen pixels, and integer division rounds down.
                    // For example, Left 100 and Right 1101 give 100 + 1001/2 = 600, and Top 50 and
                    // Bottom 850 give y_mid 450.
                    int x_mid = left + (right - left)/2;
                    int y_mid = top + (bottom - top) / 2;
                    wf.Cursor.Position = new System.Drawing.Point(x_mid, y_mid);
                    MyVars1.singleton.mPoint = new System.Drawing.Point(x_mid, y_mid);

                    // MyVars1.singleton.UIAPP is null until the Idling handler or ExtCmd99 sets
                    // it. If it is still null, the exception lands in the catch and Place returns
                    // Failed.
                    if (MyVars1.singleton.UIAPP.ActiveUIDocument.ActiveView.CanBePrinted == true)
                    {
                        string installpath = ExtApp._InstallPath();
                        Inifile _ini = new Inifile(installpath + "\\Resources\\Settings.ini");
                        // Read on every call, so an edit to DropOff takes effect without
                        // restarting Revit.
                        string dropOff = _ini.IniReadValue("Settings", "DropOff");

                        // Upper-casing makes "true", "True" and "TRUE" all choose posting. An
                        // empty or missing value chooses drag-and-drop.
                        if (dropOff.ToUpper() == "TRUE")
                        {
                            UIDocument uidoc = uiApp.ActiveUIDocument;
                            FamilySymbol fsym = uidoc.Document.GetElement(loadedElementId) as FamilySymbol;
                            if (uidoc.ActiveView.CanBePrinted == true)
                            {
                                // A Post request is queued and starts the placement only after
                                // this command has returned to Revit.
                                uidoc.PostRequestForElementTypePlacement(fsym);
                            }
                            else
                            {
                                TaskDialog.Show("Error", "Wrong view");
                            }
                        }
                        else
                        {
                            // Puts the cursor back on the centre right before the drag starts.
                            wf.Cursor.Position = new System.Drawing.Point(x_mid, y_mid);

                            UIDocument uidoc = uiApp.ActiveUIDocument;
                            if (uidoc.ActiveView.CanBePrinted == true)
                            {
                                LoadHelper.LoadedFamilyDropHandler dropHandler = new LoadHelper.LoadedFamilyDropHandler();
                                // Starts a drag carrying the type id. The supplied handler decides
                                // what happens when the user drops.
                                UIApplication.DoDragDrop(loadedElementId, dropHandler);
                            }
                            else
                            {
                                TaskDialog.Show("Error", "Wrong view");
                            }
                        }
                    }
                    else
                    {
                        TaskDialog.Show("Error", "Not valid view");
                    }

                    return Result.Succeeded;
                }
                else
                {
                    TaskDialog.Show("Error", "No Symbol Passed");
                    return Result.Failed;
                }
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return Result.Failed;
            }
        }

        /// <summary>
        /// Constructing an instance shows a Form1 window, moves the cursor to that window's
        /// location and closes it again. The constructor is private, so Show is the only way in,
        /// and the stored caption is always "Placing family instance" whatever is passed.
        /// </summary>
        public class AutoClosingMessageBox
        {
            string _caption;
            /// <summary>
            /// Win32 window-close message value.
            /// </summary>
            const int WM_CLOSE = 0x0010;

            [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
            static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);


            /// <summary>
            /// A new Form1 is created for each instance, before the constructor body runs.
            /// </summary>
            Form1 win = new Form1();

            AutoClosingMessageBox(string text, string caption, int timeout)
            {
                _caption = caption;
                
                _caption = "Placing family instance";
                win.Show();
                wf.Cursor.Position = win.Location;
                win.Close();

            }
            public static void Show(string text, string caption, int timeout)
            {
                new AutoClosingMessageBox(text, caption, timeout);
            }
            /// <summary>
            /// Looks for a top-level window titled with the stored caption and closes this
            /// instance's Form1 if one is found.
            /// </summary>
            void OnTimerElapsed(object state)
            {
                IntPtr mbWnd = FindWindow(null, _caption);

                if (mbWnd != IntPtr.Zero)
                    win.Close();
            }
        }
    }
}
