/*
 * Revit external application that sets up the add-in when Revit starts. It reads names and
 * settings from Settings.ini under the install folder's Resources and copies several of them into
 * the MyVars1 singleton. It then builds a ribbon tab and panel with one or two buttons bound to
 * ExtCmd and ExtCmd2. It also registers a dockable pane hosting Page1, which is handed an
 * ExternalEvent and its RequestHandler, and keeps the pane id in a static so ExtCmd can show the
 * pane later. An Idling handler stores the UIApplication in MyVars1 because OnStartup is only
 * given a UIControlledApplication.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Media;
using System.Reflection;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Architecture;
using RevitAddinJalvizo;

namespace FamilyManager2020v2
{
    [Transaction(TransactionMode.Manual)]

    [Regeneration(RegenerationOption.Manual)]
    public class ExtApp : IExternalApplication
    {
        /// <summary>
        /// Set at the very start of OnStartup. CreateRibbonPanel reads it, so it must be assigned
        /// before that call.
        /// </summary>
        public static UIControlledApplication _cachedUiCtrApp;
        /// <summary>
        /// A new GUID is made in each Revit session, so the id is valid only for the session that
        /// registered the pane.
        /// </summary>
        public static DockablePaneId paneId;
        public MyVars1 MyVars { get; set; }
        /// <summary>
        /// Stores the command data in the static _cachedCmdData. Reading the active document inside
        /// the try turns a missing document (a null ActiveUIDocument) into Failed with a fixed
        /// message.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            _cachedCmdData = commandData;
            try
            {
                Document doc = commandData.Application.ActiveUIDocument.Document;
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                return Result.Succeeded;
            }
            catch
            {
                // Catch any exception and assign it to the user message
                message = "Unexpected Exception thrown.";

                return Result.Failed;
            }
        }

        public static UIApplication _cachedUiApp;
        public static ExternalCommandData _cachedCmdData;


        /// <summary>
        /// The null check means only the first Idling call writes UIAPP. Later calls leave it
        /// alone, and so does a value already set by ExtCmd99.
        /// </summary>
        public void idleHandler99(object sender, IdlingEventArgs e)
        {
            if (MyVars1.singleton.UIAPP == null)
            {
                UIApplication uiapp = sender as UIApplication;
                MyVars1.singleton.UIAPP = uiapp;
            }
        }

        public Result OnStartup(UIControlledApplication uiCApp)
        {
            _cachedUiCtrApp = uiCApp;
            MyVars1.singleton.name = "";

            try
            {
                RibbonPanel ribbonPanel = CreateRibbonPanel();


                // The handler and its ExternalEvent are given to Page1 so the pane, which runs
                // outside a Revit API context, can ask Revit to run the handler's work inside one.
                RequestHandler handler = new RequestHandler();
                ExternalEvent exEvent = ExternalEvent.Create(handler);

                Page1 page1 = new Page1(exEvent, handler);

                paneId = new DockablePaneId(Guid.NewGuid());
                // The pane must be registered during OnStartup, which is why this is done here and
                // not in a command.
                uiCApp.RegisterDockablePane(paneId, "Family Manager v2", page1);

                // Subscribed only after the pane is registered. An exception earlier in the try
                // skips this, and the startup returns Failed.
                uiCApp.Idling += idleHandler99;
                return Result.Succeeded;
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }
        }

        /// <summary>
        /// Does no cleanup and reports success.
        /// </summary>
        public Result OnShutdown(UIControlledApplication uiApp)
        {
            try
            {
                return Result.Succeeded;
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }
        }

        /// <summary>
        /// Reads the tab, panel and button labels plus the shared settings from the ini, then adds
        /// the panel. With Single exactly "True" it adds only the ExtCmd button; any other value
        /// also adds the ExtCmd2 button.
        /// </summary>
        private RibbonPanel CreateRibbonPanel()
        {
            // Create a custom ribbon panel

            string installpath = _InstallPath();
            Inifile _ini = new Inifile(installpath + "\\Resources\\Settings.ini");
            string tabname = _ini.IniReadValue("Names", "Tab");
            string panelname = _ini.IniReadValue("Names", "Title");
            string buttonname = _ini.IniReadValue("Names", "Button0");
            string buttonname2 = _ini.IniReadValue("Names", "Button2");
            string buttonname0desc = _ini.IniReadValue("Names", "Button0desc");
            string buttonname2desc = _ini.IniReadValue("Names", "Button2desc");

            string single = _ini.IniReadValue("Settings", "Single");
            MyVars1.singleton.ImagType = _ini.IniReadValue("Settings", "ImgType");
            MyVars1.singleton.DocType = _ini.IniReadValue("Settings", "DocType");
            MyVars1.singleton.HideMnu = _ini.IniReadValue("Settings", "HideMnu");

            // An empty FamilyPathSet, whether blank or absent, falls back to the install folder,
            // so MyVars1.FamilyPathSet is never left empty by this method.
            if (_ini.IniReadValue("Settings", "FamilyPathSet") == "")
            {
                MyVars1.singleton.FamilyPathSet = installpath;
            }
            else
            { 
                MyVars1.singleton.FamilyPathSet = _ini.IniReadValue("Settings", "FamilyPathSet"); 
            }

            // CreateRibbonTab throws when a tab of that name already exists. Swallowing the error
            // lets the panel be added to that existing tab.
            try
            {
                _cachedUiCtrApp.CreateRibbonTab(tabname);
            }
            catch
            {
            }

            // A fresh GUID as the panel name avoids clashing with any panel already in the tab.
            // Users see the Title from the ini.
            RibbonPanel ribbonPanel = _cachedUiCtrApp.CreateRibbonPanel(tabname, Guid.NewGuid().ToString());

            ribbonPanel.Name = "Pridara_FamilyManager2020v2_ExtApp";
            ribbonPanel.Title = panelname;

            if (single == "True")
            {
                // The class name string must match the command's full type name in this assembly,
                // or Revit cannot start the command when the button is clicked.
                PushButtonData buttonData1 = new PushButtonData(buttonname, buttonname, Assembly.GetExecutingAssembly().Location, "FamilyManager2020v2.ExtCmd");
                PushButton pb1 = ribbonPanel.AddItem(buttonData1) as PushButton;
                pb1.ToolTip = buttonname0desc;
                pb1.LargeImage = PngImageSourceFromFile("Family Manager.png", installpath);
            }
            else
            {
                PushButtonData buttonData1 = new PushButtonData(buttonname, buttonname, Assembly.GetExecutingAssembly().Location, "FamilyManager2020v2.ExtCmd");
                PushButton pb1 = ribbonPanel.AddItem(buttonData1) as PushButton;
                pb1.ToolTip = buttonname0desc;
                pb1.LargeImage = PngImageSourceFromFile("Family Manager.png", installpath);

                PushButtonData buttonData2 = new PushButtonData(buttonname2, buttonname2, Assembly.GetExecutingAssembly().Location, "FamilyManager2020v2.ExtCmd2");
                PushButton pb2 = ribbonPanel.AddItem(buttonData2) as PushButton;
                pb2.ToolTip = buttonname2desc;
                pb2.LargeImage = BmpImageSourceFromFile("ExtCmd232x32.bmp", installpath);
                pb2.Image = BmpImageSourceFromFile("ExtCmd216x16.bmp", installpath);
            }

            return ribbonPanel;
        }
        // OBSOLETE
        private ImageSource BmpImageSource(string embeddedPath)
        {
            Stream stream = GetType().Assembly.GetManifestResourceStream(embeddedPath);
            BmpBitmapDecoder decoder = new BmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            BitmapFrame frame = decoder.Frames[0];
            return frame;
        }

        /// <summary>
        /// Decodes the first frame of a BMP from installpath\Resources. The stream stays with the
        /// decoder because the Default cache option may read pixels later.
        /// </summary>
        private ImageSource BmpImageSourceFromFile(string sSrcFile, string installpath)
        {
            Stream stream = File.Open(installpath + "\\Resources\\" + sSrcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BmpBitmapDecoder decoder = new BmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            BitmapFrame frame = decoder.Frames[0];
            return frame;
        }

        /// <summary>
        /// BitmapDecoder.Create picks a decoder from the file contents. OnLoad reads all pixels at
        /// once, so the stream can be closed right away. Freeze makes the frame immutable and
        /// usable from other threads.
        /// </summary>
        private ImageSource PngImageSourceFromFile(string sSrcFile, string installpath)
        {
            Stream stream = File.Open(installpath + "\\Resources\\" + sSrcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            BitmapFrame frame = decoder.Frames.First();
            frame.Freeze();
            stream.Close();
            return frame;
        }

        public static String _InstallPath()
        {
            string sPath = "";

            sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

            if (sPath.StartsWith(@"file:\"))
                sPath = sPath.Substring(@"file:\".Length);

            return sPath;
        }
    }
}
