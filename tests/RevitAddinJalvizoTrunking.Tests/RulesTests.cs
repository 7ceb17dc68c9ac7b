/*
 * Checks the add-in's catalogue and family rules. It covers loading a range's dependent families,
 * finding fittings in the XML catalogue ExtApp reads and making a duct type the routing default.
 * It also covers drawing a starter duct, swapping a layout fitting for its real type, building
 * descriptions and part numbers from spec fields, and removing BOM items when their parent is
 * deleted. Each test begins with Trunking.Start, which sets the 2020 folder and reads the
 * catalogue before any lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Xunit;
using Tests.Shared;

namespace RevitAddinJalvizoTrunking.Tests
{
    public class RulesTests
    {
        /// <summary>The ranges of the ribbon's split button.</summary>
        private static readonly string[] Ranges = { "ME3", "MEC3", "MTD3", "MTDQ3", "MTS3", "MTD4", "MTDQ4", "MTS4", "MT60", "MT105", "MM1", "MM2", "MM3", "MM4" };

        [Fact]
        public void CheckDependantsLoadsTheRangesFamiliesTheDocumentLacks()
        {
            Document doc = Trunking.Start().ActiveUIDocument.Document;
            using (Transaction t = new Transaction(doc, "older family"))
            {
                t.Start();
                // A family with no types already named MT60J(A) is added first, so the checks
                // below show how loading treats a name the document already holds.
                doc.Add(new Family { Category = Category.GetCategory(doc, BuiltInCategory.OST_DuctAccessory) }).Name = "MT60J(A)";
                t.Commit();
            }
            using (Transaction t = new Transaction(doc, "Load Family"))
            {
                t.Start();
                Assert.True(ExtApp.CheckDependants(doc, "MT60"));
                t.Commit();
            }
            List<Element> families = new FilteredElementCollector(doc).OfClass(typeof(Family)).ToList();
            // Every .rfa in the MT60 folder must appear exactly once as a family, so nothing is
            // loaded twice.
            foreach (string file in Directory.GetFiles(Path.Combine(Trunking.Dir, "Resources", "Dependent", "Families", "2020", "MT60"), "*.rfa"))
                Assert.Single(families, f => f.Name == Path.GetFileNameWithoutExtension(file));
            Assert.NotNull(Trunking.Named<FamilySymbol>(doc, "MT60(A)"));
            Assert.NotNull(Trunking.Named<FamilySymbol>(doc, "MT60IA"));
            foreach (string screening in new[] { "Screening", "ScreeningExt" })
                Assert.NotNull(Trunking.Named<FamilySymbol>(doc, ExtApp.getsizesnode("MT60", "Joint").ParentNode[screening].GetAttribute("name") + "(A)"));
            // The family that was already present still has no type of that name after loading.
            Assert.Null(Trunking.Named<FamilySymbol>(doc, "MT60J(A)"));
        }

        [Fact]
        public void GetSizesNodeFindsEveryFittingOfEachRangeAndReportsAMissingOne()
        {
            Trunking.Start();
            foreach (string range in Ranges)
            {
                // Nine fittings per range, 126 lookups across the fourteen ranges.
                foreach (string fitting in new[] { "AngleInt", "AngleExt", "FlatAngleUp", "FlatAngleDn", "FlatTeeUp", "FlatTeeDn", "Joint", "EndCoverLeft", "EndCoverRight" })
                {
                    XmlNode node = ExtApp.getsizesnode(range, fitting);
                    Assert.NotEmpty(node["PtNo"].FirstChild.Value);
                    Assert.NotEmpty(node["Desc"].FirstChild.Value);
                    // The real family file comes from the node's parent: RealFolder gives the
                    // folder, and RealName + "_" + fitting + ".rfa" gives the file; the message
                    // names any failing range and fitting.
                    Assert.True(File.Exists(Path.Combine(Trunking.Dir, "Resources", "Dependent", "Families", "2020", node.ParentNode["RealFolder"].InnerText, node.ParentNode["RealName"].InnerText + "_" + fitting + ".rfa")), range + " " + fitting);
                }
            }
            // A name with a ~3 suffix is a separate catalogue entry, and MTD4 has one.
            Assert.Equal("MTD4FTU~3", ExtApp.getsizesnode("MTD4", "FlatTeeUp~3")["PtNo"].InnerText);
            XmlNode missing = new XmlDocument();
            // MM1 lacks that entry, so the lookup prints the message and returns null.
            string shown = Commands.Console(() => missing = ExtApp.getsizesnode("MM1", "FlatTeeUp~3"));
            Assert.Null(missing);
            Assert.Contains("Fitting not found in xml file.", shown);
        }

        [Fact]
        public void GetDuctTypeDocumentMakesTheNamedDuctTypeTheRoutingDefault()
        {
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MT60");
            Document doc = uiApp.ActiveUIDocument.Document;
            ElementId plain = doc.GetDefaultElementTypeId(ElementTypeGroup.DuctType);
            // The MM1 type is absent from this project, so the call returns null and leaves the
            // default duct type unchanged.
            Assert.Null(ExtCmd1.GetDuctTypeDocument(doc, uiApp, "JALVIZO_Trunking_MM1"));
            Assert.Equal(plain, doc.GetDefaultElementTypeId(ElementTypeGroup.DuctType));
            // For a type found by name, the call returns its id and also makes it the document's
            // default duct type.
            ElementId id = ExtCmd1.GetDuctTypeDocument(doc, uiApp, "JALVIZO_Trunking_MT60");
            Assert.Equal(Trunking.Named<DuctType>(doc, "JALVIZO_Trunking_MT60").Id, id);
            Assert.Equal(id, doc.GetDefaultElementTypeId(ElementTypeGroup.DuctType));
        }

        [Fact]
        public void PlaceTrunkingDuctDrawsTheSelectedStarterDuctWithItsSizesAndSpec()
        {
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MT105");
            Document doc = uiApp.ActiveUIDocument.Document;
            ElementId type = Trunking.Named<DuctType>(doc, "JALVIZO_Trunking_MT105").Id;
            // Sizes are passed as catalogue text in millimetres with the width first; the last
            // argument is the system type found by name.
            ExtCmd1.PlaceTrunkingDuct(uiApp, "JALVIZO_Trunking_MT105", type, "MT105", new List<string> { "105 mm", "50 mm" }, ExtCmd1.getsys(doc, "JALVIZO Trunking"));
            Duct duct = new FilteredElementCollector(doc).OfClass(typeof(Duct)).FirstElement() as Duct;
            Assert.Equal(type, duct.GetTypeId());
            // In a floor plan the catalogue's width goes to the duct's height.
            Assert.Equal(105, Math.Round(duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).AsDouble() * 304.8));
            // Multiplying by 304.8 turns feet back into millimetres, and rounding absorbs the
            // conversion error.
            Assert.Equal(50, Math.Round(duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsDouble() * 304.8));
            Assert.Equal("MT105", duct.LookupParameter("Jalvizo Spec").AsString());
            Assert.Equal(new[] { duct.Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());
        }

        [Fact]
        public void SwapFamGivesALayoutFittingTheRealTypeItsSpecNames()
        {
            Document doc = Trunking.Start().ActiveUIDocument.Document;
            Trunking.Load(doc, "MTD3");
            Trunking.LoadFile(doc, "JALVIZO_Layout_MTD3.rfa", "Category: Duct Fittings\nPartType: Elbow\nType: MTD3 Layout Angle\n");
            FamilyInstance fi = Trunking.Place(doc, "MTD3 Layout Angle");
            using (Transaction t = new Transaction(doc, "Swap Fittings"))
            {
                t.Start();
                // The size text is set before the swap so the test can show that the swap keeps
                // it.
                fi.AddParameter(BuiltInParameter.RBS_START_DIMENSION_COMMONUSE_NAME, "Size", StorageType.String).Set("150 mmx50 mm");
                // For this dash-separated spec, the swap leaves the fitting with the second field,
                // MTD3EA, as its type and JALVIZO_MTD3_AngleExt as its family.
                Trunking.RealFamilies("swapFam", doc, "MTD3-MTD3EA-AngleExt-90-000W-", fi.Id);
                t.Commit();
            }
            Assert.Equal("MTD3EA", fi.Symbol.Name);
            Assert.Equal("JALVIZO_MTD3_AngleExt", fi.Symbol.Family.Name);
            Assert.Equal("150 mmx50 mm", fi.get_Parameter(BuiltInParameter.RBS_START_DIMENSION_COMMONUSE_NAME).AsString());
        }

        [Fact]
        public void PutLengthsReportsTheRangesMissingTrunkingFamily()
        {
            // The MM1 duct type exists, but the MM1 families were never loaded, so PutLengths has
            // no trunking family to place.
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MM1");
            Document doc = uiApp.ActiveUIDocument.Document;
            Duct duct = Trunking.Duct(doc, "JALVIZO_Trunking_MM1", 5, "MM1-000W-");
            bool ok = true;
            // The transaction is opened inside Console so that the message PutLengths prints is
            // captured.
            string shown = Commands.Console(() =>
            {
                using (Transaction t = new Transaction(doc, "Swap Trunking"))
                {
                    t.Start();
                    ok = (bool)Trunking.RealFamilies("PutLengths", duct.Id, doc, false, "MM1-000W-", "0", uiApp);
                    t.Commit();
                }
            });
            Assert.False(ok);
            Assert.Contains("Cannot find JALVIZO_MM1_Trunking Family.", shown);
        }

        [Fact]
        public void SpecRulesAddTheOptionsToDescriptionAndPartNumber()
        {
            // Fitting specs are six-field arrays and trunking specs three-field ones; the second
            // argument selects which kind is read.
            string[] elbow = { "MTD3", "MTD3EA", "AngleExt", "135", "001W", "MGF" };
            Assert.Equal("MTD3 External Angle Antimicrobial, Fabricated angle 135°, + Data Guides + Security Fittings.", ElementUpdater1.getDesc(elbow, "Elbow", "MTD3 External Angle"));
            Assert.Equal("MTD3EAAMFP135-DG-SF", ElementUpdater1.getPtno(elbow, "Elbow"));
            string[] square = { "MTD3", "MTD3IA", "AngleInt", "90", "000W", "" };
            // With 90, 000W and an empty last field, the description and part number stay at their
            // base form.
            Assert.Equal("MTD3 Internal Angle.", ElementUpdater1.getDesc(square, "Elbow", "MTD3 Internal Angle"));
            Assert.Equal("MTD3IA", ElementUpdater1.getPtno(square, "Elbow"));
            string[] mini = { "MM2", "000G", "S" };
            Assert.Equal("Jalvizo MM2 Trunking Light Grey, + Self Adhesive.", ElementUpdater1.getDesc(mini, "Trunk", "Jalvizo MM2 Trunking"));
            // For trunking the part number is not just the range plus codes: MM2 with 000G and S
            // gives MMS2LGL, while MTD3 with 000C and S gives MTD3C-SA.
            Assert.Equal("MMS2LGL", ElementUpdater1.getPtno(mini, "Trunk"));
            Assert.Equal("MTD3C-SA", ElementUpdater1.getPtno(new[] { "MTD3", "000C", "S" }, "Trunk"));
        }

        [Fact]
        public void DeletingTrunkingOrAFittingRemovesItsBomItems()
        {
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MT60");
            Document doc = uiApp.ActiveUIDocument.Document;
            Trunking.Load(doc, "MT60");
            Duct duct = Trunking.Duct(doc, "JALVIZO_Trunking_MT60", 10, "MT60-000W-");
            FamilyInstance fitting = Trunking.Place(doc, "MT60IA");
            using (Transaction t = new Transaction(doc, "BOM"))
            {
                t.Start();
                // One BOM item is linked to the duct and one to the fitting, which gives the count
                // of 2 checked below.
                ExtApp.addclipsLen(duct.Id, doc, "MT60", "(A)", 1.02, 2, "Duct", "Jalvizo MT60 60 x 60 Maxi Trunking.", "MT60");
                ExtApp.addclipsLen(fitting.Id, doc, "MT60J", "(A)", 1, 6, "Fitting", "MT60 Joint", "MT60J");
                t.Commit();
            }
            // Fresh GUIDs give each updater its own id; updater1 is triggered by deleted duct
            // fittings and updater2 by deleted duct curves.
            ElementUpdater1 updater1 = new ElementUpdater1(new AddInId(Guid.NewGuid()));
            ElementUpdater2 updater2 = new ElementUpdater2(new AddInId(Guid.NewGuid()));
            UpdaterRegistry.RegisterUpdater(updater1, true);
            UpdaterRegistry.RegisterUpdater(updater2, true);
            try
            {
                UpdaterRegistry.AddTrigger(updater1.GetUpdaterId(), new ElementCategoryFilter(BuiltInCategory.OST_DuctFitting), Element.GetChangeTypeElementDeletion());
                UpdaterRegistry.AddTrigger(updater2.GetUpdaterId(), new ElementCategoryFilter(BuiltInCategory.OST_DuctCurves), Element.GetChangeTypeElementDeletion());
                Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Count(e => e.LookupParameter("ParentElementIdTrunk") != null));
                using (Transaction t = new Transaction(doc, "delete"))
                {
                    t.Start();
                    // Deleting both parents fires both triggers, and the linked items are expected
                    // to be gone once the transaction commits.
                    doc.Delete(duct.Id);
                    doc.Delete(fitting.Id);
                    t.Commit();
                }
                Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Where(e => e.LookupParameter("ParentElementIdTrunk") != null));
            }
            finally
            {
                // Unregistering in finally keeps these updaters from firing in later tests, which
                // use the same static registry.
                UpdaterRegistry.UnregisterUpdater(updater1.GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(updater2.GetUpdaterId());
            }
        }
    }
}
