/*
 * Drives the add-in's trunking layout code against a simulated Revit session and checks what ends
 * up in the document. Most tests build a project with Mm3 and draw a duct run. They then run
 * CmdRealFamilies.PutLengths through Put and read the placed pieces back with Pieces, which finds
 * them by the ParentElementIdTrunk value each piece carries. The other tests call
 * ElementUpdater1.GetConnectors, the two selection filters and ExtApp's clip helpers directly.
 * Tests share static add-in state, so the assembly attribute turns off parallel runs.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RevitAddinJalvizoTrunking.Tests
{
    /// <summary>The classes the add-in lacked, through the code that calls them.</summary>
    public class ClassesTests
    {
        /// <summary>
        /// Feet per millimetre, since Revit lengths are in feet and a foot is 304.8 mm; 7000 * Mm
        /// is about 22.97 ft, and dividing a coordinate by Mm gives it back in millimetres.
        /// </summary>
        private const double Mm = 1 / 304.8;

        /// <summary>An MM3 project with its families loaded and the range's materials.</summary>
        private static UIApplication Mm3()
        {
            // The MM3 duct type must exist before Trunking.Duct can find it by name, and Load
            // brings in the MM3 families that PutLengths places.
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MM3");
            Document doc = uiApp.ActiveUIDocument.Document;
            Trunking.Load(doc, "MM3");
            using (Transaction t = new Transaction(doc, "materials"))
            {
                t.Start();
                // Only the names matter: the first test finds the charcoal material again by name
                // and expects its id on every piece.
                foreach (string m in new[] { "Jalvizo_White", "Jalvizo_Charcoal", "Jalvizo_LightGrey" }) doc.Add(new Material()).Name = m;
                t.Commit();
            }
            return uiApp;
        }

        /// <summary>
        /// A run's pieces are told apart from other MM3 trunking by matching ParentElementIdTrunk
        /// to the run's id as a string; ordering by Id gives the fixed order that the position and
        /// selection assertions rely on.
        /// </summary>
        private static List<FamilyInstance> Pieces(Document doc, ElementId run)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => f.Symbol.Family.Name == "JALVIZO_MM3_Trunking" && f.LookupParameter("ParentElementIdTrunk").AsString() == run.ToString())
                .OrderBy(f => f.Id).ToList();
        }

        private static bool Put(UIApplication uiApp, Duct run, string spec)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            using (Transaction t = new Transaction(doc, "Swap Trunking"))
            {
                t.Start();
                // Arguments go by position through reflection, so their order and types must match
                // PutLengths: run id, document, false, spec, "0" and the application; it runs
                // inside the open transaction.
                bool ok = (bool)Trunking.RealFamilies("PutLengths", run.Id, doc, false, spec, "0", uiApp);
                t.Commit();
                return ok;
            }
        }

        [Fact]
        public void PutLengthsCutsARunIntoStandardLengthsAndARemainder()
        {
            UIApplication uiApp = Mm3();
            Document doc = uiApp.ActiveUIDocument.Document;
            Duct run = Trunking.Duct(doc, "JALVIZO_Trunking_MM3", 7000 * Mm, "MM3-C-F");

            Assert.True(Put(uiApp, run, "MM3-C-F"));

            List<FamilyInstance> pieces = Pieces(doc, run.Id);
            // A 7000 mm run takes two 3000 mm lengths and a remainder: 7000 - 2 * 3000 = 1000.
            Assert.Equal(new[] { "3000", "3000", "1000" }, pieces.Select(p => p.LookupParameter("Length").AsValueString()));
            // Each piece starts where the one before ends, at X = 0, 3000 and 6000 mm; rounding to
            // three places absorbs the feet round trip.
            Assert.Equal(new[] { 0.0, 3000, 6000 }, pieces.Select(p => System.Math.Round(((LocationPoint)p.Location).Point.X / Mm, 3)));
            Material charcoal = Trunking.Named<Material>(doc, "Jalvizo_Charcoal");
            // For spec MM3-C-F every piece is expected to carry the charcoal centre section,
            // security fittings, no handing and the same spec text.
            Assert.All(pieces, p =>
            {
                Assert.Equal(charcoal.Id, p.LookupParameter("CentreSection").AsElementId());
                Assert.Equal("Yes", p.LookupParameter("SecurityFittings").AsValueString());
                Assert.Equal("No", p.LookupParameter("Handed").AsValueString());
                Assert.Equal("MM3-C-F", p.LookupParameter("Jalvizo Spec").AsString());
            });
            // After placing, the last piece is left as the only selection.
            Assert.Equal(new[] { pieces.Last().Id }, uiApp.ActiveUIDocument.Selection.GetElementIds());
        }

        [Fact]
        public void PutLengthsPlacesThePiecesWhereTheProjectLacksTheColourMaterial()
        {
            // Unlike Mm3, no materials are added, so PutLengths must still succeed without the
            // colour material.
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MM3");
            Document doc = uiApp.ActiveUIDocument.Document;
            Trunking.Load(doc, "MM3");
            Duct run = Trunking.Duct(doc, "JALVIZO_Trunking_MM3", 4000 * Mm, "MM3-W-S");

            Assert.True(Put(uiApp, run, "MM3-W-S"));

            Assert.Equal(new[] { "3000", "1000" }, Pieces(doc, run.Id).Select(p => p.LookupParameter("Length").AsValueString()));
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(-1, 0)]
        public void PutLengthsTurnsEachPieceAlongItsRun(double x, double y)
        {
            UIApplication uiApp = Mm3();
            Document doc = uiApp.ActiveUIDocument.Document;
            Duct run;
            using (Transaction t = new Transaction(doc, "duct"))
            {
                t.Start();
                // Built here because Trunking.Duct only draws along +X; the end point is the unit
                // direction scaled to 4000 mm.
                run = Duct.Create(doc, Trunking.Named<MechanicalSystemType>(doc, "JALVIZO Trunking").Id, Trunking.Named<DuctType>(doc, "JALVIZO_Trunking_MM3").Id,
                    new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId(), XYZ.Zero, new XYZ(x, y, 0) * (4000 * Mm));
                t.Commit();
            }

            Assert.True(Put(uiApp, run, "MM3-W-S"));

            List<FamilyInstance> pieces = Pieces(doc, run.Id);
            Assert.Equal(2, pieces.Count);
            // 4000 mm gives two pieces, and each piece's hand orientation must equal the run
            // direction.
            Assert.All(pieces, p => Assert.True(p.HandOrientation.IsAlmostEqualTo(new XYZ(x, y, 0))));
            // The second piece starts 3000 mm along the run: for (-1,0) that is X = -3000 mm,
            // about -9.84 ft.
            Assert.True(((LocationPoint)pieces[1].Location).Point.IsAlmostEqualTo(new XYZ(x, y, 0) * (3000 * Mm)));
        }

        [Fact]
        public void GetConnectorsGivesARunsEndsAndAFittingsConnectorsWhereItStands()
        {
            UIApplication uiApp = Mm3();
            Document doc = uiApp.ActiveUIDocument.Document;
            // A 2 ft run along X, so its end connectors sit at the origin and at (2,0,0).
            Duct run = Trunking.Duct(doc, "JALVIZO_Trunking_MM3", 2, "MM3-W-S");
            FamilyInstance elbow = Trunking.Place(doc, "MM3IA");
            FamilyInstance bom = Trunking.Place(doc, "MM3(A)");
            using (Transaction t = new Transaction(doc, "move"))
            {
                t.Start();
                // Moving the elbow 5 ft shows that connector origins come back in model
                // coordinates.
                elbow.Location.Move(new XYZ(5, 0, 0));
                t.Commit();
            }

            List<XYZ> ends = ElementUpdater1.GetConnectors(run).Cast<Connector>().Select(c => c.Origin).ToList();
            Assert.True(ends[0].IsAlmostEqualTo(XYZ.Zero) && ends[1].IsAlmostEqualTo(new XYZ(2, 0, 0)));
            List<Connector> cons = ElementUpdater1.GetConnectors(elbow).Cast<Connector>().ToList();
            Assert.Equal(new[] { "End1", "End2" }, cons.Select(c => c.Description));
            // After the move, End1 lies 0.25 ft along X from the elbow's insertion point and End2
            // lies 0.25 ft along Y from it.
            Assert.True(cons[0].Origin.IsAlmostEqualTo(new XYZ(5.25, 0, 0)) && cons[1].Origin.IsAlmostEqualTo(new XYZ(5, 0.25, 0)));
            // A BOM item such as MM3(A) has no connectors, and the call returns null for it.
            Assert.Null(ElementUpdater1.GetConnectors(bom));
        }

        /// <summary>The picks of CmdRealFamilies and Command (both commands are WPF-bound here).</summary>
        [Fact]
        public void PicksPassOnlyWhatEachCommandsFilterAllows()
        {
            UIApplication uiApp = Trunking.Start("JALVIZO_Trunking_MM3");
            Document doc = uiApp.ActiveUIDocument.Document;
            Trunking.Load(doc, "MM3");
            Duct run = Trunking.Duct(doc, "JALVIZO_Trunking_MM3", 2, "MM3-W-S");
            FamilyInstance bom = Trunking.Place(doc, "MM3(A)");
            FamilyInstance elbow = Trunking.Place(doc, "MM3IA");
            Selection sel = uiApp.ActiveUIDocument.Selection;

            // Picks are taken in queue order; SelectionFilter1 rejects the BOM item and passes the
            // elbow and the run, so both come back in pick order.
            sel.Picks.AddRange(new[] { bom.Id, elbow.Id, run.Id });
            IList<Reference> picked = sel.PickObjects(ObjectType.Element, new SelectionFilter1(), "Select Trunking Segments for Real Part Placement.");
            Assert.Equal(new[] { elbow.Id, run.Id }, picked.Select(r => r.ElementId));

            sel.Picks.AddRange(new[] { bom.Id, elbow.Id });
            // SelectionFilter2 rejects both the BOM item and the elbow, so this single pick ends
            // cancelled.
            Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => sel.PickObject(ObjectType.Element, new SelectionFilter2(), "Select Trunking Segment for Options Replacement."));
            sel.Picks.AddRange(new[] { elbow.Id, run.Id });
            // The elbow is rejected first, so the run is the pick returned.
            Assert.Equal(run.Id, sel.PickObject(ObjectType.Element, new SelectionFilter2(), "Select Trunking Segment for Options Replacement.").ElementId);
        }

        [Fact]
        public void BomItemsAreAddedWithTheirCountsAndOutliveTheRealPieces()
        {
            UIApplication uiApp = Mm3();
            Document doc = uiApp.ActiveUIDocument.Document;
            Duct run = Trunking.Duct(doc, "JALVIZO_Trunking_MM3", 7000 * Mm, "MM3-W-S");
            Assert.True(Put(uiApp, run, "MM3-W-S"));
            using (Transaction t = new Transaction(doc, "clips"))
            {
                t.Start();
                // Expected to place a single MM3(A) item linked to the run, holding quantity 2.5
                // and the given model reference and number.
                ExtApp.addclipsLen(run.Id, doc, "MM3", "(A)", 2.5, 1, "Trunk", "MM3 Trunking", "MM3");
                t.Commit();
            }
            FamilyInstance item = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(f => f.Symbol.Name == "MM3(A)");
            Assert.Equal(run.Id.ToString(), item.LookupParameter("ParentElementIdTrunk").AsString());
            Assert.Equal(2.5, item.LookupParameter("Quantity").AsDouble());
            Assert.Equal("MM3 Trunking", item.LookupParameter("ModelReference").AsString());
            Assert.Equal("MM3", item.LookupParameter("ModelNumber").AsString());
            // The item sits at the origin, raised 0.001 ft.
            Assert.True(((LocationPoint)item.Location).Point.IsAlmostEqualTo(new XYZ(0, 0, 0.001)));

            using (Transaction t = new Transaction(doc, "real"))
            {
                t.Start();
                // deleteclipsReal removes the run's real pieces but leaves the BOM item, which
                // still resolves by id afterwards.
                ExtApp.deleteclipsReal(run.Id, doc);
                t.Commit();
            }
            Assert.Empty(Pieces(doc, run.Id));
            Assert.NotNull(doc.GetElement(item.Id));
        }

        [Fact]
        public void AddClipsPlacesTheClipsOfAFamilyWhoseTypeLacksTheSuffix()
        {
            UIApplication uiApp = Mm3();
            Document doc = uiApp.ActiveUIDocument.Document;
            Duct run = Trunking.Duct(doc, "JALVIZO_Trunking_MM3", 2, "MM3-W-S");
            // The family file carries the "(A)" suffix but its type is plain MM3CLIP, which is the
            // case under test.
            Trunking.LoadFile(doc, "MM3CLIP(A).rfa", "Category: Duct Accessories\nType: MM3CLIP\nParameter: ParentElementIdTrunk String\n");
            using (Transaction t = new Transaction(doc, "clips"))
            {
                t.Start();
                // Passing 2 here yields two clip instances, each linked back to the run by its id.
                ExtApp.addclips(run.Id, doc, "MM3CLIP", "(A)", 2, 1, "Trunk");
                t.Commit();
            }
            List<FamilyInstance> clips = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(f => f.Symbol.Name == "MM3CLIP").ToList();
            Assert.Equal(2, clips.Count);
            Assert.All(clips, c => Assert.Equal(run.Id.ToString(), c.LookupParameter("ParentElementIdTrunk").AsString()));
        }
    }
}
