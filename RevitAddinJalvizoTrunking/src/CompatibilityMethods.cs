using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Selection calls in the form this add-in uses them.
    /// </summary>
    public static class CompatibilityMethods
    {
        public static void ClearSelection2(Selection selection)
        {
            selection.SetElementIds(new List<ElementId>());
        }
    }
}
