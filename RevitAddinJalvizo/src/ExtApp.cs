using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.IO;
using Autodesk.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using System.Windows.Forms;

namespace RevitAddinJalvizo
{
    // Every Revit external application must implement 
    // the Autodesk.Revit.UI.IExternalApplication interface. 
    // Revit calls the implemented OnStartup and OnShutdown methods 
    // during Revit application startup and shutdown, respectively.
    // Revit places every loaded application into a separate and unique 
    // context. The scope of the class that implements the
    // IExternalApplication interface determines the lifetime of 
    // the application in the Revit session. In other words, the external 
    // application starts when Revit calls the OnStartup method and the 
    // application stops when Revit calls the OnShutdown method. 
    // All other CommandData related classes, such as the IExternalCommand,
    // are alive only in the methods that they implement.

    // Transactions and regeneration options are guaranteed not to be set by Revit. 
    // They are initialized when the external application starts up with a particular default mode. 
    // It is the responsibility of the external command that is launched to modify 
    // these properties in-situ as required for the command and restore them 
    // before the command is completed.

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtApp : IExternalApplication
    {
        // cached uicontrolled application
        public static UIControlledApplication _cachedUiCtrApp = null;
        public MyVars1 MyVars { get; set; }
        // save the initial extents and screen update for later use
        public void idleHandler99a(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            if (MyVars1.singleton.UIAPP == null)
            {
                UIApplication UIAPP = sender as UIApplication;
                MyVars1.singleton.lef = UIAPP.DrawingAreaExtents.Left;
                MyVars1.singleton.rig = UIAPP.DrawingAreaExtents.Right;
                MyVars1.singleton.top = UIAPP.DrawingAreaExtents.Top;
                MyVars1.singleton.bot = UIAPP.DrawingAreaExtents.Bottom;
            }
        }

        public bool secure()
        {
            bool valid = false;
            string idll = "";
            idll = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (idll.StartsWith(@"file:\"))
            {    // Kill off file:\ at front end of string
                idll = idll.Substring(@"file:\".Length);
            }

            Inifile ini = new Inifile(idll + @"\Resources\Settings.ini");
            string newcheck = ini.IniReadValue("Settings", "PreReq");
            if (newcheck == "124598")
            {
                return true;
            }

            string codestr = RevitAddinJalvizo.Properties.Settings.Default.Auth;
            if (codestr != "")
            {
                string[] codesplit = codestr.Split('-');

                if (codesplit.Length == 2)
                {
                    string code1 = codesplit[0];
                    string code2 = codesplit[1];
                    if (Register.IsNumeric(code1) && Register.IsNumeric(code2))
                    {
                        double auth2 = double.Parse(code2) / 12345;
                        if (string.Format("{0:0.}", auth2) == code1)
                        {
                            valid = true;
                        }
                    }
                }
            }

            if (!valid)
            {
                Register form = new Register(RevitAddinJalvizo.Properties.Settings.Default);
                DialogResult res = form.ShowDialog();

                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    valid = true;
                }

            }

            return valid;
        }

        // OnStartup
        public Result OnStartup(UIControlledApplication uiCApp)
        {
            // remember the cached controller app
            _cachedUiCtrApp = uiCApp;
            try
            {
                if (secure())
                {
                    Autodesk.Revit.UI.RibbonPanel ribbonPanel = CreateRibbonPanel();

                    // register the updater
                    ElementUpdater1MWT scopeChangeElementUpdater = new ElementUpdater1MWT(uiCApp.ActiveAddInId);
                    UpdaterRegistry.RegisterUpdater(scopeChangeElementUpdater);

                    ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_CableTray);
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater.GetUpdaterId(), filter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater.GetUpdaterId(), filter, Element.GetChangeTypeElementDeletion());
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater.GetUpdaterId(), filter, Element.GetChangeTypeGeometry());
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater.GetUpdaterId(), filter, Element.GetChangeTypeAny());

                    ElementUpdater2MWT scopeChangeElementUpdater2 = new ElementUpdater2MWT(uiCApp.ActiveAddInId);
                    UpdaterRegistry.RegisterUpdater(scopeChangeElementUpdater2);

                    ElementCategoryFilter filter2 = new ElementCategoryFilter(BuiltInCategory.OST_CableTrayFitting);
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater2.GetUpdaterId(), filter2, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater2.GetUpdaterId(), filter2, Element.GetChangeTypeElementDeletion());
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater2.GetUpdaterId(), filter2, Element.GetChangeTypeGeometry());
                    UpdaterRegistry.AddTrigger(scopeChangeElementUpdater2.GetUpdaterId(), filter2, Element.GetChangeTypeAny());

                    // Wait for the application to be initialized
                    _cachedUiCtrApp.ControlledApplication.ApplicationInitialized += new EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>(OnApplicationInitialized);

