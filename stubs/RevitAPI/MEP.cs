// Stand-in for the Revit API's geometry and MEP basics (Autodesk.Revit.DB: locations, curves and
// lines, transforms, family instances, MEP curves and models, connectors and their managers, MEP
// systems) and for Autodesk.Revit.Creation.Document (doc.Create): only the members the add-ins call.
// A family instance keeps a transform (its location point and orientation); an MEP curve keeps its
// line. Connectors take their place from their owner, so moving or rotating an element moves them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        public virtual Location Location { get { return null; } }

        /// <summary>The box around the element's location (its connectors too).</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            // The view argument is ignored here. The box spans only the location point or the
            // line's ends plus the connector origins, so a family instance with no connectors
            // gives a zero-size box at its point. Revit sizes the box from the element's geometry
            // and, for a given view, from what that view shows.
            List<XYZ> points = new List<XYZ>();
            LocationPoint lp = Location as LocationPoint;
            LocationCurve lc = Location as LocationCurve;
            if (lp != null) points.Add(lp.Point);
            if (lc != null) { points.Add(lc.Curve.GetEndPoint(0)); points.Add(lc.Curve.GetEndPoint(1)); }
            ConnectorManager cm = this is MEPCurve ? ((MEPCurve)this).ConnectorManager : this is FamilyInstance && ((FamilyInstance)this).MEPModel != null ? ((FamilyInstance)this).MEPModel.ConnectorManager : null;
            if (cm != null) foreach (Connector c in cm.Connectors) points.Add(c.Origin);
            if (points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public abstract class Location
    {
        public abstract bool Move(XYZ translation);
        public abstract bool Rotate(Line axis, double angle);
    }

    /// <summary>The place of a family instance: the origin of its transform.</summary>
    public class LocationPoint : Location
    {
        private readonly FamilyInstance owner;
        internal LocationPoint(FamilyInstance owner) { this.owner = owner; }

        public XYZ Point
        {
            get { return owner.transform.Origin; }
            set { Move(value - Point); }
        }

        public override bool Move(XYZ translation)
        {
            owner.SetTransform(Transform.CreateTranslation(translation).Multiply(owner.transform));
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            owner.SetTransform(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).Multiply(owner.transform));
            return true;
        }
    }

    /// <summary>The place of an MEP curve: its line.</summary>
    public class LocationCurve : Location
    {
        private readonly MEPCurve owner;
        internal LocationCurve(MEPCurve owner) { this.owner = owner; }

        public Curve Curve
        {
            get { return owner.curve; }
            set { owner.SetCurve(value); }
        }

        public override bool Move(XYZ translation)
        {
            owner.SetCurve(owner.curve.CreateTransformed(Transform.CreateTranslation(translation)));
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            owner.SetCurve(owner.curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)));
            return true;
        }
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }

        /// <summary>The point at a parameter: normalized 0..1, or else the distance from the start.</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract Curve CreateTransformed(Transform transform);
    }

    /// <summary>A bound line; its parameter is the distance from its start (feet).</summary>
    public class Line : Curve
    {
        private readonly XYZ start, end;
        private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // Only points closer than 1e-9 feet are rejected here, whereas Revit rejects any line
            // shorter than its short-curve tolerance (Application.ShortCurveTolerance), so lines
            // that Revit refuses can be built in this stub.
            if (endpoint1.DistanceTo(endpoint2) < 1e-9)
                throw new Exceptions.ArgumentException("The points are too close: the curve would be too short.");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Origin { get { return start; } }
        public XYZ Direction { get { return (end - start).Normalize(); } }
        public override double Length { get { return start.DistanceTo(end); } }
        public override XYZ GetEndPoint(int index) { return index == 0 ? start : end; }
        public override XYZ Evaluate(double parameter, bool normalized) { return start + (end - start) * (normalized ? parameter : parameter / Length); }
        public override Curve CreateTransformed(Transform transform) { return new Line(transform.OfPoint(start), transform.OfPoint(end)); }
    }

    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        private Transform(XYZ origin, XYZ x, XYZ y, XYZ z) { Origin = origin; BasisX = x; BasisY = y; BasisZ = z; }

        public static Transform Identity { get { return new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ); } }
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform CreateTranslation(XYZ v)
        {
            return new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        }

        /// <summary>Turns by angle (radians, right-handed) about the axis through point.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> turn = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform(point - turn(point), turn(XYZ.BasisX), turn(XYZ.BasisY), turn(XYZ.BasisZ));
        }

        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

        /// <summary>This transform applied after the other.</summary>
        public Transform Multiply(Transform right)
        {
            return new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
        }
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.RequireTransaction();
            Element e = document.GetElement(elementId);
            if (e == null || e.Location == null) throw new Exceptions.ArgumentException("The element cannot be rotated.");
            e.Location.Rotate(axis, angle);
        }
    }

    public enum PartType { Undefined, Normal, Elbow, Tee, Cross, Transition, Union, Cap, TapPerpendicular, TapAdjustable, Wye, MultiPort, EndCap, PanelBoard, JunctionBox }

    public class FamilyInstance : Element
    {
        internal Transform transform = Transform.Identity;
        private FamilySymbol symbol;

        public FamilySymbol Symbol
        {
            get { return symbol; }
            set
            {
                symbol = value;
                Touch();
            }
        }

        public override ElementId GetTypeId() { return symbol == null ? ElementId.InvalidElementId : symbol.Id; }
        public override Location Location { get { return new LocationPoint(this); } }
        public Element Host { get; internal set; }
        public XYZ HandOrientation { get { return transform.BasisX; } }
        public XYZ FacingOrientation { get { return transform.BasisY; } }

        /// <summary>The connectors of the family, for MEP families; null for others.</summary>
        public MEPModel MEPModel { get; internal set; }

        /// <summary>Nested shared families: none in the stand-in's families.</summary>
        public ICollection<ElementId> GetSubComponentIds() { return new List<ElementId>(); }

        internal void SetTransform(Transform t)
        {
            transform = t;
            Touch();
        }
    }

    public class MEPModel
    {
        internal MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
        public ConnectorManager ConnectorManager { get; private set; }
    }

    public class MechanicalFitting : MEPModel
    {
        internal MechanicalFitting(FamilyInstance owner) : base(owner) { }
        public PartType PartType { get; internal set; }
    }

    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Reference = 32, Logical = 64, BlankConnector = 128, NodeReference = 256, MasterSurface = 512, AnyEnd = 3 }

    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }

    /// <summary>
    /// A connector of an MEP curve (at an end of its line, facing out) or of a family instance
    /// (at a point of the family, carried by the instance's transform). Nothing the add-ins call
    /// connects two connectors, so none is connected here.
    /// </summary>
    public class Connector
    {
        private readonly int end;
        private readonly XYZ local;

        internal Connector(Element owner, int id, int end, XYZ local, string description, Domain domain)
        {
            Owner = owner;
            Id = id;
            this.end = end;
            this.local = local;
            Description = description ?? "";
            Domain = domain;
            ConnectorType = ConnectorType.End;
        }

        public Element Owner { get; private set; }
        public int Id { get; private set; }
        public string Description { get; private set; }
        public Domain Domain { get; private set; }
        public ConnectorType ConnectorType { get; private set; }
        public ConnectorManager ConnectorManager { get { return Owner is MEPCurve ? ((MEPCurve)Owner).ConnectorManager : ((FamilyInstance)Owner).MEPModel.ConnectorManager; } }
        public bool IsConnected { get { return false; } }
        public ConnectorSet AllRefs { get { return new ConnectorSet(); } }

        public XYZ Origin { get { return CoordinateSystem.Origin; } }

        /// <summary>Origin at the connector, BasisZ facing out of the owner.</summary>
        public Transform CoordinateSystem
        {
            get
            {
                XYZ origin, z;
                MEPCurve curve = Owner as MEPCurve;
                if (curve != null)
                {
                    Curve c = curve.curve;
                    origin = c.GetEndPoint(end);
                    z = (c.GetEndPoint(end) - c.GetEndPoint(1 - end)).Normalize();
                }
                else
                {
                    Transform t = ((FamilyInstance)Owner).transform;
                    origin = t.OfPoint(local);
                    // The direction comes from where the connector sits: outward along the line
                    // from the instance's origin, or the instance's BasisX for a connector at the
                    // origin. In Revit, a family connector faces the way it was drawn in the
                    // family, whatever its position.
                    z = local.GetLength() < 1e-9 ? t.BasisX : t.OfVector(local).Normalize();
                }
                XYZ y = Math.Abs(z.Z) > 0.999999 ? XYZ.BasisX : XYZ.BasisZ;
                XYZ x = y.CrossProduct(z).Normalize();
                Transform cs = Transform.Identity;
                cs.Origin = origin;
                cs.BasisX = x;
                cs.BasisY = z.CrossProduct(x);
                cs.BasisZ = z;
                return cs;
            }
        }

        /// <summary>The system of the owner (the one that holds it as a member).</summary>
        public MEPSystem MEPSystem { get { return MEPSystem.Of(Owner); } }

        /// <summary>
        /// This reads the owner's curve width or height parameter and gives 0 when the owner has
        /// none, so a family instance's connector usually reports 0. Revit reads the connector's
        /// own size and throws for a connector that is not rectangular.
        /// </summary>
        public double Width { get { return Size(BuiltInParameter.RBS_CURVE_WIDTH_PARAM); } }
        public double Height { get { return Size(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM); } }

        /// <summary>The flow through the connector (cubic feet per second); none until the host sets one.</summary>
        public double Flow { get; internal set; }

        private double Size(BuiltInParameter p)
        {
            Parameter size = Owner.get_Parameter(p);
            return size == null ? 0 : size.AsDouble();
        }
    }

    public class ConnectorManager
    {
        internal readonly List<Connector> connectors = new List<Connector>();
        internal ConnectorManager(Element owner) { Owner = owner; }
        public Element Owner { get; private set; }

        public ConnectorSet Connectors
        {
            get
            {
                ConnectorSet set = new ConnectorSet();
                foreach (Connector c in connectors) set.Insert(c);
                return set;
            }
        }
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> items = new List<Connector>();
        public int Size { get { return items.Count; } }
        public bool IsEmpty { get { return items.Count == 0; } }
        public bool Insert(Connector c) { if (items.Contains(c)) return false; items.Add(c); return true; }
        public bool Contains(Connector c) { return items.Contains(c); }
        public ConnectorSetIterator ForwardIterator() { return new ConnectorSetIterator(items); }
        public IEnumerator GetEnumerator() { return ForwardIterator(); }
    }

    public class ConnectorSetIterator : IEnumerator
    {
        private readonly List<Connector> items;
        private int index = -1;
        internal ConnectorSetIterator(List<Connector> items) { this.items = items.ToList(); }
        public object Current { get { return items[index]; } }
        public bool MoveNext() { return ++index < items.Count; }
        public void Reset() { index = -1; }
    }

    /// <summary>A duct, pipe, cable tray or conduit: a line with a connector at each end.</summary>
    public class MEPCurve : Element
    {
        internal Curve curve;

        public MEPCurve()
        {
            ConnectorManager = new ConnectorManager(this);
        }

        public ConnectorManager ConnectorManager { get; private set; }
        public override Location Location { get { return curve == null ? null : new LocationCurve(this); } }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public MEPSystem MEPSystem { get { return MEPSystem.Of(this); } }
        public double Width { get { return Size(BuiltInParameter.RBS_CURVE_WIDTH_PARAM); } }
        public double Height { get { return Size(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM); } }

        private double Size(BuiltInParameter p)
        {
            Parameter size = get_Parameter(p);
            return size == null ? 0 : size.AsDouble();
        }

        /// <summary>Sets up a new curve's line, its two end connectors and its length parameter.</summary>
        internal void Init(Line line, Domain domain)
        {
            curve = line;
            ConnectorManager.connectors.Add(new Connector(this, 0, 0, null, "", domain));
            ConnectorManager.connectors.Add(new Connector(this, 1, 1, null, "", domain));
            Parameter length = AddParameter(BuiltInParameter.RBS_CURVE_LENGTH_PARAM, "Length", StorageType.Double, true);
            length.Set(line.Length);
            length.IsReadOnly = true;
        }

        internal void SetCurve(Curve c)
        {
            curve = c;
            Parameter length = get_Parameter(BuiltInParameter.RBS_CURVE_LENGTH_PARAM);
            if (length != null) { length.IsReadOnly = false; length.Set(c.Length); length.IsReadOnly = true; }
            Touch();
        }
    }

    /// <summary>
    /// A system of MEP elements. Elements are the members; a member's system is the one that holds
    /// it, and adding a member of another system joins the two systems into one.
    /// </summary>
    public class MEPSystem : Element
    {
        internal readonly List<ElementId> members = new List<ElementId>();

        public ElementSet Elements
        {
            get
            {
                ElementSet set = new ElementSet();
                foreach (ElementId id in members.ToList()) { Element e = Document.GetElement(id); if (e != null) set.Insert(e); }
                return set;
            }
        }

        public Element BaseEquipment { get; internal set; }

        public ConnectorManager ConnectorManager
        {
            get
            {
                ConnectorManager cm = new ConnectorManager(this);
                foreach (Element e in Elements)
                {
                    ConnectorManager own = e is MEPCurve ? ((MEPCurve)e).ConnectorManager : e is FamilyInstance && ((FamilyInstance)e).MEPModel != null ? ((FamilyInstance)e).MEPModel.ConnectorManager : null;
                    if (own != null) cm.connectors.AddRange(own.connectors);
                }
                return cm;
            }
        }

        /// <summary>Adds the owners of the connectors to this system.</summary>
        public void Add(ConnectorSet connectors)
        {
            foreach (Connector c in connectors) Join(this, c.Owner);
        }

        internal static MEPSystem Of(Element e)
        {
            if (e == null || e.Document == null) return null;
            return e.Document.Elements.OfType<MEPSystem>().FirstOrDefault(s => s.members.Contains(e.Id));
        }

        internal static void Join(Element a, Element b)
        {
            MEPSystem sa = a as MEPSystem ?? Of(a), sb = Of(b);
            if (sb == sa) return;
            if (sa == null) { sb.AddMember(a); return; }
            List<ElementId> moving = sb == null ? new List<ElementId> { b.Id } : sb.members.ToList();
            foreach (ElementId id in moving) sa.AddMember(sa.Document.GetElement(id));
            if (sb != null) sb.Document.Delete(sb.Id);
        }

        internal void AddMember(Element e)
        {
            MEPSystem old = Of(e);
            if (old != null) { old.members.Remove(e.Id); old.Touch(); }
            members.Add(e.Id);
            Parameter name = e.LookupParameter("System Name");
            if (name != null && name.StorageType == StorageType.String)
            {
                bool readOnly = name.IsReadOnly;
                name.IsReadOnly = false;
                name.Set(Name);
                name.IsReadOnly = readOnly;
            }
            Touch();
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    /// <summary>doc.Create: element creation in a project.</summary>
    public class Document
    {
        private readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }

        /// <summary>
        /// Places an instance of the type at the point. It takes the family's instance parameters;
        /// an MEP family (one with connectors) gets its MEP model.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View view, StructuralType structuralType)
        {
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
            FamilyInstance fi = new FamilyInstance { Category = symbol.Category };
            fi.Symbol = symbol;
            fi.transform = Transform.CreateTranslation(location);
            doc.Add(fi);
            fi.Name = symbol.Name;
            symbol.Family.Dress(fi);
            return fi;
        }

        /// <summary>A line drawn in the view, in the document's first line style.</summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            // Any view is taken without a check, whereas Revit refuses views that cannot hold
            // detail lines, such as 3D views.
            DetailCurve dc = new DetailCurve { Category = Category.GetCategory(doc, BuiltInCategory.OST_Lines), OwnerViewId = view.Id, GeometryCurve = geometryCurve };
            doc.Add(dc);
            dc.AddParameter("Line Style", StorageType.ElementId).Set(new FilteredElementCollector(doc).OfClass(typeof(GraphicsStyle)).FirstElementId());
            return dc;
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            return NewFamilyInstance(location, symbol, doc.ActiveView, structuralType);
        }
    }
}
