/*
 * Revit selection filter that accepts only elements whose category name exactly equals
 * FilterCategory, rejects elements with no category, and accepts every reference.
 */
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace FamilyManager2020v2
{
    public class SelectionFilter : ISelectionFilter
    {

        public string FilterCategory { get; set; }
        public bool AllowElement(Element element)
        {
            // The category null check comes first, so elements without a category are rejected
            // instead of throwing.
            return element.Category != null && element.Category.Name == this.FilterCategory;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return true;
        }

        private void GetValues()
        {
        }

    }
}
