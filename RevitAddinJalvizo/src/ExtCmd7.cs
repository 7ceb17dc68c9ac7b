/*
 * Draws divider lines as detail curves along cable trays in the active view. Execute stores the
 * command data in a static field and rejects family documents and views outside the accepted set.
 * It then takes cable trays from the current selection, or asks the user to pick them. Inside one
 * transaction it first deletes every line in the active view whose style is "Divider", then calls
 * putDiv for each tray. putDiv reads the tray's width, length and divider quantity and draws
 * either one centre line or two lines offset through Offset.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using Autodesk.Revit.UI.Selection;
#endregion

namespace RevitAddinJalvizo
{
    /// <summary>
    /// Manual transaction mode is why Execute opens its own Transaction before deleting or creating
    /// lines.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd7 : IExternalCommand
    {

        /// <summary>
        /// Set at the start of each Execute, and the three static properties below dereference it,
        /// so reading them before any Execute has run throws NullReferenceException.
        /// </summary>
        static ExternalCommandData _cachedCmdData;
        public static UIApplication CachedUiApp { get { return _cachedCmdData.Application; } }
        public static Autodesk.Revit.ApplicationServices.Application CachedApp { get { return CachedUiApp.Application; } }
        /// <summary>
        /// Resolved through the active UI document on each read, so it follows whichever document
        /// is active at that moment.
        /// </summary>
        public static Autodesk.Revit.DB.Document CachedDoc { get { return CachedUiApp.ActiveUIDocument.Document; } }

        /// <summary>
        /// Builds a sentence for the view's type and shows it in a task dialog; ProjectBrowser,
        /// SystemBrowser and any type without a case append nothing, so the dialog then shows only
        /// the opening words.
        /// </summary>
        public void GetViewType(View view)
        {
            string message = "The view is ";

            switch (view.ViewType)
            {
                case ViewType.AreaPlan:
                    message += "an area view."; break;

                case ViewType.CeilingPlan:
                    message += "a reflected ceiling plan view."; break;

                case ViewType.ColumnSchedule:
                    message += "a column schedule view."; break;

                case ViewType.CostReport:
                    message += "a cost report view."; break;

                case ViewType.Detail:
                    message += "a detail view."; break;

                case ViewType.DraftingView:
                    message += "a drafting view."; break;

                case ViewType.DrawingSheet:
                    message += "a drawing sheet view."; break;

                case ViewType.Elevation:
                    message += "an elevation view."; break;

                case ViewType.EngineeringPlan:
                    message += "an engineering view."; break;

                case ViewType.FloorPlan:
                    message += "afloor plan view."; break;

                case ViewType.Internal:
                    message += "Revit's internal view."; break;

                case ViewType.Legend:
                    message += "a legend view."; break;

                case ViewType.LoadsReport:
                    message += "a loads report view."; break;

                case ViewType.PanelSchedule:
                    message += "a panel schedule view."; break;

                case ViewType.PresureLossReport:
                    message += "a pressure loss report view."; break;

                case ViewType.Rendering:
                    message += "a rendering view."; break;

                case ViewType.Report:
                    message += "a report view."; break;

                case ViewType.Schedule:
                    message += "a schedule view."; break;

                case ViewType.Section:
                    message += "a cross section view."; break;

                case ViewType.ThreeD:
                    message += "a 3-D view."; break;

                case ViewType.Undefined:
                    message += "an undefined/unspecified view."; break;

                case ViewType.Walkthrough:
                    message += "a walkthrough view."; break;

                case ViewType.ProjectBrowser:
                    break;

                case ViewType.SystemBrowser:
                    break;
            }

            TaskDialog.Show("Revit", message);
        }

        /// <summary>
        /// Gate used by Execute: true for exactly seven types (detail, drafting, sheet, elevation,
        /// engineering plan, floor plan, section) and false for every other type, including 3D
        /// views and schedules.
        /// </summary>
        public bool IsGoodView(View view)
        {
            
                switch (view.ViewType)
                {
                    case ViewType.Detail:
                        return true;

                    case ViewType.DraftingView:
                        return true;

                    case ViewType.DrawingSheet:
                        return true;

                    case ViewType.Elevation:
                        return true;

                    case ViewType.EngineeringPlan:
                        return true;

                    case ViewType.FloorPlan:
                        return true;
                                      
                    case ViewType.Section:
                        return true;                   

                    default:
                        return false;
                }
            

           
        }

        /// <summary>
        /// Draws the dividers for one tray in the given view and must run inside an open
        /// transaction. A bad divider quantity string is shown and rethrown, ending the whole
        /// command. A failure while creating a line is shown and swallowed, so the remaining trays
        /// are still processed.
        /// </summary>
        public void putDiv(ElementId id, Document doc, View view)
        {
            
            
                Element element = doc.GetElement(id);
                // This display string is only tested for null further down; the numeric width
                // comes from AsDouble on the next statement.
                string strWidth0 = element.LookupParameter("Width").AsValueString();
                // Width is read from its value in feet and converted to whole millimetres, whatever
                // units the project displays. The result must fit a short, or Convert throws.
                short width = Convert.ToInt16(element.LookupParameter("Width").AsDouble() * 304.8);
                // Stays 0 when the parameter is absent or unset, which later skips drawing for
                // this tray.
                int divNo = 0;
                var divNoP = element.LookupParameter("Divider Quantity");
                if ((null != divNoP) && divNoP.HasValue)
                {
                    try
                    {
                        // Parses the displayed text as a whole number; text such as "2.5" or an
                        // empty string throws FormatException, which is shown and then rethrown
                        // out of Execute's loop.
                        divNo = Convert.ToInt16(divNoP.AsValueString());
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                        throw ex;
                    }
                }


                double trlength = 0;
                var trlengthP = element.LookupParameter("Length");
                if ((null != trlengthP) && trlengthP.HasValue)
                {
                    try
                    {
                        // Length is read from its value, whatever units the project displays.
                        trlength = trlengthP.AsDouble();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                        throw ex;
                    }
                }


                // Example: Length 10 ft, Width 300 mm and Divider Quantity 2 pass this test and
                // reach the divNo == 2 branch; a quantity of 3 or more also passes but matches
                // neither branch, so nothing is drawn.
                if (trlength != 0 && divNo != 0 && strWidth0 != null)
                {
                    if (divNo == 1)
                    {
                        // The location curve's endpoints give the tray's centre line in model
                        // coordinates; both branches expect a line-based element here.
                        LocationCurve curve = element.Location as LocationCurve;
                        XYZ p1, p2;
                        p1 = curve.Curve.GetEndPoint(0);
                        p2 = curve.Curve.GetEndPoint(1);


                        // Locations whose endpoints lie within 0.1/38.4 feet of each other get no
                        // divider.
                        if (p1.DistanceTo(p2) > 0.1/38.4)
                        {
                            try
                            {
                                // A single divider lies on the centre line itself, splitting the
                                // width into two equal halves.
                                DetailCurve detLine = doc.Create.NewDetailCurve(view, Line.CreateBound(p1, p2));
                                ICollection<ElementId> eIds = detLine.GetLineStyleIds();

                                // Walks the styles allowed for this curve and applies the one
                                // named "Divider"; if none has that name, the line keeps its
                                // default style and delLines will not find it on a later run.
                                foreach (ElementId id0 in eIds)
                                {
                                    Element style = doc.GetElement(id0);
                                    if ("Divider" == style.Name)
                                    {
                                        detLine.LineStyle = style;

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }

                    }

                if (divNo == 2)
                {

                    // Offset for two dividers: width in mm over 25.4 gives inches, over 12 gives
                    // feet, over 6 gives one sixth of the width. Lines at +w/6 and -w/6 from the
                    // centre split the tray into three equal parts; for 300 mm, dist ≈ 0.164 ft,
                    // so the lines are about 0.328 ft (100 mm) apart.
                    double dist = width / 25.4 / 12 / 6;
                    LocationCurve curve = element.Location as LocationCurve;
                    XYZ p1, p2;
                    p1 = curve.Curve.GetEndPoint(0);
                    p2 = curve.Curve.GetEndPoint(1);


                    if (p1.DistanceTo(p2) > 0.1/ 38.4)
                    {
                        try
                        {
                            Line lCurve0 = Offset(Line.CreateBound(p1, p2), dist);
                            DetailCurve detLine = doc.Create.NewDetailCurve(view, lCurve0);

                            Line lCurve1 = Offset(Line.CreateBound(p1, p2), -1 * dist);
                            DetailCurve detLine0 = doc.Create.NewDetailCurve(view, lCurve1);


                            // The style ids are read from the first line only, and the matching
                            // style is applied to both lines.
                            ICollection<ElementId> eIds = detLine.GetLineStyleIds();


                            foreach (ElementId id0 in eIds)
                            {
                                Element style = doc.GetElement(id0);
                                if ("Divider" == style.Name)
                                {
                                    detLine0.LineStyle = style;
                                    detLine.LineStyle = style;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                }
                }
            
        }
        /// <summary>
        /// Returns a new line shifted sideways in the XY plane by distance. BasisZ crossed with the
        /// direction turns it 90° anticlockwise seen from above, so a positive distance moves left
        /// of travel: (0,0,0)–(10,0,0) offset by 0.5 becomes (0,0.5,0)–(10,0.5,0). Both ends move
        /// by the same vector, keeping length and direction.
        /// </summary>
        public Line Offset(Line lineToOffset, double distance)
        {
            XYZ lineDirecton = lineToOffset.Direction;
            // Make a perpendicular, arbitrary normal vector to the line
            XYZ lineNormal = XYZ.BasisZ.CrossProduct(lineDirecton).Normalize();
            lineNormal = lineNormal.Multiply(distance);

            XYZ sp = lineToOffset.GetEndPoint(0);
            XYZ ep = lineToOffset.GetEndPoint(1);

            // Define the anchor points of the offset line
            XYZ staPoint = sp.Add(lineNormal);
            XYZ endPoint = ep.Add(lineNormal);

            // Create an offset line
            return Line.CreateBound(staPoint, endPoint);
        }
        /// <summary>
        /// Removes every curve element in the active view whose "Line Style" value reads "Divider",
        /// including dividers drawn for trays that are not in the current selection. Execute calls
        /// it before putDiv in the same transaction, so running the command again replaces dividers
        /// instead of stacking duplicates.
        /// </summary>
        public void delLines(Document doc)
        {
                Parameter p;
                IList<ElementId> toDel = new List<ElementId>();

                View view = doc.ActiveView;
                // Owner view ids are compared as strings; model lines have no owner view, so only
                // view-specific lines such as detail curves can match.
                string viewID = view.Id.ToString();

                IEnumerable<Element> lineElems =
                        from e in new FilteredElementCollector(doc)
                        .OfCategory(BuiltInCategory.OST_Lines)
                        .OfClass(typeof(CurveElement))
                        where e.LookupParameter("Line Style") != null
                        select e;

                foreach (Element element in lineElems)
                {
                    if (viewID == element.OwnerViewId.ToString())
                    {
                        p = element.LookupParameter("Line Style");
                        if (p.AsValueString() == "Divider")
                        {
                            toDel.Add(element.Id);
                        }
                    }
                }
                doc.Delete(toDel);
        }
        public Result Execute(ExternalCommandData cmdData, ref String msg, ElementSet elemSet)
        {

            // Must be stored first, because CachedDoc on the next statement reads it.
            _cachedCmdData = cmdData;
            UIApplication uiApp = cmdData.Application;
            Document doc = ExtCmd7.CachedDoc;

            if (doc.IsFamilyDocument)
            {
                ExtCmd4.ErrorMsg("This command can only be used in a project, not in a family file.");
                return Result.Failed;
            }


            // The check runs before any selection or transaction, so a rejected view leaves the
            // document unchanged.
            if (!IsGoodView(doc.ActiveView))
            {
                ExtCmd4.ErrorMsg("Current View is not suitable for detailing.");
                return Result.Failed;
            }


            try
            {
                IList<Reference> selRef = null;
                IList<ElementId> selTr = null;


                ICollection<ElementId> selectedCurrentIds = uiApp.ActiveUIDocument.Selection.GetElementIds();
                int selCount = selectedCurrentIds.Count;

                if (selCount > 0)
                {

                    // Keeps only the preselected ids for which ExtCmd4.IsCableTray returns true;
                    // other selected elements are ignored.
                    foreach (ElementId id in selectedCurrentIds)
                    {
                        if (ExtCmd4.IsCableTray(id, doc))
                        {
                            if (selTr == null)
                                selTr = new List<ElementId>();
                            selTr.Add(id);
                        }
                    }
                }


                // Falls back to interactive picking when nothing usable was preselected, with
                // SelectionFilter1 limiting the picks.
                if (selTr == null || selTr.Count == 0)
                {

                    Selection sel = uiApp.ActiveUIDocument.Selection;
                    try
                    {
                        selRef = sel.PickObjects(ObjectType.Element, new SelectionFilter1(), "Select Cable trays to create dividers.");
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        

                        // Pressing Esc while picking ends the command as cancelled, before any
                        // transaction starts.
                        return Result.Cancelled;
                    }

                    selTr = new List<ElementId>(selRef.Select(r => r.ElementId));
                }

                // Guards against a pick that finishes with no elements.
                if (selTr == null || selTr.Count == 0)
                {
                    
                    ExtCmd4.ErrorMsg("No valid Cable trays selected.");
                    return Result.Failed;
                }


                // Deletion and drawing share one transaction named "Dividers". An exception before
                // Commit leaves it uncommitted when the using block exits, and the catch below
                // reports it through msg.
                using (Transaction tran = new Transaction(doc))
                {
                    tran.Start("Dividers");
                    delLines(doc);
                    foreach (ElementId id in selTr)
                    {
                        putDiv(id, doc, doc.ActiveView);
                    }
                    tran.Commit();
                }

                return Result.Succeeded;


            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is handed back to Revit through
                // msg along with Result.Failed.
                msg = ex.ToString();
                return Result.Failed;
            }
        }

        /// <summary>
        /// Picking filter used by Execute; AllowElement lets through only elements whose category
        /// is cable trays.
        /// </summary>
        public class SelectionFilter1 : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                if (elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_CableTray)
                    return true;
                return false;

            }

            public bool AllowReference(Reference refer, XYZ pos)
            {
                if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_INSTANCE)
                    return true;
                return false;
            }
        }

    }
}
