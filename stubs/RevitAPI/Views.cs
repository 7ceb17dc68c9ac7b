// Stand-in for the Revit API's schedules (ViewSchedule and its body's cells), detail lines
// (CurveElement, DetailCurve) and line styles (GraphicsStyle): only the members the add-ins call.
// A schedule lists the model elements of its category (not families or types), one line each (ordered by id), with a column for
// each field: the body's row 0 holds the field names, row 1 is blank, the lines follow.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SectionType { None = -1, Header, Body, Summary, Footer }

    public class ViewSchedule : View
    {
        public ViewSchedule() { ViewType = ViewType.Schedule; }

        public ElementId CategoryId { get; private set; } = ElementId.InvalidElementId;

        /// <summary>The parameters shown, one column each (what the schedule's fields name).</summary>
        public List<string> Fields { get; } = new List<string>();

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            ViewSchedule schedule = document.Add(new ViewSchedule { Category = Category.GetCategory(document, BuiltInCategory.OST_Schedules) });
            schedule.CategoryId = categoryId;
            return schedule;
        }

        /// <summary>Throws an ArgumentException for a cell outside the section.</summary>
        public string GetCellText(SectionType sectionType, int row, int column)
        {
            List<string[]> rows = new List<string[]>();
            if (sectionType == SectionType.Body)
            {
                rows.Add(Fields.ToArray());
                rows.Add(Fields.Select(f => "").ToArray());
                foreach (Element e in new FilteredElementCollector(Document).OfCategoryId(CategoryId).WhereElementIsNotElementType().Where(e => !(e is Family)))
                    rows.Add(Fields.Select(f => { Parameter p = e.LookupParameter(f); return p == null ? "" : p.AsValueString() ?? ""; }).ToArray());
            }
            if (row < 0 || row >= rows.Count || column < 0 || column >= rows[row].Length)
                throw new Exceptions.ArgumentException("The cell (" + row + ", " + column + ") is not in the " + sectionType + " section.");
            return rows[row][column];
        }
    }

    /// <summary>A line style: a subcategory of Lines.</summary>
    public class GraphicsStyle : Element { }

    public class CurveElement : Element
    {
        public Curve GeometryCurve { get; internal set; }

        /// <summary>The style, kept in the element's "Line Style" parameter.</summary>
        public Element LineStyle
        {
            get { return Document.GetElement(LookupParameter("Line Style").AsElementId()); }
            set { LookupParameter("Line Style").Set(value.Id); }
        }

        /// <summary>The line styles this curve may take: every line style of the document.</summary>
        public ICollection<ElementId> GetLineStyleIds()
        {
            return new FilteredElementCollector(Document).OfClass(typeof(GraphicsStyle)).ToElementIds();
        }
    }

    public class DetailCurve : CurveElement { }
}
