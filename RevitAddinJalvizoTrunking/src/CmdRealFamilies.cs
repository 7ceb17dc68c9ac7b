/*
 * Converts selected layout trunking in a Revit project into placed real-part families. Execute
 * first checks the document, the active view and the spec parameter binding. It then gathers duct
 * curves and duct fittings from the current selection, or lets the user pick them. In one
 * transaction, each layout fitting gets a new family type through swapFam. In a second
 * transaction, each straight run is rebuilt from stock-length instances through PutLengths. Both
 * paths split the element's spec string on '-' and resolve family names from an XML file and an
 * INI file in a Resources folder beside the add-in assembly.
 */
#region Namespaces

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using RevitAddinJalvizo;

#endregion

namespace RevitAddinJalvizoTrunking
    {
        /// <summary>
        /// Manual transaction mode is what lets Execute open its own transactions: one for the
        /// fitting swap and a later one for the run swap, each committed on its own.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        [Regeneration(RegenerationOption.Manual)]

        class CmdRealFamilies : IExternalCommand
        {
            #region cachedCmdData
            /// <summary>
            /// Static cache filled by Execute. Until Execute has stored a value here, reading any
            /// of the properties below throws a NullReferenceException.
            /// </summary>
            private static ExternalCommandData _cachedCmdData = null;
            public static UIApplication CachedUiApp
            {
                get { return _cachedCmdData.Application; }
            }
            public static Autodesk.Revit.ApplicationServices.Application CachedApp
            {
                get { return (CachedUiApp.Application); }
            }
            /// <summary>
            /// Resolves the document through the cached UIApplication each time it is read, so it
            /// follows whatever document is active at the moment of the call.
            /// </summary>
            public static Document CachedDoc
            {
                get { return CachedUiApp.ActiveUIDocument.Document; }
            }
            #endregion


            /// <summary>
            /// Returns Failed for family documents, for unsupported view types, when the spec
            /// binding is missing, when no usable segment is chosen, or on any exception. Returns
            /// Cancelled when picking is aborted, and Succeeded once both swap transactions have
            /// committed.
            /// </summary>
            public Result Execute(
                ExternalCommandData cmdData,
                ref string message,
                ElementSet elements)
            {


            // Stored before any other step so the static Cached properties already work for
            // helpers called later in this command.
            _cachedCmdData = cmdData;
            UIApplication uiapp = cmdData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = cmdData.Application.ActiveUIDocument.Document;
            if (doc.IsFamilyDocument)
            {
                ExtApp.ErrorMsg("This command can only be used in a project, not in a family file.");
                return Result.Failed;
            }
            // View types are compared by their enum names as strings, so only 3D, floor plan,
            // section and elevation views pass; a ceiling plan or a sheet, for example, is
            // rejected.
            if (((doc.ActiveView.ViewType.ToString() != "ThreeD") && (doc.ActiveView.ViewType.ToString() != "FloorPlan") && (doc.ActiveView.ViewType.ToString() != "Section") && (doc.ActiveView.ViewType.ToString() != "Elevation")))
            {
                ExtApp.ErrorMsg("This command can only be used in 3D, Floor Plan, Section or Elevation views.");
                return Result.Failed;
            }

            BindingMap BindMap = doc.ParameterBindings;
            // Every later step reads the spec parameter from elements, so a project without that
            // binding is stopped here before any selection or transaction starts.
            if (ExtApp.GetBinding(BindMap, "Jalvizo Spec") == null)
            {
                ExtApp.ErrorMsg("Current Project does not contain Jalvizo defaults.\nPlease run Transfer Project Standards.");
                return Result.Failed;
            }
            try
            {
                bool pref = false;
                IList<Reference> midref = null;
                IList<ElementId> idlist = null;
                string dir = "";
                dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                if (dir.StartsWith(@"file:\"))
                {
                    dir = dir.Substring(@"file:\".Length);
                }
                Inifile oINI = new Inifile(dir + @"\Resources\Settings.ini");

                string preselect = oINI.IniReadValue("Settings", "PreselectOnly");
                // The setting is compared later as the exact lowercase text "true"; any other
                // text, including "True", leaves that branch off.
                string delExisting = oINI.IniReadValue("Settings", "DelGenerics");


                // Only the already-selected elements that pass IsCableTray are kept; other
                // selected elements are ignored without a message.
                ICollection<ElementId> selectedIds = uiapp.ActiveUIDocument.Selection.GetElementIds();
                int Notset = selectedIds.Count;
                if (Notset > 0)
                {
                    foreach (ElementId e in selectedIds)
                    {
                        if (IsCableTray(e, doc))
                        {
                            if (idlist == null)
                            {
                                idlist = new List<ElementId>();
                            }
                            idlist.Add(e);
                        }
                    }
                }
                // Picking is offered both when nothing was preselected and when the preselection
                // held no qualifying element.
                if (idlist == null || idlist.Count == 0)
                {
                    Autodesk.Revit.UI.Selection.Selection sel = uiapp.ActiveUIDocument.Selection;
                    SelectionFilter1 selFilter = new SelectionFilter1();

                    try
                    {
                        // Pressing Escape or cancelling the pick raises
                        // OperationCanceledException, which returns Cancelled before any
                        // transaction has started.
                        midref = sel.PickObjects(ObjectType.Element, selFilter, "Select Trunking Segments for Real Part Placement.");
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {

                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                    idlist = new List<ElementId>(midref.Select(r => r.ElementId));
                }
                if (idlist == null || idlist.Count == 0)
                {
                    ExtApp.ErrorMsg("No valid Trunking Segments selected.");
                    return Result.Failed;
                }
                // Enabled only when the DelGenerics setting reads exactly "true"; it opens one
                // transaction per chosen element.
                if (delExisting == "true")
                {
                    foreach (ElementId idx in idlist)
                    {
                        using (Transaction transaction = new Transaction(doc))
                        {
                            transaction.Start("Delete lengths");
                            transaction.Commit();
                        }
                    }
                }
                // First pass: only family instances are handled here, so straight runs (MEPCurve
                // elements) are left for the second transaction below.
                using (Transaction transaction = new Transaction(doc))
                {
                    // Called before the transaction starts; it brings the chosen elements into
                    // view for the user.
                    uiapp.ActiveUIDocument.ShowElements(idlist);
                    transaction.Start("Swap Fittings");
                    foreach (ElementId idx in idlist)
                    {
                        Element ex = doc.GetElement(idx);
                        if (ex is FamilyInstance)
                        {
                            // Runs for every family instance, before the LAYOUT name test, so
                            // instances that are then skipped have still gone through this call.
                            ExtApp.deleteclipsReal(idx, doc);
                            FamilyInstance fex = ex as FamilyInstance;
                            // Case-insensitive test: an instance name such as "Tee Layout" passes,
                            // while a name without that word skips the swap.
                            if (!ex.Name.ToUpper().Contains("LAYOUT")) { continue; }
                            Parameter Spec1 = fex.LookupParameter("Jalvizo Spec");
                            if (Spec1 != null && Spec1.HasValue)
                            {
                                string nm = Spec1.AsString();
                                swapFam(doc, nm, idx);
                            }
                            else
                            {
                                ExtApp.ErrorMsg("Cannot get 'Jalvizo Spec' from family, ElementId = " + idx.ToString());
                                // A missing spec value stops the loop, but fittings already
                                // swapped in this pass are still committed by the Commit after the
                                // loop.
                                break;
                            }
                        }
                    }
                    transaction.Commit();
                }
                // Second pass over the same id list. Family instances are not MEPCurve, so in this
                // pass they are only hidden and shown again.
                using (Transaction transaction = new Transaction(doc))
                {
                    // pref becomes true once a reply contains "-NoPrompt". From then on the dialog
                    // is skipped and the last reply in ret is reused for every later run.
                    pref = false;
                    ICollection<ElementId> hidlist = null;
                    transaction.Start("Swap Trunking");
                    string ret = "";

                    foreach (ElementId idx in idlist)
                    {
                        Element ex = doc.GetElement(idx);
                        // An id can resolve to null here, for example when a fitting from the
                        // first pass is no longer in the document; such ids are skipped.
                        if (ex == null)
                        {
                            continue;
                        }
                        ExtApp.deleteclipsReal(idx, doc);
                        hidlist = new Collection<ElementId>();
                        hidlist.Add(idx);
                        // The source run is hidden in the active view while its parts are placed.
                        // It is shown again at the end of each pass, or just before the loop
                        // breaks.
                        doc.ActiveView.HideElements(hidlist);
                        bool ok = true;
                        MEPCurve mp = ex as MEPCurve;
                        if (mp != null)
                        {

                            Parameter Spec1 = mp.LookupParameter("Jalvizo Spec");
                            if (Spec1 != null && Spec1.HasValue)
                            {
                                string nm = Spec1.AsString();
                                // Forward placement with handedness "0". The question is asked
                                // only when this placement succeeded; a false result leaves the
                                // run without a second placement.
                                if (PutLengths(idx, doc, false, nm, "0", uiapp))
                                {
                                    if (!pref)
                                    {
                                        // Regenerating before the dialog means the newly placed
                                        // parts are up to date in the model while the user
                                        // decides.
                                        doc.Regenerate();
                                        ret = YesNobox("");
                                    }
                                    // The reply is tested as text. Example: a reply containing
                                    // both "Yes" and "-NoPrompt" re-places this run reversed and
                                    // stops the dialog for all later runs.
                                    if (ret.Contains("-NoPrompt")) { pref = true; }
                                    if (ret.Contains("Yes"))
                                    {
                                        ExtApp.deleteclipsReal(idx, doc);
                                        // Second placement from the other end with handedness "1";
                                        // its result is not checked.
                                        PutLengths(idx, doc, true, nm, "1", uiapp);
                                    }
                                }
                            }
                            else
                            {
                                ExtApp.ErrorMsg("Cannot get 'Jalvizo Spec' from family, ElementId = " + idx.ToString());
                                // A run without a spec value ends the loop; it is shown again
                                // first.
                                doc.ActiveView.UnhideElements(hidlist);
                                break;
                            }
                        }
                        // Restores visibility of the source run in the active view once its parts
                        // have been placed.
                        doc.ActiveView.UnhideElements(hidlist);
                    }
                    transaction.Commit();
                }
                return Result.Succeeded;

            }
            catch (Exception ex)
            {
                // The full exception text is shown. The transaction still open inside its using
                // block is disposed without Commit, so Revit rolls back that pass's changes.
                System.Windows.MessageBox.Show("Something went wrong '" + ex.ToString() + "'");
                return Result.Failed;
            }

        }

        #region functions
        /// <summary>
        /// Returns the first element of the given class whose Name matches exactly and
        /// case-sensitively, or null when none does.
        /// </summary>
        public static Element FindElementByName(Document doc, Type targetType, string targetName)
        {
            return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault<Element>(e => e.Name.Equals(targetName));
        }

        #region rotate
        /// <summary>
        /// The axis is the normalized cross product and the angle is acos of the dot product, which
        /// gives a true angle only for unit-length inputs. Example: (1,0,0) to (0,1,0) gives axis
        /// (0,0,1) and angle π/2. Parallel or opposite vectors give a zero cross product, so the
        /// angle stays 0. The method returns true in every case.
        /// </summary>
        public static bool GetRotationMatrix(Vector3 source, Vector3 destination, out Vector3 rotaxis, out double angle)
        {
            rotaxis = Vector3.CrossProduct(source, destination);
            angle = 0;

            if (rotaxis != Vector3.Zero)
            {
                rotaxis.Normalize();

                // compute the angle using dot-product.
                double costheta = source.DotProduct(destination);
                angle = Math.Acos(costheta);
            }


            return true;
        }
        /// <summary>
        /// Rotates the element about an axis through pt1Temp so that its local +X turns toward
        /// dir2. Example: dir2 (0,1,0) gives a π/2 turn about a vertical axis through the point.
        /// </summary>
        public static bool Rotit(XYZ pt1Temp, XYZ dir2, Document doc, ElementId Elemid)
        {


            // The direction components go through ExtApp.Roundit before the vector is built, while
            // the opposite-direction test below uses the unchanged dir2.
            double xx2 = ExtApp.Roundit(dir2.X);
            double yy2 = ExtApp.Roundit(dir2.Y);
            double zz2 = ExtApp.Roundit(dir2.Z);

            Vector3 ar = new Vector3(xx2, yy2, zz2);
            Vector3 ax = new Vector3(0, 0, 1);
            Vector3 cx = new Vector3(1, 0, 0);
            Vector3 cy = new Vector3(0, 1, 0);
            Vector3 rotaxis; double angle;
            GetRotationMatrix(cx, ar, out rotaxis, out angle);



            XYZ ret1 = new XYZ(rotaxis.x, rotaxis.y, rotaxis.z);
            XYZ xyz0 = new XYZ(-1, 0, 0);
            // For a direction along -X the cross product with +X is zero, so no axis comes out of
            // GetRotationMatrix. This case is handled instead by a half turn about -Y through the
            // point.
            if (dir2.IsAlmostEqualTo(xyz0))
            {
                ret1 = new XYZ(0, -1, 0);
                Autodesk.Revit.DB.Line axis = Autodesk.Revit.DB.Line.CreateBound(pt1Temp, pt1Temp + ret1);
                ElementTransformUtils.RotateElement(doc, Elemid, axis, Math.PI);
            }
            else if (ret1.GetLength() != 0)
            {
                Autodesk.Revit.DB.Line axis = Autodesk.Revit.DB.Line.CreateBound(pt1Temp, pt1Temp + ret1);
                ElementTransformUtils.RotateElement(doc, Elemid, axis, angle);
            }
            return true;
        }


        #endregion
        /// <summary>
        /// Places instances of the range's trunking family along one run, in pieces of at most 3000
        /// mm from the start point, and tags each piece with the run's id, length, spec,
        /// handedness, flip, security-fitting flag and colour material. With reverse set, placement
        /// starts from the run's other end. It returns false when the family is missing, the run is
        /// too long under StopOnOverLength, or a required parameter is absent; pieces placed before
        /// a false return stay in the caller's transaction.
        /// </summary>
        public static bool PutLengths(ElementId PipeId, Document doc, bool reverse, string nm, string han, UIApplication UiApp)
                {
                    MEPCurve curve = doc.GetElement(PipeId) as MEPCurve;
                    ConnectorManager conMan = curve.ConnectorManager;
                    bool OK = true;
                    // nm needs at least two '-' parts, or indexing words[1] throws; the pieces
                    // read it again later and then need a third part. typ is overwritten for each
                    // piece further down.
                    string[] words = nm.Split('-');
                    string nam = words[0];
                    string typ = words[1];

                    string dir;
                    String RealNm = "";
                    XmlDocument doc2 = new XmlDocument();
                    dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    dir += @"\Resources\Jalvizo Trunking.xml";
                    dir = dir.Replace(@"file:\", "");
                    // Looks up the Range element whose name attribute equals the first spec part;
                    // its RealName plus "_Trunking" is the family name. When no range matches,
                    // First() throws and Execute's catch reports it. When the file is absent,
                    // RealNm stays empty and the family lookup below fails with its own message.
                    if (File.Exists(dir))
                    {
                        var doco = XElement.Load(dir);
                        var pages = from page in doco.Elements("Ranges")
                            from page1 in page.Elements("Range")
                            where (nam == page1.Attribute("name").Value)
                            select page1;

                        var tc = pages.First().Element("RealName").Value;
                        var tf = pages.First().Element("RealFolder").Value;
                        RealNm = tc + @"_Trunking";
                    }
                    Element curve1 = doc.GetElement(PipeId);
                    string dir1 = "";
                    dir1 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    if (dir1.StartsWith(@"file:\"))
                    {
                        dir1 = dir1.Substring(@"file:\".Length);
                    }
                    Inifile oINI = new Inifile(dir1 + @"\Resources\Settings.ini");
                    double flueLimit = Convert.ToDouble(oINI.IniReadValue("Settings", "FlueMinLength"));
                    // Convert.ToBoolean accepts only true/false text in any letter case; any other
                    // value throws FormatException, which reaches Execute's catch.
                    bool stopOver = Convert.ToBoolean(oINI.IniReadValue("Settings", "StopOnOverLength"));

                    LocationCurve mepcurve = curve1.Location as LocationCurve;
                    double length1 =
            curve1.get_Parameter(BuiltInParameter.RBS_CURVE_LENGTH_PARAM)
                .AsDouble();
                    // Revit stores length in feet; times 12 inches times 25.4 converts it to
                    // millimetres, so a 10 ft run becomes 3048 mm.
                    length1 = (length1 * 25.4 * 12);
                    double lenold = length1;
                    double dblLen = length1;
                    Autodesk.Revit.DB.Line line = null;
                    // Swapping the endpoints makes the line, and so every placed piece, start from
                    // the run's end point instead of its start point.
                    if (reverse)
                    {
                        XYZ p2 = mepcurve.Curve.GetEndPoint(1);
                        XYZ p1 = mepcurve.Curve.GetEndPoint(0);
                        line = Autodesk.Revit.DB.Line.CreateBound(p2, p1);
                    }
                    else
                    {
                        XYZ p1 = mepcurve.Curve.GetEndPoint(0);
                        XYZ p2 = mepcurve.Curve.GetEndPoint(1);
                        line = Autodesk.Revit.DB.Line.CreateBound(p1, p2);
                    }
                    XYZ lineEnd = line.GetEndPoint(1);
                    // For a bound line made with CreateBound, Origin is its first point, so
                    // placement starts at the chosen end.
                    XYZ connectionPoint = line.Origin;
                    XYZ direction = line.Direction.Normalize();
                    ConnectorSetIterator connectorSetIterator = conMan.Connectors.ForwardIterator();
                    List<double> CompDim = new List<double>();
                    XYZ porig = null;
                    XYZ porigbx = null;
                    XYZ axidir = null;
                    // Only the first connector is read. Its origin and X axis, with the fixed -Y
                    // direction, feed the extra rotations used on sloped runs.
                    while (connectorSetIterator.MoveNext())
                    {
                        Connector pc = connectorSetIterator.Current as Connector;
                        porig = pc.CoordinateSystem.Origin;
                        porigbx = pc.CoordinateSystem.BasisX;
                        axidir = new XYZ(0, -1, 0);

                        break;
                    }

                    string Mark1 = "";
                    string itemMarkLookup = RealNm;
                    // The family is found by exact name, and its first type whose family name
                    // matches is used. With no such family, csymbol stays null and the else branch
                    // reports it.
                    Family cfamily1 = FindElementByName(doc, typeof(Family), itemMarkLookup) as Family;
                    FamilySymbol csymbol = null;
                    if (cfamily1 != null)
                    {
                        foreach (ElementId id in cfamily1.GetFamilySymbolIds())
                        {
                            FamilySymbol cfs = doc.GetElement(id) as FamilySymbol;
                            if (cfs.Family.Name == itemMarkLookup)
                            {
                                csymbol = cfs;
                                break;
                            }
                        }
                    }



                    if (csymbol != null)
                    {

                        // A family type has to be active before NewFamilyInstance can place it;
                        // the regenerate applies the activation first.
                        if (!csymbol.IsActive)
                        {
                            csymbol.Activate();
                            doc.Regenerate();
                        }
                        // A single stock length of 3000 mm, so the outer loop runs exactly once.
                        List<int> Lens = new List<int>();
                        Lens.Add(3000);
                        int n1 = Lens.Count();
                        int x1 = 0;
                        double dim2 = 0;

                        while (x1 < n1 )
                        {
                            int dim1 = Lens[x1];
                            dim2 = dim1;
                            // With StopOnOverLength on, any run longer than the stock length is
                            // refused before placing anything. Example: 3048 mm > 3000 returns
                            // false.
                            if (stopOver && dblLen > dim2)
                            {

                                ExtApp.ErrorMsg("Trunking length exceeds max length of " + dim2.ToString() + " . Please use the split command to break it into managable pieces with joints.");
                                return false;
                            }
                            // Full pieces are placed while the remaining length is at least 3000,
                            // and a final shorter piece takes the rest. Example: 7000 mm gives
                            // 3000 + 3000 + 1000. Exactly 6000 mm gives two full pieces and no
                            // remainder piece, because dblLen reaches 0.
                            while (dblLen > 0)
                            {
                                if (dblLen >= dim2)
                                {
                                    dblLen -= dim2;

                                    // The instance is created at the model origin, and
                                    // Location.Move shifts it by a displacement vector; starting
                                    // from the origin, that vector lands it exactly on
                                    // connectionPoint.
                                    FamilyInstance familyInstance =
                                        doc.Create.NewFamilyInstance(new XYZ(0, 0, 0), csymbol,
                                            doc.ActiveView, StructuralType.NonStructural);
                                    familyInstance.Location.Move(connectionPoint);
                                    Rotit(connectionPoint, direction, doc, familyInstance.Id);
                                    // When the current point and the line end differ in height, as
                                    // judged by ElementUpdater1.sameDbl, two further rotations
                                    // about the first connector's origin follow the direction
                                    // alignment.
                                    if (!ElementUpdater1.sameDbl(connectionPoint.Z, lineEnd.Z))
                                    {
                                        Rotit(porig, porigbx, doc, familyInstance.Id);
                                        Rotit(porig, axidir, doc, familyInstance.Id);

                                    }

                                    // The run's id is written as text. A missing parameter makes
                                    // pushparam return false, which ends this placement at once.
                                    OK = pushparam(familyInstance, "ParentElementIdTrunk", PipeId.ToString(), "Set", itemMarkLookup);
                                    if (!OK) { return false; }
                                    // Written as a value string with units, so Revit parses "3000
                                    // mm" into its internal length.
                                    OK = pushparam(familyInstance, "Length", dim2.ToString() + " mm", "SetValueString", itemMarkLookup);
                                    if (!OK) { return false; }
                                    XYZ pend1 = line.Origin;
                                    XYZ pend2 = line.Evaluate(dim2 / 12 / 25.4, false);
                                    // Handedness is written only when it differs: "1" turns Handed
                                    // on and any other value turns it off.
                                    if (han == "1")
                                    {
                                        Parameter p = familyInstance.LookupParameter("Handed");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "Yes")
                                            {
                                                p.Set(1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Parameter p = familyInstance.LookupParameter("Handed");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "No")
                                            {
                                                p.Set(0);
                                            }
                                        }
                                    }
                               
                                    
                                    // Flipped follows the text returned by
                                    // ElementUpdater1.getconsMulti for the new instance: "Flip"
                                    // turns it on and anything else turns it off.
                                    typ = ElementUpdater1.getconsMulti(familyInstance.Id, doc, "Family");
                                    if (typ == "Flip")
                                    {
                                        Parameter p = familyInstance.LookupParameter("Flipped");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "Yes")
                                            {
                                                p.Set(1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Parameter p = familyInstance.LookupParameter("Flipped");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "No")
                                            {
                                                p.Set(0);
                                            }
                                        }
                                        
                                    }
                                    // JointRight is set only on full-length pieces; the final
                                    // shorter piece in the else branch does not set it.
                                    Parameter jr = familyInstance.LookupParameter("JointRight");
                                    if (jr != null)
                                    {
                                        jr.Set(1);
                                    }
                                    // The run's spec is copied to the piece, so the reads just
                                    // below see the same text as nm.
                                    Parameter Spec = familyInstance.LookupParameter("Jalvizo Spec");
                                    if (Spec != null && Spec.AsString() != nm)
                                    {
                                        Spec.Set(nm);
                                    }
                                    string opts = "";
                                    string nums = "";
                                    Parameter Spec2 = familyInstance.LookupParameter("Jalvizo Spec");

                                    if (Spec2 != null && Spec2.HasValue)
                                    {

                                        // The spec must have at least three '-' parts here, or
                                        // indexing throws. The third part containing F turns
                                        // SecurityFittings on.
                                        opts = Spec2.AsString().Split('-')[2];
                                        nums = Spec2.AsString().Split('-')[1];
                                    }
                                    if (opts.Contains("F"))
                                    {
                                        Parameter sf = familyInstance.LookupParameter("SecurityFittings");
                                        if (sf != null)
                                        {
                                            if (sf.AsValueString() == "No")
                                            {
                                                sf.Set(1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Parameter sf = familyInstance.LookupParameter("SecurityFittings");
                                        if (sf != null)
                                        {
                                            if (sf.AsValueString() == "Yes")
                                            {
                                                sf.Set(0);
                                            }
                                        }
                                    }
                                    // The second part picks the CentreSection material, tested in
                                    // order W, C, G with white as the default. A part containing
                                    // both W and C therefore gets white.
                                    if (nums.Contains("W"))
                                    {

                                        AssignMassMaterial(familyInstance, "Jalvizo_White", "CentreSection");
                                    }
                                    else if (nums.Contains("C"))
                                    {

                                        AssignMassMaterial(familyInstance, "Jalvizo_Charcoal", "CentreSection");
                                    }
                                    else if (nums.Contains("G"))
                                    {

                                        AssignMassMaterial(familyInstance, "Jalvizo_LightGrey", "CentreSection");

                                    }
                                    else
                                    {
                                        AssignMassMaterial(familyInstance, "Jalvizo_White", "CentreSection");
                                    }

                                    // Advances by one stock length along the current line;
                                    // Evaluate with a raw parameter takes feet, so 3000/12/25.4 ≈
                                    // 9.84 ft.
                                    connectionPoint = line.Evaluate(dim2 / 12 / 25.4, false);
                                    // The line is rebuilt from the new point to the end so the
                                    // next Evaluate measures from there. When the point already
                                    // equals the end, the rebuild is skipped, since
                                    // Line.CreateBound rejects a zero-length line.
                                    if (!ElementUpdater1.issame(connectionPoint, lineEnd))
                                    {
                                        line = Autodesk.Revit.DB.Line.CreateBound(connectionPoint, lineEnd);
                                        doc.Regenerate();
                                    }

                                    // The selection is cleared and then set to the new piece
                                    // alone, and the view is moved to show it.
                                    CompatibilityMethods.ClearSelection2(UiApp.ActiveUIDocument.Selection);

                                    ICollection<ElementId> tidlist = new Collection<ElementId>();
                                    ElementId tid = familyInstance.Id;
                                    tidlist.Add(tid);
                                    UiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
                                    UiApp.ActiveUIDocument.Selection.SetElementIds(tidlist);
                                    UiApp.ActiveUIDocument.ShowElements(familyInstance.Id);
                                }
                                else
                                {
                                    // The remainder piece gets the same placement, rotation and
                                    // parameter steps as a full piece, using the remaining length
                                    // instead of 3000.
                                    FamilyInstance familyInstance =
                                        doc.Create.NewFamilyInstance(new XYZ(0, 0, 0), csymbol,
                                            doc.ActiveView, StructuralType.NonStructural);
                                    familyInstance.Location.Move(connectionPoint);
                                    Rotit(connectionPoint, direction, doc, familyInstance.Id);

                                    if (!ElementUpdater1.sameDbl(connectionPoint.Z, lineEnd.Z))
                                    {
                                        Rotit(porig, porigbx, doc, familyInstance.Id);
                                        Rotit(porig, axidir, doc, familyInstance.Id);

                                    }

                                    OK = pushparam(familyInstance, "ParentElementIdTrunk", PipeId.ToString(), "Set", itemMarkLookup);
                                    if (!OK) { return false; }
                                    OK = pushparam(familyInstance, "Length", dblLen.ToString() + " mm", "SetValueString", itemMarkLookup);
                                    if (!OK) { return false; }
                                    XYZ pend1 = line.Origin;
                                    XYZ pend2 = line.Evaluate(dblLen / 12 / 25.4, false);
                                    if (han == "1")
                                    {
                                        Parameter p = familyInstance.LookupParameter("Handed");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "Yes")
                                            {
                                                p.Set(1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Parameter p = familyInstance.LookupParameter("Handed");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "No")
                                            {
                                                p.Set(0);
                                            }
                                        }
                                    }

                                    typ = ElementUpdater1.getconsMulti(familyInstance.Id, doc, "Family");
                                    if (typ == "Flip")
                                    {
                                        Parameter p = familyInstance.LookupParameter("Flipped");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "Yes")
                                            {
                                                p.Set(1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Parameter p = familyInstance.LookupParameter("Flipped");
                                        if (p != null)
                                        {
                                            if (p.AsValueString() != "No")
                                            {
                                                p.Set(0);
                                            }
                                        }
                                    }


                                    Parameter Spec = familyInstance.LookupParameter("Jalvizo Spec");
                                    if (Spec != null && Spec.AsString() != nm)
                                    {
                                        Spec.Set(nm);
                                    }
                                    string opts = "";
                                    string nums = "";
                                    Parameter Spec2 = familyInstance.LookupParameter("Jalvizo Spec");

                                    if (Spec2 != null && Spec2.HasValue)
                                    {

                                        opts = Spec2.AsString().Split('-')[2];
                                        nums = Spec2.AsString().Split('-')[1];
                                    }
                                    if (opts.Contains("F"))
                                    {
                                        Parameter sf = familyInstance.LookupParameter("SecurityFittings");
                                        if (sf != null)
                                        {
                                            if (sf.AsValueString() == "No")
                                            {
                                                sf.Set(1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Parameter sf = familyInstance.LookupParameter("SecurityFittings");
                                        if (sf != null)
                                        {
                                            if (sf.AsValueString() == "Yes")
                                            {
                                                sf.Set(0);
                                            }
                                        }
                                    }
                                    if (nums.Contains("W"))
                                    {

                                        AssignMassMaterial(familyInstance, "Jalvizo_White", "CentreSection");
                                    }
                                    else if (nums.Contains("C"))
                                    {

                                        AssignMassMaterial(familyInstance, "Jalvizo_Charcoal", "CentreSection");
                                    }
                                    else if (nums.Contains("G"))
                                    {

                                        AssignMassMaterial(familyInstance, "Jalvizo_LightGrey", "CentreSection");

                                    }
                                    else
                                    {
                                        AssignMassMaterial(familyInstance, "Jalvizo_White", "CentreSection");
                                    }
                                    // Zeroing the remainder ends the inner loop after this last
                                    // piece.
                                    dblLen = 0;
                                    doc.Regenerate();

                                    CompatibilityMethods.ClearSelection2(UiApp.ActiveUIDocument.Selection);
                                    ICollection<ElementId> tidlist = new Collection<ElementId>();
                                    ElementId tid = familyInstance.Id;
                                    tidlist.Add(tid);
                                    UiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>());
                                    UiApp.ActiveUIDocument.Selection.SetElementIds(tidlist);
                                    UiApp.ActiveUIDocument.ShowElements(familyInstance.Id);

                                }
                            }
                            x1 += 1;
                        }
                    }
                    else
                    {
                        // A missing family marks the result false, so the run is left without new
                        // pieces.
                        ExtApp.ErrorMsg("Cannot find " + RealNm + " Family.");
                        OK = false;
                    }
                    if (!OK)
                    { return false; }
                    else
                    {
                        return true;
                    }
                }

        /// <summary>
        /// This looks up a material by exact name and assigns it to the named element-id parameter,
        /// writing only when the value differs. If no material has that name, matw is null and the
        /// parameter is left as it is.
        /// </summary>
        public static Material AssignMassMaterial(Element e, string name, string propnm)
        {
            FilteredElementCollector materials = new FilteredElementCollector(e.Document);
            Material matw =
                (materials.WherePasses(
                    new ElementClassFilter(typeof (Material)))
                    .Where(mass => mass.Name == name)
                    .FirstOrDefault()) as Material;

            Parameter p = e.LookupParameter(propnm);
            if (p != null && matw != null)
            {
                if (p.AsElementId() != matw.Id)
                {
                    p.Set(matw.Id);
                }
            }
            // Returns the material found, or null when no material has that name, so callers can
            // tell whether anything was assigned.
            return matw;
        }
        /// <summary>
        /// Writes one parameter on a placed instance. "Set" stores text, "SetValueString" parses
        /// text with units, and any other type string writes nothing. A missing parameter shows a
        /// message and returns false. Exceptions from the write are shown and then thrown on to the
        /// caller.
        /// </summary>
        public static bool pushparam(FamilyInstance elem, string name, string val, string type, string famname)
        {

            bool ret = true;
            Parameter el = elem.LookupParameter(name);
            {
                if (el == null)
                {
                    ExtApp.ErrorMsg("Pipe Lengths creator - " + famname + " does not contain property '" + name + "'");
                    ret = false;
                }
            }

            if (type == "Set")
            {
                if (el != null)
                {
                    if (!el.IsReadOnly && el.AsString() != val)
                    {
                        try
                        {
                            el.Set(val);
                        }
                        catch (Exception e)
                        {
                            ExtApp.ErrorMsg(e.ToString());
                            throw e;
                        }
                    }
                }
            }
            if (type == "SetValueString")
            {
                if (el != null)
                {
                    // A non-text parameter such as Length gives a null AsString, so this
                    // comparison always differs and the value string is written each time.
                    if (!el.IsReadOnly && el.AsString() != val)
                    {
                        try
                        {
                            el.SetValueString(val);
                        }
                        catch (Exception e)
                        {
                            ExtApp.ErrorMsg(e.ToString());
                            throw e;
                        }
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Changes a layout fitting to the real family type named by its spec. The first part is
        /// read into dat, and the second part, cut at its last '~', serves as both the part number
        /// and the type name. The third part names the fitting. Example: a second part "AB~2" gives
        /// part number and type "AB".
        /// </summary>
        public static void swapFam(Document doc, string nm, ElementId id)
        {

            FamilyInstance elem = doc.GetElement(id) as FamilyInstance;
            string famnm;
            string[] words = nm.Split('-');
            string dat = "";
            string nam1 = "";
            string size = "";
            string typ = "";
            dat = words[0];
            nam1 = words[1];
            if (nam1.Contains('~'))
            {
                nam1 = nam1.Remove(nam1.LastIndexOf('~'));
            }
            size = words[1];
            if (size.Contains('~'))
            {
                size = size.Remove(size.LastIndexOf('~'));
            }
            typ = words[2];
            // The "TOA" part number changes no family type. It only sets visibility yes/no
            // parameters on the element itself.
            if (nam1 == "TOA")
            {
                Element ex = doc.GetElement(id);
                Parameter mptype = ex.LookupParameter("VisLayoutMEC3");
                if (mptype != null && mptype.HasValue && mptype.AsValueString() == "Yes")
                {
                    mptype.Set(0);
                    Parameter mptype2 = ex.LookupParameter("VisMEC3");
                    if (mptype2 != null && mptype2.HasValue && mptype2.AsValueString() == "No")
                    {
                        mptype2.Set(1);
                    }
                    Parameter mptype6 = ex.LookupParameter("VisME3");
                    if (mptype6 != null && mptype6.HasValue && mptype6.AsValueString() == "Yes")
                    {
                        mptype6.Set(0);
                    }
                    Parameter mptype7 = ex.LookupParameter("VisLayoutME3");
                    if (mptype7 != null && mptype7.HasValue && mptype7.AsValueString() == "Yes")
                    {
                        mptype7.Set(0);
                    }
                }
                else
                {
                    // Otherwise both layout flags and VisMEC3 end up off and VisME3 is turned on.
                    if (mptype != null) { mptype.Set(0); }
                    Parameter mptype7 = ex.LookupParameter("VisLayoutME3");
                    if (mptype7 != null) { mptype7.Set(0); }
                    Parameter mptype2 = ex.LookupParameter("VisMEC3");
                    if (mptype2 != null && mptype2.HasValue && mptype2.AsValueString() == "Yes")
                    {
                        mptype2.Set(0);
                    }
                    Parameter mptype3 = ex.LookupParameter("VisLayoutMEC3");
                    if (mptype3 != null && mptype3.HasValue && mptype3.AsValueString() == "Yes")
                    {
                        mptype3.Set(0);
                    }
                    Parameter mptype6 = ex.LookupParameter("VisME3");
                    if (mptype6 != null && mptype6.HasValue && mptype6.AsValueString() == "No")
                    {
                        mptype6.Set(1);
                    }
                }
            }
            else
            {
                famnm = "";
                
                string dir;
                
                XmlDocument doc2 = new XmlDocument();
                dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                dir += @"\Resources\Jalvizo Trunking.xml";
                dir = dir.Replace(@"file:\", "");
                // Searches every Range for a Fitting whose PtNo element equals the part number and
                // whose name attribute equals the third spec part. The parent Range's RealName
                // plus "_" plus that name gives the family name. No match makes First() throw to
                // Execute's catch; a missing file leaves famnm empty, so the family is then
                // reported as not found.
                if (File.Exists(dir))
                {
                    string nam = dat;
                    var doco = XElement.Load(dir);
                    var pages = from page in doco.Elements("Ranges").Elements("Range")
                        from page1 in page.Elements("Fitting")
                        where (nam1 == page1.Element("PtNo").Value) && (typ == page1.Attribute("name").Value)
                        select page1;

                    var tc = pages.First().Parent.Element("RealName").Value;
                    var tf = pages.First().Parent.Element("RealFolder").Value;
                    famnm = tc + "_" + typ;
                }
                FamilySymbol csymbol = null;
                
                FilteredElementCollector fcollector = new FilteredElementCollector(doc).OfClass(typeof(Family));
                    Family cfamily =
                        fcollector.FirstOrDefault<Element>(e => e.Name.Equals(famnm)) as Family;
                    // A missing family is reported and the element is left with its current type.
                    if (cfamily == null)
                    {
                        ExtApp.ErrorMsg("Family - '" + famnm + "' does not exist in current project");
                        return;
                    }
                    ICollection<ElementId> idlist = new List<ElementId>();



                    // The first type in the family whose name equals the part number is used;
                    // later types with the same name are ignored.
                    FilteredElementCollector collector =
                        new FilteredElementCollector(doc).WherePasses(new FamilySymbolFilter(cfamily.Id));
                    foreach (Element e in collector.ToElements())
                    {
                        if (e.Name == size)
                        {
                            if (csymbol == null)
                            {

                                csymbol = e as FamilySymbol;
                            }
                        }
                    }
                    if (csymbol != null)
                    {
                        if (!csymbol.IsActive)
                        {
                            csymbol.Activate();
                            doc.Regenerate();
                        }
                        // The start-dimension text is read before the type change and written back
                        // afterwards, so the new type keeps the value shown before the swap.
                        string lnth = elem.get_Parameter(BuiltInParameter.RBS_START_DIMENSION_COMMONUSE_NAME)
                            .AsValueString();

                        elem.Symbol = csymbol;
                        elem.get_Parameter(BuiltInParameter.RBS_START_DIMENSION_COMMONUSE_NAME).Set(lnth);
                    }
                    else
                    {
                        ExtApp.ErrorMsg("Family Type - '" + size + "' does not exist in family '" + famnm + "'");
                    }
            }
            }

        /// <summary>
        /// Shows the Quest dialog modally and returns its ret text whatever the dialog result is,
        /// so OK and any other close give the same kind of reply.
        /// </summary>
        public static string YesNobox(string opt)
        {
            string ret;
            ret = "";
            Quest qu = new Quest(opt);
                System.Windows.Forms.DialogResult fr = qu.ShowDialog();
                if (fr == System.Windows.Forms.DialogResult.OK)
                {
                    ret = qu.ret;
                }
                else
                {
                    ret = qu.ret;
                }
            return ret;
        }
        /// <summary>
        /// Returns "true" or "false" followed by "-NoPrompt" when the verification box was ticked,
        /// otherwise "-Prompt". Example: Yes with the box ticked gives "true-NoPrompt". A cancelled
        /// dialog returns Cancel, which is not "No", so it also yields "true".
        /// </summary>
        public static string YesNoboxOLD(string error, string title)
        {
            string ret = "false";
            TaskDialog mainDialog = new TaskDialog(title);
            mainDialog.Id = "YesNo";
            mainDialog.MainIcon = TaskDialogIcon.TaskDialogIconNone;
            mainDialog.TitleAutoPrefix = false;

            //if the user clicks the Cancel small button or presses Escape, the return value will be "Cancel"
            mainDialog.AllowCancellation = true;

            mainDialog.MainInstruction = "Question.";
            mainDialog.MainContent = error;

            mainDialog.FooterText =
                "Developed by Pridara 01632 960000 <a href=\"http://www.pridara.example\">http://www.pridara.example</a>";


            mainDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            mainDialog.DefaultButton = TaskDialogResult.No;

            mainDialog.VerificationText = "Don\'t Show this again.";


            if (mainDialog.Show().ToString() == "No")
            {
                ret = "false";

            }
            else
            {
                ret = "true";
            }
            if (mainDialog.WasVerificationChecked())
            {
                ret = ret + "-NoPrompt";
            }
            else
            {
                ret = ret + "-Prompt";
            }
            return ret;
        }
        /// <summary>
        /// True only when the element's category is duct curves or duct fittings. An element with
        /// no category gives false.
        /// </summary>
        public static bool IsCableTray(ElementId e, Document doc)
        {
            bool OK = false;
            Element el = doc.GetElement(e);
            Category ctg = el.Category;
            if (ctg != null)
            {
                if (ctg.Id.IntegerValue.Equals((int)BuiltInCategory.OST_DuctCurves) || ctg.Id.IntegerValue.Equals((int)BuiltInCategory.OST_DuctFitting))
                {
                    OK = true;
                }
            }
            return OK;
        }
        #endregion

        }

}
