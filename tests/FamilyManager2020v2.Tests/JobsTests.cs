using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.StandIn;
using Autodesk.Revit.UI;
using RevitAddinJalvizo;
using Xunit;
using Tests.Shared;

namespace FamilyManager2020v2.Tests
{
    public class JobsTests
    {
        /// <summary>
        /// Sets DropOff under the Settings section of the Settings.ini beneath
        /// ExtApp._InstallPath(); ExtCmd2 places or drags according to it.
        /// </summary>
        private static void DropOff(string value)
        {
            new Inifile(ExtApp._InstallPath() + "\\Resources\\Settings.ini").IniWriteValue("Settings", "DropOff", value);
        }

        [Fact]
        public void PaneButtonShowsThePaneRegisteredUnderPaneId()
        {
            UIApplication uiApp = Session.Start();
            ExtApp.paneId = new DockablePaneId(Guid.NewGuid());
            // ExtCmd shows the pane by ExtApp.paneId, so a pane must be registered under that id
            // before the command runs.
            new UIControlledApplication(new ControlledApplication()).RegisterDockablePane(ExtApp.paneId, "Family Manager v2", null);
            string msg;
            Assert.Equal(Result.Succeeded, Commands.Run(new ExtCmd(), uiApp, out msg));
            Assert.True(uiApp.GetDockablePane(ExtApp.paneId).IsShown());
        }

        [Fact]
        public void PlaceButtonWithNoTypeChosenFailsAndSaysSo()
        {
            UIApplication uiApp = Session.Start();
            Result result = Result.Succeeded;
            string msg;
            // ExtCmd2 finds no Symb to place because Start made a new MyVars1; Commands.Console
            // captures what it prints.
            string shown = Commands.Console(() => result = Commands.Run(new ExtCmd2(), uiApp, out msg));
            Assert.Equal(Result.Failed, result);
            Assert.Contains("No Symbol Passed", shown);
        }

        [Fact]
        public void PlaceButtonPostsPlacementWithDropOffTrueAndDragsOtherwise()
        {
            UIApplication uiApp = Session.Start();
            UIControlledApplication uiCApp = new UIControlledApplication(new ControlledApplication());
            // One idle lets idleHandler99 store uiApp in MyVars1.singleton before ExtCmd2 runs.
            uiCApp.Idling += new ExtApp().idleHandler99;
            Host.Idle(uiCApp, uiApp);
            FamilySymbol symbol = Session.LoadType(uiApp, "Single Door", "915 x 2134mm");
            MyVars1.singleton.Symb = symbol.Id;
            string msg;
            Assert.Equal(Result.Succeeded, Commands.Run(new ExtCmd2(), uiApp, out msg));
            Assert.Same(symbol, uiApp.ActiveUIDocument.PlacementType);
            try
            {
                DropOff("FALSE");
                Assert.Equal(Result.Succeeded, Commands.Run(new ExtCmd2(), uiApp, out msg));
                Assert.Equal(symbol.Id, UIApplication.DragData);
            }
            finally
            {
                DropOff("TRUE");
            }
        }

        [Fact]
        public void ExtCmd99KeepsApplicationCommandDataAndDocument()
        {
            UIApplication uiApp = Session.Start();
            string msg;
            Assert.Equal(Result.Succeeded, Commands.Run(new ExtCmd99(), uiApp, out msg));
            Assert.Same(uiApp, MyVars1.singleton.UIAPP);
            Assert.Same(uiApp, MyVars1.singleton.COMMANDDATA.Application);
            Assert.Same(uiApp.ActiveUIDocument.Document, MyVars1.singleton.doc);
        }

        [Fact]
        public void IdlingKeepsTheFirstApplicationAndNeverOverwritesIt()
        {
            UIApplication uiApp = Session.Start();
            UIControlledApplication uiCApp = new UIControlledApplication(new ControlledApplication());
            uiCApp.Idling += new ExtApp().idleHandler99;
            Host.Idle(uiCApp, uiApp);
            // The second idle hands over a different session, which idleHandler99 must ignore once
            // UIAPP is set.
            Host.Idle(uiCApp, Host.NewSession());
            Assert.Same(uiApp, MyVars1.singleton.UIAPP);
        }
    }
}
