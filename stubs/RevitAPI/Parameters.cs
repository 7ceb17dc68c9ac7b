// Stand-in for the Revit API's project parameters: definitions, shared parameter files, category
// sets, bindings and the document's BindingMap, and Autodesk.Revit.Creation.Application (app.Create).
// A definition bound to categories gives each element of those categories (instances for an
// instance binding, types for a type binding) a parameter of that name, now and when added later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// This stub has two members, while Revit's BuiltInParameterGroup names many more groups.
    /// </summary>
    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100 }

    public class ExternalDefinition : Definition
    {
        /// <summary>A definition as a shared parameter file gives it (the host's part).</summary>
        public ExternalDefinition(string name, StorageType type, bool isLength = false) : base(name)
        {
            StorageType = type;
            IsLength = isLength;
        }

        internal StorageType StorageType { get; private set; }
        internal bool IsLength { get; private set; }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; private set; }
        public List<Definition> Definitions { get; } = new List<Definition>();
    }

    /// <summary>A shared parameter file (Revit's tab-separated text: GROUP and PARAM lines).</summary>
    public class DefinitionFile
    {
        public List<DefinitionGroup> Groups { get; } = new List<DefinitionGroup>();

        internal static DefinitionFile Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            DefinitionFile file = new DefinitionFile();
            Dictionary<string, DefinitionGroup> groups = new Dictionary<string, DefinitionGroup>();
            foreach (string[] f in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                if (f[0] == "GROUP" && f.Length > 2) file.Groups.Add(groups[f[1]] = new DefinitionGroup(f[2]));
                else if (f[0] == "PARAM" && f.Length > 5 && groups.ContainsKey(f[5]))
                {
                    // Any data type other than TEXT, INTEGER or YESNO, such as MATERIAL or URL,
                    // becomes a Double here, and the GUID column is not read; Revit keeps each
                    // definition's own data type and GUID.
                    StorageType type = f[3] == "TEXT" ? StorageType.String : f[3] == "INTEGER" || f[3] == "YESNO" ? StorageType.Integer : StorageType.Double;
                    groups[f[5]].Definitions.Add(new ExternalDefinition(f[2], type, f[3] == "LENGTH"));
                }
            }
            return file;
        }
    }

    public class CategorySet : IEnumerable
    {
        private readonly List<Category> items = new List<Category>();
        public bool Insert(Category c) { if (Contains(c)) return false; items.Add(c); return true; }
        public bool Contains(Category c) { return items.Any(i => i.Id == c.Id); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The document's project parameters: each definition with its binding.</summary>
    public class BindingMap
    {
        private readonly Document doc;
        private readonly List<KeyValuePair<Definition, Binding>> entries = new List<KeyValuePair<Definition, Binding>>();
        internal BindingMap(Document doc) { this.doc = doc; }

        public bool Contains(Definition key) { return entries.Any(e => e.Key.Name == key.Name); }

        public bool Insert(Definition key, Binding item) { return Insert(key, item, BuiltInParameterGroup.PG_DATA); }

        /// <summary>
        /// parameterGroup is ignored in this stub, while in Revit it sets the group the parameter
        /// is listed under in an element's properties.
        /// </summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            doc.RequireTransaction();
            if (Contains(key)) return false;
            entries.Add(new KeyValuePair<Definition, Binding>(key, item));
            foreach (Element e in doc.Elements) Dress(e);
            return true;
        }

        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            doc.RequireTransaction();
            entries.RemoveAll(e => e.Key.Name == key.Name);
            return Insert(key, item, parameterGroup);
        }

        public DefinitionBindingMapIterator ForwardIterator() { return new DefinitionBindingMapIterator(entries.ToList()); }

        /// <summary>Gives the element the parameters bound to its category.</summary>
        internal void Dress(Element e)
        {
            foreach (KeyValuePair<Definition, Binding> entry in entries)
            {
                ElementBinding b = entry.Value as ElementBinding;
                if (b == null || e.Category == null || !b.Categories.Contains(e.Category) || (b is TypeBinding) != (e is ElementType)) continue;
                ExternalDefinition d = entry.Key as ExternalDefinition;
                // A definition that is not an ExternalDefinition yields a String parameter here,
                // while Revit gives the parameter the definition's own data type.
                e.AddParameter(entry.Key.Name, d == null ? StorageType.String : d.StorageType, d != null && d.IsLength);
            }
        }
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<Definition, Binding>> items;
        private int index = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, Binding>> items) { this.items = items; }
        public Definition Key { get { return items[index].Key; } }
        public object Current { get { return items[index].Value; } }
        public bool MoveNext() { return ++index < items.Count; }
        public void Reset() { index = -1; }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    /// <summary>app.Create: creation of objects that are not elements.</summary>
    public class Application
    {
        public TypeBinding NewTypeBinding(CategorySet categorySet) { return new TypeBinding(categorySet); }
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
    }
}
