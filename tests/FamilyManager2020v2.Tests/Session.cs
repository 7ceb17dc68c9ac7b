using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.StandIn;
using Autodesk.Revit.UI;
using FamilyManager2020v2;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FamilyManager2020v2.Tests
{
    /// <summary>A new project in the stand-in host, with fresh add-in state.</summary>
    static class Session
    {
        public static UIApplication Start()
        {
            MyVars1.singleton = new MyVars1();
            return Host.NewSession();
        }

        /// <summary>Writes a family file in the stand-in's form and loads its type into the project.</summary>
        public static FamilySymbol LoadType(UIApplication uiApp, string family, string type)
        {
            string path = Path.Combine(Path.GetTempPath(), family + ".rfa");
            File.WriteAllText(path, "Category: Doors\nType: " + type + "\n");
            Document doc = uiApp.ActiveUIDocument.Document;
            FamilySymbol symbol;
            using (Transaction t = new Transaction(doc, "load"))
            {
                t.Start();
                doc.LoadFamilySymbol(path, type, out symbol);
                t.Commit();
            }
            return symbol;
        }

    }
}
