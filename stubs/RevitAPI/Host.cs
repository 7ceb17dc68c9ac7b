// Stand-in for what Revit itself does around the add-ins: gives them a new project to work on,
// raises its events, and runs what an idle Revit runs. Tests and the host example use it.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit.StandIn
{
    public static class Host
    {
        /// <summary>A new project with a level and its floor plan, open as the active document.</summary>
        public static UIApplication NewSession(string title = "Project1")
        {
            Application app = new Application();
            Document doc = new Document(app, title);
            using (Transaction t = new Transaction(doc, "New project"))
            {
                t.Start();
                Level level = doc.Add(new Level { Category = Category.GetCategory(doc, BuiltInCategory.OST_Levels) });
                level.Name = "Level 1";
                View plan = doc.Add(new View { ViewType = ViewType.FloorPlan, GenLevel = level, Category = Category.GetCategory(doc, BuiltInCategory.OST_Views) });
                plan.Name = "Level 1";
                doc.ActiveView = plan;
                t.Commit();
            }
            UIApplication uiApp = new UIApplication(app);
            uiApp.ActiveUIDocument = new UIDocument(doc, uiApp);
            return uiApp;
        }

        /// <summary>The buttons the add-ins put on the ribbon.</summary>
        public static IEnumerable<PushButton> Buttons(UIControlledApplication uiCApp)
        {
            return uiCApp.panels.SelectMany(p => p.items).SelectMany(i => i is SplitButton ? ((SplitButton)i).GetItems().Cast<RibbonItem>() : new[] { i }).OfType<PushButton>();
        }

        public static void Initialized(UIControlledApplication uiCApp, UIApplication uiApp)
        {
            uiCApp.ControlledApplication.RaiseInitialized(uiApp.Application);
        }

        /// <summary>Revit's idle moment: the Idling event, then the external events raised since.</summary>
        public static void Idle(UIControlledApplication uiCApp, UIApplication uiApp)
        {
            uiCApp.RaiseIdling(uiApp);
            ExternalEvent.RunPending(uiApp);
        }
    }
}
