/*
 * Checks the Jalvizo add-in's rules one by one: catalogue lookups of tray sizes and fittings,
 * placing and removing BOM items, loading the BOM families, the tray and binding checks,
 * licence-code digits, the coupler setting's fallback and the spreadsheet column step.
 */
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Xunit;
using Tests.Shared;

namespace RevitAddinJalvizo.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Each lookup gets a freshly loaded catalogue from Openxmlfile.
        /// </summary>
        private static XmlDocument Catalogue()
        {
            XmlDocument xml;
            ElementUpdater1MWT.Openxmlfile(out xml);
            return xml;
        }

        [Fact]
        public void TrayCatalogueFindsAStandardSizeOnly()
        {
            string p1, p2, p3, p4, p5, p6, p7, p8, t1, t2, t3, t4, t5, t6, t7;
            bool found;
            ElementUpdater1MWT.readxmltray("55 mmx100 mm", Catalogue(), out p1, out p2, out p3, out p4, out p5, out p6, out p7, out p8, out found, out t1, out t2, out t3, out t4, out t5, out t6, out t7);
            Assert.True(found);
            Assert.Equal("MC55100", p1);
            Assert.Equal("3000", p4);
            Assert.Equal("2", t2);
            // A size missing from the catalogue gives found false and empty outs, as p1 shows.
            ElementUpdater1MWT.readxmltray("55 mmx120 mm", Catalogue(), out p1, out p2, out p3, out p4, out p5, out p6, out p7, out p8, out found, out t1, out t2, out t3, out t4, out t5, out t6, out t7);
            Assert.False(found);
            Assert.Equal("", p1);
        }

        [Fact]
        public void FittingCatalogueFindsAStandardPartOnly()
        {
            string len, a, b, c, d, e, f, g, h;
            bool found;
            ElementUpdater2MWT.readxmlFitting("Reducers", "MC55100-200", Catalogue(), out len, out a, out b, out c, out d, out e, out f, out g, out h, out found);
            Assert.True(found);
            Assert.Equal("--", len);
            ElementUpdater2MWT.readxmlFitting("Small_Radius_Bend", "MCG55100", Catalogue(), out len, out a, out b, out c, out d, out e, out f, out g, out h, out found);
            Assert.False(found);
        }

        [Fact]
        public void AddclipsPlacesTaggedItemsAndDeleteclipsRemovesOnlyThatParents()
        {
            Project p = new Project();
            // tray starts at 1000 mm and gets its items first, so the first instance collected is
            // one of its three, set at the tray's start: 1000 / 304.8 ≈ 3.281 feet in X.
            CableTray tray = p.Tray(1000, 3000), other = p.Tray(0, 3000);
            p.Clips(tray.Id, "MCD55(A)", 3);
            p.Clips(other.Id, "MCD55(A)", 1);
            FamilyInstance first = new FilteredElementCollector(p.Doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().First();
            Assert.Equal(3, p.ClipsOf(tray.Id));
            Assert.Equal("MCD55(A)", first.Symbol.Name);
            Assert.Equal(-20, ((LocationPoint)first.Location).Point.Z, 6);
            Assert.Equal(1000 / 304.8, ((LocationPoint)first.Location).Point.X, 6);

            // An unknown family prints a message instead of throwing and places nothing, so tray
            // keeps 3.
            string shown = Commands.Console(() => p.Clips(tray.Id, "MCX(A)", 1));
            Assert.Contains("Family 'MCX(A)' not found.", shown);
            Assert.Equal(3, p.ClipsOf(tray.Id));

            // deleteclips removes only the items whose ParentElementId is tray's, leaving the
            // single item on other.
            p.Edit(() => ElementUpdater2MWT.deleteclips(tray.Id, p.Doc));
            Assert.Equal(0, p.ClipsOf(tray.Id));
            Assert.Equal(1, p.ClipsOf(other.Id));
        }

        [Fact]
        public void CheckDependantsLoadsTheMissingFamilies()
        {
            Project p = new Project();
            bool ok = false;
            // CheckDependants runs inside the transaction Edit opens; it reports true and leaves
            // 23 families loaded, with MCD106(A) among their types.
            p.Edit(() => ok = ExtCmd4.CheckDependants(p.Doc));
            Assert.True(ok);
            Assert.Equal(23, new FilteredElementCollector(p.Doc).OfClass(typeof(Family)).Count());
            Assert.NotNull(new FilteredElementCollector(p.Doc).OfClass(typeof(FamilySymbol)).FirstOrDefault(s => s.Name == "MCD106(A)"));
        }

        [Fact]
        public void IsCableTrayAcceptsTraysOnly()
        {
            Project p = new Project();
            Assert.True(ExtCmd4.IsCableTray(p.Tray(0, 1000).Id, p.Doc));
            // The active view's id names a real element that is not a tray, and it is refused.
            Assert.False(ExtCmd4.IsCableTray(p.Doc.ActiveView.Id, p.Doc));
        }

        [Fact]
        public void GetBindingFindsABoundParameterByName()
        {
            BindingMap map = new Project().Doc.ParameterBindings;
            Assert.IsType<InstanceBinding>(ExtCmd4.GetBinding(map, "Code No"));
            // Code, a prefix of Code No, finds no binding, so the name must match whole.
            Assert.Null(ExtCmd4.GetBinding(map, "Code"));
        }

        [Fact]
        public void LicenceCodeHalvesMustBePlainNumbers()
        {
            Assert.True(Register.IsNumeric("24690"));
            // Also refused are forms that ordinary number parsing accepts: NaN, Infinity, a minus
            // sign and exponent notation, as well as the empty string.
            foreach (string half in new[] { "NaN", "Infinity", "-1", "1e5", "" })
                Assert.False(Register.IsNumeric(half), half);
        }

        [Fact]
        public void CouplerSettingStartsAtTheMcqcFallback()
        {
            // With no Type stored, the coupler type falls back to MCQC.
            Assert.Equal("MCQC", Commands.Setting(typeof(ExtApp), "Type"));
        }

        [Theory]
        [InlineData("AZ7", "BA7")]
        [InlineData("ZZ1", "AAA1")]
        [InlineData("B", null)]
        public void IncrementXLColumnMovesOneColumnRight(string from, string to)
        {
            Assert.Equal(to, ExtCmd5.IncrementXLColumn(from));
        }
    }
}
