using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.StandIn;
using Autodesk.Revit.UI;

namespace RevitAddinJalvizoTrunking.Tests
{
    /// <summary>
    /// A project holding the Jalvizo defaults that the template brings (the "Jalvizo Spec"
    /// parameter on ducts, duct fittings and duct accessories, the system type "JALVIZO Trunking",
    /// a plain duct type first and the trunking duct types), with the catalogue read.
    /// </summary>
    static class Trunking
    {
        public static UIApplication Start(params string[] ductTypes)
        {
            ExtApp.SWVer = "2020";
            ExtApp.Openxmlfile(out ExtApp.xmlfile);
            UIApplication uiApp = Host.NewSession();
            Document doc = uiApp.ActiveUIDocument.Document;
            using (Transaction t = new Transaction(doc, "Jalvizo defaults"))
            {
                t.Start();
                CategorySet cats = new CategorySet();
                foreach (BuiltInCategory c in new[] { BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_DuctFitting, BuiltInCategory.OST_DuctAccessory })
                    cats.Insert(Category.GetCategory(doc, c));
                doc.ParameterBindings.Insert(new ExternalDefinition("Jalvizo Spec", StorageType.String), new InstanceBinding(cats));
                doc.Add(new MechanicalSystemType()).Name = "JALVIZO Trunking";
                doc.Add(new DuctType()).Name = "Rectangular Duct";
                foreach (string name in ductTypes) doc.Add(new DuctType()).Name = name;
                t.Commit();
            }
            return uiApp;
        }

        public static T Named<T>(Document doc, string name) where T : Element
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<Element>().FirstOrDefault(e => e.Name == name) as T;
        }

        /// <summary>A duct of the type along X, length in feet, with the spec set.</summary>
        public static Duct Duct(Document doc, string type, double length, string spec)
        {
            using (Transaction t = new Transaction(doc, "duct"))
            {
                t.Start();
                Duct d = Autodesk.Revit.DB.Mechanical.Duct.Create(doc, Named<MechanicalSystemType>(doc, "JALVIZO Trunking").Id, Named<DuctType>(doc, type).Id,
                    new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElementId(), XYZ.Zero, new XYZ(length, 0, 0));
                d.LookupParameter("Jalvizo Spec").Set(spec);
                t.Commit();
                return d;
            }
        }

        /// <summary>Loads the range's families from Resources as putit does.</summary>
        public static void Load(Document doc, string range)
        {
            using (Transaction t = new Transaction(doc, "Load Family"))
            {
                t.Start();
                ExtApp.CheckDependants(doc, range);
                t.Commit();
            }
        }

        /// <summary>Writes a family file in the stand-in's text form to the temp folder and loads it.</summary>
        public static void LoadFile(Document doc, string fileName, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), fileName);
            File.WriteAllText(path, text);
            using (Transaction t = new Transaction(doc, "load"))
            {
                t.Start();
                Family f;
                doc.LoadFamily(path, out f);
                t.Commit();
            }
        }

        public static FamilyInstance Place(Document doc, string type)
        {
            using (Transaction t = new Transaction(doc, "place"))
            {
                t.Start();
                FamilySymbol fs = Named<FamilySymbol>(doc, type);
                fs.Activate();
                FamilyInstance fi = doc.Create.NewFamilyInstance(XYZ.Zero, fs, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                t.Commit();
                return fi;
            }
        }

        /// <summary>A static method of CmdRealFamilies (an internal class).</summary>
        public static object RealFamilies(string method, params object[] args)
        {
            return typeof(ExtApp).Assembly.GetType("RevitAddinJalvizoTrunking.CmdRealFamilies").GetMethod(method).Invoke(null, args);
        }

        public static string Dir { get { return Path.GetDirectoryName(typeof(ExtApp).Assembly.Location); } }
    }
}
