using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Lets the user pick what CmdRealFamilies treats as trunking: duct runs and duct fittings.
    /// </summary>
    public class SelectionFilter1 : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return CmdRealFamilies.IsCableTray(elem.Id, elem.Document);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }

    /// <summary>
    /// Lets the user pick trunking segments (duct runs) only.
    /// </summary>
    public class SelectionFilter2 : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem.Category != null && elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
