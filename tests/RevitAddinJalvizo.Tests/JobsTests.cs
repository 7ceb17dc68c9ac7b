using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using Xunit;

namespace RevitAddinJalvizo.Tests
{
    public class JobsTests
    {
        [Fact]
        public void ExportWritesEveryScheduleLineOnMainAndContinuationSheets()
        {
            Project p = new Project();
            string dir = Path.Combine(Path.GetTempPath(), "jalvizo-export");
            Directory.CreateDirectory(dir);
            p.Doc.PathName = Path.Combine(dir, "Job.rvt");
            // Twenty 3000 mm trays coded MC55100 to MC55119, each with one MCQC(A) item, make 40
            // lines: the trays from the SWCT schedule first, then the items from Parts.
            for (int i = 0; i < 20; i++)
            {
                CableTray tray = p.Tray(i * 5000, 3000);
                p.Edit(() => tray.LookupParameter("Code No").Set("MC55" + (100 + i)));
                p.Clips(tray.Id, "MCQC(A)", 1);
            }
            p.Edit(() =>
            {
                ViewSchedule swct = ViewSchedule.CreateSchedule(p.Doc, new ElementId(BuiltInCategory.OST_CableTray));
                swct.Name = "Jalvizo Enquiry (SWCT)";
                swct.Fields.AddRange(new[] { "Code No", "Length" });
                ViewSchedule parts = ViewSchedule.CreateSchedule(p.Doc, new ElementId(BuiltInCategory.OST_GenericModel));
                parts.Name = "Jalvizo Enquiry (Parts)";
                parts.Fields.AddRange(new[] { "Family", "ParentElementId" });
            });

            string shown;
            Assert.Equal(Result.Succeeded, p.Run(new ExtCmd5(), out shown));

            using (ExcelPackage xl = new ExcelPackage(new FileInfo(p.Doc.PathName + ".xlsx")))
            {
                // Main holds 30 lines from A10, the first continuation sheet the other 10 from A5.
                ExcelWorksheet main = xl.Workbook.Worksheets["Main"], cont = xl.Workbook.Worksheets["Continuation-0"];
                Assert.Equal("1", main.Cells["A10"].Text);
                Assert.Equal("MC55100", main.Cells["B10"].Text);
                Assert.Equal("3000", main.Cells["C10"].Text);
                Assert.Equal("MC55119", main.Cells["B29"].Text);
                Assert.Equal("MCQC(A)", main.Cells["B30"].Text);
                Assert.Equal("30", main.Cells["A39"].Text);
                Assert.Equal("31", cont.Cells["A5"].Text);
                Assert.Equal("40", cont.Cells["A14"].Text);
                Assert.Equal("MCQC(A)", cont.Cells["B14"].Text);
                Assert.Equal("", cont.Cells["A15"].Text);
                Assert.Equal("Continuation", xl.Workbook.Worksheets.Last().Name);
            }
        }

        [Fact]
        public void ExportOfAProjectNotYetSavedFails()
        {
            string shown;
            // A new Project's document never gets a PathName, and ExtCmd5 fails on an unsaved
            // project with this message.
            Assert.Equal(Result.Failed, new Project().Run(new ExtCmd5(), out shown));
            Assert.Contains("The Project must be saved before using this command.", shown);
        }

        [Fact]
        public void OpenEnquiryWithNoExportSaysItIsNotFound()
        {
            Project p = new Project();
            // The jalvizo-none folder is never created, so no export can exist there; ExtCmd6
            // still returns Succeeded and only prints the miss.
            p.Doc.PathName = Path.Combine(Path.GetTempPath(), "jalvizo-none", "Job.rvt");
            string shown;
            Assert.Equal(Result.Succeeded, p.Run(new ExtCmd6(), out shown));
            Assert.Contains(p.Doc.PathName + ".xlsx Not found.", shown);
        }

        [Fact]
        public void DeletingATrayOrFittingRemovesItsBomItems()
        {
            Project p = new Project();
            CableTray tray = p.Tray(0, 3000), other = p.Tray(5000, 3000);
            // tray carries two MCQC(A) items and other one; the item on other must survive the
            // delete.
            p.Clips(tray.Id, "MCQC(A)", 2);
            p.Clips(other.Id, "MCQC(A)", 1);
            string rfa = Path.Combine(Path.GetTempPath(), "Jalvizo Cable Tray Horizontal Bend.rfa");
            File.WriteAllText(rfa, "Category: Cable Tray Fittings\nType: Standard\n");
            FamilyInstance bend = null;
            p.Edit(() =>
            {
                FamilySymbol s;
                p.Doc.LoadFamilySymbol(rfa, "Standard", out s);
                s.Activate();
                bend = p.Doc.Create.NewFamilyInstance(new XYZ(20, 0, 0), s, StructuralType.NonStructural);
            });
            // Two MCCA(A) items hang on the bend, tagged Fitting rather than the default Tray.
            p.Clips(bend.Id, "MCCA(A)", 2, "Fitting");

            // Registered as ExtApp.OnStartup registers them.
            AddInId addin = new AddInId(Guid.NewGuid());
            ElementUpdater1MWT u1 = new ElementUpdater1MWT(addin);
            ElementUpdater2MWT u2 = new ElementUpdater2MWT(addin);
            // UpdaterRegistry is static, so the updaters are registered only around the delete and
            // unregistered in finally: the placements above run no updater, and later tests do not
            // meet these ones.
            UpdaterRegistry.RegisterUpdater(u1);
            UpdaterRegistry.RegisterUpdater(u2);
            foreach (var t in new[] { Tuple.Create(u1.GetUpdaterId(), BuiltInCategory.OST_CableTray), Tuple.Create(u2.GetUpdaterId(), BuiltInCategory.OST_CableTrayFitting) })
                foreach (ChangeType c in new[] { Element.GetChangeTypeElementAddition(), Element.GetChangeTypeElementDeletion(), Element.GetChangeTypeGeometry(), Element.GetChangeTypeAny() })
                    UpdaterRegistry.AddTrigger(t.Item1, new ElementCategoryFilter(t.Item2), c);
            try
            {
                // At this commit the registry hands u1 the deleted tray and u2 the deleted bend,
                // matching each on its category as it was before the delete.
                p.Edit(() => p.Doc.Delete(new[] { tray.Id, bend.Id }));
            }
            finally
            {
                UpdaterRegistry.UnregisterUpdater(u1.GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(u2.GetUpdaterId());
            }
            Assert.Equal(0, p.ClipsOf(tray.Id));
            Assert.Equal(0, p.ClipsOf(bend.Id));
            Assert.Equal(1, p.ClipsOf(other.Id));
        }
    }
}
