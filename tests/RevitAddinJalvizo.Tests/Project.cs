using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.StandIn;
using Autodesk.Revit.UI;
using Tests.Shared;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RevitAddinJalvizo.Tests
{
    /// <summary>
    /// A project with the Jalvizo defaults as Transfer Project Standards gives them: the catalogue
    /// parameters bound to cable trays and fittings, and a Jalvizo cable tray type.
    /// </summary>
    class Project
    {
        public readonly UIApplication UiApp = Host.NewSession();
        public Document Doc { get { return UiApp.ActiveUIDocument.Document; } }
        private CableTrayType trayType;

        public Project()
        {
            Edit(() =>
            {
                CategorySet cats = new CategorySet();
                cats.Insert(Category.GetCategory(Doc, BuiltInCategory.OST_CableTray));
                cats.Insert(Category.GetCategory(Doc, BuiltInCategory.OST_CableTrayFitting));
                foreach (string name in new[] { "Code No", "Tray Size", "Coupler Type" })
                    Doc.ParameterBindings.Insert(new ExternalDefinition(name, StorageType.String), Doc.Application.Create.NewInstanceBinding(cats));
                trayType = Doc.Add(new CableTrayType());
                trayType.Name = "Jalvizo MC";
            });
        }

        public void Edit(Action action)
        {
            using (Transaction t = new Transaction(Doc, "test"))
            {
                t.Start();
                action();
                t.Commit();
            }
        }

        /// <summary>A tray of the given length (mm) along X, starting at x (mm).</summary>
        public CableTray Tray(double x, double length)
        {
            CableTray tray = null;
            Edit(() => tray = CableTray.Create(Doc, trayType.Id, new XYZ(x / 304.8, 0, 0), new XYZ((x + length) / 304.8, 0, 0), ElementId.InvalidElementId));
            return tray;
        }

        /// <summary>Loads the BOM families (ExtCmd4.CheckDependants) and places count items of the family for the tray.</summary>
        public void Clips(ElementId parent, string family, int count, string typ = "Tray")
        {
            Edit(() =>
            {
                ExtCmd4.CheckDependants(Doc);
                ElementUpdater2MWT.addclips(parent, Doc, family, count, 2, typ);
            });
        }

        public int ClipsOf(ElementId parent)
        {
            return new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).Count(e => e.LookupParameter("ParentElementId").AsString() == parent.ToString());
        }

        public Result Run(IExternalCommand command, out string shown)
        {
            string message = "";
            Result result = Result.Failed;
            shown = Commands.Console(() => result = command.Execute(new ExternalCommandData(UiApp), ref message, new ElementSet()));
            return result;
        }

    }
}
