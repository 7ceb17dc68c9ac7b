/*
 * Runs ribbon commands through Commands.Run in a fresh host session and checks both the Result and
 * the text captured by Commands.Console. Two tests load commands by class name from the sibling
 * RevitAddinJalvizo.dll through Button.
 */
using System.IO;
using System.Reflection;
using Autodesk.Revit.StandIn;
using Autodesk.Revit.UI;
using Xunit;
using Tests.Shared;

namespace RevitAddinJalvizoTrunking.Tests
{
    public class JobsTests
    {
        [Fact]
        public void SwapDefMakesMT60TheDefaultTypeAndNeedsADocument()
        {
            UIApplication uiApp = Host.NewSession();
            string msg;
            // Success stores MT60 in both of ExtApp's Type and TypeSt settings.
            Assert.Equal(Result.Succeeded, Commands.Run(new SwapDef(), uiApp, out msg));
            Assert.Equal("MT60", Commands.Setting(typeof(ExtApp), "Type"));
            Assert.Equal("MT60", Commands.Setting(typeof(ExtApp), "TypeSt"));

            // With no active document the command returns Failed and prints the message checked
            // below.
            uiApp.ActiveUIDocument = null;
            Result result = Result.Succeeded;
            string shown = Commands.Console(() => result = Commands.Run(new SwapDef(), uiApp, out msg));
            Assert.Equal(Result.Failed, result);
            Assert.Contains("There's no active document in Revit.", shown);
        }

        [Fact]
        public void HelpReportsItsDocumentMissing()
        {
            string help = Path.Combine(Trunking.Dir, "Resources", "Help.html");
            Assert.True(File.Exists(help));
            // Moves Help.html aside so the command finds it missing; the finally block puts it
            // back for later tests, which relies on tests not running in parallel.
            File.Move(help, help + ".away");
            try
            {
                Result result = Result.Failed;
                string msg;
                string shown = Commands.Console(() => result = Commands.Run(new ExtCmd7(), Host.NewSession(), out msg));
                // A missing help file is reported, yet the command still succeeds.
                Assert.Equal(Result.Succeeded, result);
                Assert.Contains("Help.html Not found.", shown);
            }
            finally
            {
                File.Move(help + ".away", help);
            }
        }

        /// <summary>The command a button of 003's ribbon names in 002's assembly beside 003's.</summary>
        private static IExternalCommand Button(string className)
        {
            // CreateInstance returns null for a class name the assembly lacks, so a wrong name
            // shows up as a null command.
            return (IExternalCommand)Assembly.LoadFrom(Path.Combine(Trunking.Dir, "RevitAddinJalvizo.dll")).CreateInstance(className);
        }

        [Fact]
        public void ExportButtonFindsTheTemplateAndAsksForTheEnquirySchedules()
        {
            UIApplication uiApp = Trunking.Start();
            // The document gets a path in the temp folder; the project has no enquiry schedules,
            // so the export fails with the message below.
            uiApp.ActiveUIDocument.Document.PathName = Path.Combine(Path.GetTempPath(), "Trunking.rvt");
            Result result = Result.Succeeded;
            string msg;
            string shown = Commands.Console(() => result = Commands.Run(Button("RevitAddinJalvizo.ExtCmd5"), uiApp, out msg));
            Assert.Equal(Result.Failed, result);
            Assert.Contains("Enquiry Schedule - Not found.", shown);
        }

        [Fact]
        public void OpenButtonReportsTheEnquiryNotYetExported()
        {
            UIApplication uiApp = Trunking.Start();
            string path = Path.Combine(Path.GetTempPath(), "Unexported.rvt");
            uiApp.ActiveUIDocument.Document.PathName = path;
            Result result = Result.Failed;
            string msg;
            string shown = Commands.Console(() => result = Commands.Run(Button("RevitAddinJalvizo.ExtCmd6"), uiApp, out msg));
            Assert.Equal(Result.Succeeded, result);
            // The file looked for is the document path with .xlsx appended, here
            // Unexported.rvt.xlsx in the temp folder.
            Assert.Contains(path + ".xlsx Not found.", shown);
        }
    }
}
