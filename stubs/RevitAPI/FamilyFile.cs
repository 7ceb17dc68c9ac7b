// Stand-in for Revit's family loading: reads a .rfa written in the plain text form below.
//
//   # comment
//   Category: Generic Models          (a category as Revit's UI names it)
//   Type: <type name>                 (one line per type)
//   Parameter: <name> [String|Double|Integer|ElementId|Length|YesNo]   (instance parameters)
//   PartType: Elbow                   (an MEP fitting: Elbow, Tee, Cross, TapPerpendicular, ...)
//   Connector: <description> <x> <y> <z>   (an MEP connector at that point of the family, in feet;
//                                     it faces out from the family's origin)
//   TypeParameter: <name> <text>      (a text parameter of every type, such as Manufacturer)
//
// The family takes its name from the file name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class FamilyFile
    {
        /// <summary>
        /// Loads the family (only the type named typeName, when one is named). Returns the types
        /// loaded, or null when nothing was loaded: no such file, or a family already there that
        /// the options do not reload.
        /// </summary>
        public static List<FamilySymbol> Load(Document doc, string path, string typeName, IFamilyLoadOptions options, out Family family)
        {
            doc.RequireTransaction();
            family = null;
            if (!File.Exists(path)) return null;
            string category = "Generic Models";
            List<string> types = new List<string>();
            List<string[]> parameters = new List<string[]>(), connectors = new List<string[]>();
            string partType = null;
            List<string[]> typeParameters = new List<string[]>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                if (line.StartsWith("#") || colon < 0) continue;
                string key = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (key == "Category") category = value;
                else if (key == "Type") types.Add(value);
                else if (key == "Parameter") parameters.Add(value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                else if (key == "PartType") partType = value;
                else if (key == "Connector") connectors.Add(value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                else if (key == "TypeParameter") typeParameters.Add(value.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries));
            }
            string name = Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
            Family existing = doc.Elements.OfType<Family>().FirstOrDefault(f => f.Name == name);
            if (existing != null)
            {
                bool overwrite;
                if (options == null || !options.OnFamilyFound(true, out overwrite)) return null;
                family = existing;
            }
            else
            {
                family = doc.Add(new Family { Category = Category.GetCategory(doc, CategoryNames.Parse(category)) });
                family.Name = name;
                foreach (string[] p in parameters)
                {
                    string kind = p.Length > 1 ? p[1] : "String";
                    family.instanceParameters.Add(Tuple.Create(p[0], kind == "Length" ? StorageType.Double : kind == "YesNo" ? StorageType.Integer : (StorageType)Enum.Parse(typeof(StorageType), kind), kind == "Length"));
                    if (kind == "YesNo") family.yesNo.Add(p[0]);
                }
                if (partType != null) family.partType = (PartType)Enum.Parse(typeof(PartType), partType);
                foreach (string[] c in connectors)
                    family.connectors.Add(Tuple.Create(c[0], new XYZ(double.Parse(c[1], CultureInfo.InvariantCulture), double.Parse(c[2], CultureInfo.InvariantCulture), double.Parse(c[3], CultureInfo.InvariantCulture))));
            }
            List<FamilySymbol> loaded = new List<FamilySymbol>();
            foreach (string t in types.Where(t => typeName == null || t == typeName))
            {
                Family f = family;
                FamilySymbol symbol = doc.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Family == f && s.Name == t);
                if (symbol == null)
                {
                    symbol = doc.Add(new FamilySymbol { Family = family, Category = family.Category });
                    symbol.Name = t;
                    foreach (string[] p in typeParameters) symbol.AddParameter(p[0], StorageType.String).Set(p.Length > 1 ? p[1] : "");
                }
                loaded.Add(symbol);
            }
            return loaded;
        }
    }
}
