using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Windows;

namespace RevitAddinJalvizo
{
    // Revit obtains and instantiates the command object by the file location
    // and the full classname of your command implementation when the user 
    // invokes its toolbar item. Revit will create a new instance of your command 
    // class for each execution. 
    // Since a new class instance is created for each command execution, 
    // you can store any command specific data in your class. 

    // The Transaction and Regeneration attributes are optional. 
    // Your external command can determine the Transaction mode 
    // and the Regeneration Option in-situ and update the required properties 
    // with Document.SetRegenerationOption and Document.SetTransactionMode.
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd1 : IExternalCommand
    {
        private static ExternalCommandData _cachedCmdData;
        public static UIApplication CachedUiApp { get { return _cachedCmdData.Application; } }
        public static Autodesk.Revit.ApplicationServices.Application CachedApp { get { return CachedUiApp.Application; } }
        public static Document CachedDoc { get { return CachedUiApp.ActiveUIDocument.Document; } }
        // Execute
        public Result Execute(ExternalCommandData cmdData, ref string message, ElementSet elemSet)
        {
            _cachedCmdData = cmdData;
            UIApplication uiApp = cmdData.Application;
            Document doc = uiApp.ActiveUIDocument.Document;

            if (doc.IsFamilyDocument)
            {
                ExtCmd4.ErrorMsg("This command can only be used in a project, not in a family file.");
                return Result.Failed;
            }

            // Get the running path of the application.
            string idll = "";
            idll = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (idll.StartsWith(@"file:\"))
            {    // Kill off file:\ at front end of string
                idll = idll.Substring(@"file:\".Length);
            }

            BindingMap bindingMap = doc.ParameterBindings;
            Autodesk.Revit.DB.Binding binding = ExtCmd4.GetBinding(bindingMap, @"Code No");
            if (binding == null)
            {
                ExtCmd4.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                return Result.Failed;
            }

            using (Transaction t = new Transaction(doc))
            {
                t.Start("Load Family");
                if (!ExtCmd4.CheckDependants(doc))
                {
                    ExtCmd4.ErrorMsg("Error - Required families cannot be loaded.");
                    return Result.Failed;
                }
                t.Commit();
            }
            UserControl2 uctrl = new UserControl2();

            string defType = Properties.Settings.Default.Type.ToString();
            if (defType != null)
            {
                    if (defType == "MCQC")
                            uctrl.MCQC.IsChecked = true;
                    else if (defType == "MCSSC")
                        uctrl.MCSSC.IsChecked = true;
                    else if (defType == "MCCA")
                        uctrl.MCCA.IsChecked = true;
                    else if (defType == "MCFJC")
                        uctrl.MCFJC.IsChecked = true;
            }

            string divnum = Properties.Settings.Default.DivNum.ToString();
            if (divnum != null)
            {
                if (divnum == "1")
                    uctrl.DIV1.IsChecked = true;
                else if (divnum == "2")
                    uctrl.DIV2.IsChecked = true;
                else
                    uctrl.DIV0.IsChecked = true;
            }
            else
                uctrl.DIV0.IsChecked = true;

            
            bool? result = uctrl.ShowDialog();
            string strtype = "";
            string strdiv = "";
            if (result.HasValue && result.Value == true)
            {
                if (uctrl.MCQC.IsChecked == true)
                        strtype = "MCQC";
                    else if (uctrl.MCSSC.IsChecked == true)
                    strtype = "MCSSC";
                    else if (uctrl.MCCA.IsChecked == true)
                    strtype = "MCCA";
                    else if (uctrl.MCFJC.IsChecked == true)
                    strtype = "MCFJC";
                Properties.Settings.Default.Type = strtype;

                if (uctrl.DIV1.IsChecked == true)
                    strdiv = "1";
                else if (uctrl.DIV2.IsChecked == true)
                    strdiv = "2";
                else
                    strdiv = "0";
                Properties.Settings.Default.DivNum = strdiv;

                if (strtype != "" && strdiv != "")
                {
                    RevitCommandId rcid = RevitCommandId.LookupCommandId("ID_RBS_CABLE_TRAY");
                    uiApp.PostCommand(rcid);
                }
            }
            else
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }
    }
}