                    _cachedUiCtrApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(idleHandler99a); // remember the screen extents
                }
                else
                {
                    return Result.Failed;
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }
        }

        private string SystemTabId = "Systems";
        private string SystemPanelId = "electrical_rme";
        private string SystemButtonId = "ID_RBS_CABLE_TRAY";
        private int SystemCnt = 0;

        private string ApiTabName = "Jalvizo Products";
        private string ApiPanelName = "RAW_RevitAddinJalvizo";
        private string ApiButtonName = "JalvizoCableTray";
        private string ApiButtonText = "Jalvizo Cable\r\n Tray";

        private void OnApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            RibbonTab sysTab = null;
            RibbonTab apiTab = null;
            Autodesk.Windows.RibbonPanel sysPanel = null;
            Autodesk.Windows.RibbonPanel apiPanel = null;
            Autodesk.Windows.RibbonItem apitem = null;

            // find and remember the System tab
            foreach (RibbonTab rt in ribbon.Tabs)
            {
                if (rt.Id == SystemTabId)
                {
                    sysTab = rt;
                    foreach (Autodesk.Windows.RibbonPanel rp in rt.Panels)
                    {
                        if (rp.Source.Id == SystemPanelId)
                        {
                            sysPanel = rp;
                            int xy = 0; // find the button we are interested in by Id, then count position, this gives us a good position to insert our new button
                            foreach (Autodesk.Windows.RibbonItem ri in rp.Source.Items)
                            {
                                xy++;
                                if (ri.Id == SystemButtonId)
                                {
                                    SystemCnt = xy - 1;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }

                // find and remember the API tab
                if (rt.Id == ApiTabName)
                {
                    apiTab = rt;
                    foreach (Autodesk.Windows.RibbonPanel rp in rt.Panels)
                    {
                        if (rp.Source.Id == "CustomCtrl_%" + ApiTabName + "%" + ApiPanelName)
                        {
                            apiPanel = rp;
                            foreach (Autodesk.Windows.RibbonItem ri in rp.Source.Items)
                            {
                                if (ri.Id == "CustomCtrl_%CustomCtrl_%" + ApiTabName + "%" + ApiPanelName + "%" + ApiButtonName)
                                {
                                    apitem = ri;
                                }
                            }
                        }
                    }
                }
            }

            if (sysTab != null && sysPanel != null && apiTab != null && apiPanel != null && apitem != null)
            {
                // this will insert the API panel to the right of the System panel
                sysTab.Panels.Add(apiPanel);
            }
        }

        // OnShutdown
        public Result OnShutdown(UIControlledApplication uiCApp)
        {
            try
            {
                ElementUpdater1MWT scopeChangeElementUpdater = new ElementUpdater1MWT(uiCApp.ActiveAddInId);
                UpdaterRegistry.UnregisterUpdater(scopeChangeElementUpdater.GetUpdaterId());
                ElementUpdater2MWT scopeChangeElementUpdater2 = new ElementUpdater2MWT(uiCApp.ActiveAddInId);
                UpdaterRegistry.UnregisterUpdater(scopeChangeElementUpdater2.GetUpdaterId());
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }
        }

        private void ComponentManager_UIElementActivated(object sender, UIElementActivatedEventArgs e)
        {
            if (e != null && e.Item != null && e.Item.Id != null && e.Item.Id == "ID_TBC_BUTTON")
            {
                String uriString = Assembly.GetExecutingAssembly().Location;
                uriString = Path.Combine(Path.GetDirectoryName(uriString), "test.html");
                uriString = "http://devblog.example";
                Process.Start(uriString);
            }
        }

        // Create the Ribbon panel.
        private Autodesk.Revit.UI.RibbonPanel CreateRibbonPanel()
        {
            Autodesk.Revit.UI.RibbonPanel ribbonPanel = null;

            // create a custom ribbon tab.
            try
            {
                _cachedUiCtrApp.CreateRibbonTab("Jalvizo Products");
            }
            catch { }
            ribbonPanel = _cachedUiCtrApp.CreateRibbonPanel("Jalvizo Products", Guid.NewGuid().ToString());

            ribbonPanel.Name = "RAW_RevitAddinJalvizo";
            ribbonPanel.Title = "Jalvizo Steel Wire Cable Tray";

            #region Main button
            // We can create PushButton by creating 
            // a PushButtonData first and then use the 
            // RibbonPanel.AddItem method to create and add the actual button.

            PushButtonData addinButtonData = new PushButtonData(
                    "JalvizoCableTray",
                    "Jalvizo Wire\r\n Tray",
                    Assembly.GetExecutingAssembly().Location,
                    "RevitAddinJalvizo.ExtCmd1");
            PushButton addinButton = ribbonPanel.AddItem(addinButtonData) as PushButton;
            addinButton.ToolTip = "Run the Jalvizo Wire tray command with coupler selection";
            // the image size shoud be 32 by 32 pixels
            addinButton.LargeImage = BmpImageSource("RevitAddinJalvizo.Resources.CableTray32x32.bmp");
            // the image size shoud be 16 by 16 pixels
            addinButton.Image = BmpImageSource("RevitAddinJalvizo.Resources.CableTray16x16.bmp");
            #endregion

            #region Couplers
            // We can create PushButton by creating 
            // a PushButtonData first and then use the 
            // RibbonPanel.AddItem method to create and add the actual button.

            PushButtonData addinButtonData1 = new PushButtonData(
                    "JalvizoCableTrayCoupler",
                    "Jalvizo Change\r\nCouplers Dividers",
                    Assembly.GetExecutingAssembly().Location,
                    "RevitAddinJalvizo.ExtCmd4");
            PushButton addinButton1 = ribbonPanel.AddItem(addinButtonData1) as PushButton;
            addinButton1.ToolTip = "Change Cable tray coupler types.";
            // the image size shoud be 32 by 32 pixels
            addinButton1.LargeImage = BmpImageSource("RevitAddinJalvizo.Resources.CableTrayModify32x32.bmp");
            // the image size shoud be 16 by 16 pixels
            addinButton1.Image = BmpImageSource("RevitAddinJalvizo.Resources.CableTrayModify16x16.bmp");
            #endregion

            #region Dividers
            // We can create PushButton by creating 
            // a PushButtonData first and then use the 
            // RibbonPanel.AddItem method to create and add the actual button.

            PushButtonData addinButtonData2 = new PushButtonData(
                    "JalvizoCableTrayDividers",
                    "Jalvizo Create\r\nDividers",
                    Assembly.GetExecutingAssembly().Location,
                    "RevitAddinJalvizo.ExtCmd7");
            PushButton addinButton2 = ribbonPanel.AddItem(addinButtonData2) as PushButton;
            addinButton2.ToolTip = "Change Cable tray coupler types.";
            // the image size shoud be 32 by 32 pixels
            addinButton2.LargeImage = BmpImageSource("RevitAddinJalvizo.Resources.CableTrayDivs32x32.bmp");
            // the image size shoud be 16 by 16 pixels
            addinButton2.Image = BmpImageSource("RevitAddinJalvizo.Resources.CableTrayDivs16x16.bmp");
            #endregion


            #region Export to Excel
            // We can create PushButton by creating 
            // a PushButtonData first and then use the 
            // RibbonPanel.AddItem method to create and add the actual button.

            PushButtonData addinButtonData3 = new PushButtonData(
                    "JalvizoCableTrayExcel",
                    "Jalvizo Enquiry\r\nExport to Excel",
                    Assembly.GetExecutingAssembly().Location,
                    "RevitAddinJalvizo.ExtCmd5");
            PushButton addinButton3 = ribbonPanel.AddItem(addinButtonData3) as PushButton;
            addinButton3.ToolTip = "Export Enquiry to Excel.";
            // the image size shoud be 32 by 32 pixels
            addinButton3.LargeImage = BmpImageSource("RevitAddinJalvizo.Resources.ExtCmd32x32.bmp");
            // the image size shoud be 16 by 16 pixels
            addinButton3.Image = BmpImageSource("RevitAddinJalvizo.Resources.ExtCmd16x16.bmp");
            #endregion


            #region Open Enquiry
            // We can create PushButton by creating 
            // a PushButtonData first and then use the 
            // RibbonPanel.AddItem method to create and add the actual button.

            PushButtonData addinButtonData4 = new PushButtonData(
                    "JalvizoCableTrayExcelOpen",
                    "Open Jalvizo\r\nEnquiry",
                    Assembly.GetExecutingAssembly().Location,
                    "RevitAddinJalvizo.ExtCmd6");
            PushButton addinButton4 = ribbonPanel.AddItem(addinButtonData4) as PushButton;
            addinButton4.ToolTip = "Open Enquiry in Excel.";
            // the image size shoud be 32 by 32 pixels
            addinButton4.LargeImage = BmpImageSource("RevitAddinJalvizo.Resources.ExtCmd632x32.bmp");
            // the image size shoud be 16 by 16 pixels
            addinButton4.Image = BmpImageSource("RevitAddinJalvizo.Resources.ExtCmd616x16.bmp");
            #endregion

            return ribbonPanel;
        }

        private System.Windows.Media.ImageSource BmpImageSource(string embeddedPath)
        {
            Stream stream = this.GetType().Assembly.GetManifestResourceStream(embeddedPath);
            BmpBitmapDecoder decoder = new BmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            return decoder.Frames[0];
        }
    }
}
