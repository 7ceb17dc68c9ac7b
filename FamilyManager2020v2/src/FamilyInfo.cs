using System.Collections.Generic;

namespace FamilyManager2020v2
{
    /// <summary>
    /// A family file as a reader of Revit files describes it: its id, path, catalog flag and types.
    /// </summary>
    public class FamilyInfo
    {
        public int Id { get; set; }
        public string Path { get; set; }
        public bool HasCatalog { get; set; }
        public List<FamilySymbolInfo> Types { get; set; }
    }

    public class FamilySymbolInfo
    {
        public string Name { get; set; }
    }
}
