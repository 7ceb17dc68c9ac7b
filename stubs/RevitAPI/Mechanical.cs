// Stand-in for the Revit API's ducts and duct systems (Autodesk.Revit.DB.Mechanical: Duct, DuctType,
// MechanicalSystem, MechanicalSystemType, Space; Autodesk.Revit.DB.Plumbing.PipingSystem), system
// and curve types, the document's default types (routing defaults), and materials.
// Duct.Create puts the new duct in a system of its own, named after its system type; adding it to
// another system (MEPSystem.Add, MEP.cs) joins the two.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ElementTypeGroup { DuctType }

    public class MEPCurveType : ElementType { }

    public class MEPSystemType : ElementType { }

    public class Material : Element { }

    public partial class Document
    {
        private readonly Dictionary<ElementTypeGroup, ElementId> defaultTypes = new Dictionary<ElementTypeGroup, ElementId>();

        /// <summary>The type new elements of the group take; the first such type when none was set.</summary>
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group)
        {
            ElementId id;
            if (defaultTypes.TryGetValue(group, out id) && GetElement(id) != null) return id;
            Element first = Elements.Where(e => e.GetType().Name == group.ToString()).OrderBy(e => e.Id).FirstOrDefault();
            return first == null ? ElementId.InvalidElementId : first.Id;
        }

        public void SetDefaultElementTypeId(ElementTypeGroup group, ElementId typeId)
        {
            RequireTransaction();
            Element type = GetElement(typeId);
            if (type == null || type.GetType().Name != group.ToString())
                throw new Exceptions.ArgumentException("The type is not of the group " + group + ".");
            defaultTypes[group] = typeId;
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctType : MEPCurveType { }

    public class MechanicalSystemType : MEPSystemType { }

    public class FlexDuct : MEPCurve { }

    public class Duct : MEPCurve
    {
        private ElementId typeId = ElementId.InvalidElementId;

        public override ElementId GetTypeId() { return typeId; }
        public DuctType DuctType { get { return (DuctType)Document.GetElement(typeId); } }

        /// <summary>A duct of the type along start..end on the level, in a new system of the system type.</summary>
        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            DuctType type = document.GetElement(ductTypeId) as DuctType;
            MechanicalSystemType systemType = document.GetElement(systemTypeId) as MechanicalSystemType;
            if (type == null || systemType == null || !(document.GetElement(levelId) is Level))
                throw new Exceptions.ArgumentException("The duct type, system type or level is not valid.");
            Line line = Line.CreateBound(startPoint, endPoint);
            Duct duct = document.Add(new Duct { Category = Category.GetCategory(document, BuiltInCategory.OST_DuctCurves), typeId = ductTypeId, LevelId = levelId });
            duct.Name = type.Name;
            duct.Init(line, Domain.DomainHvac);
            duct.AddParameter(BuiltInParameter.ELEM_TYPE_PARAM, "Type", StorageType.ElementId).Set(ductTypeId);
            duct.AddParameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "Family and Type", StorageType.ElementId).Set(ductTypeId);
            duct.AddParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, "Width", StorageType.Double, true);
            duct.AddParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, "Height", StorageType.Double, true);
            duct.AddParameter(BuiltInParameter.RBS_START_LEVEL_PARAM, "Reference Level", StorageType.ElementId).Set(levelId);
            duct.AddParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, "System Type", StorageType.ElementId).Set(systemTypeId);
            duct.AddParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, "System Name", StorageType.String).IsReadOnly = true;
            int n = document.Elements.OfType<MechanicalSystem>().Count() + 1;
            MechanicalSystem system = document.Add(new MechanicalSystem { Category = Category.GetCategory(document, BuiltInCategory.OST_DuctSystem) });
            system.Name = systemType.Name + " " + n;
            system.AddMember(duct);
            return duct;
        }
    }

    public class MechanicalSystem : MEPSystem
    {
        /// <summary>The ducts, fittings and accessories of the system (not its equipment).</summary>
        public ElementSet DuctNetwork
        {
            get
            {
                ElementSet set = new ElementSet();
                foreach (Element e in Elements)
                    if (e is MEPCurve || e.Category != null && (e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting || e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctAccessory))
                        set.Insert(e);
                return set;
            }
        }
    }

    public class Space : SpatialElement
    {
        public bool IsPointInSpace(XYZ point) { return Encloses(point); }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipingSystem : MEPSystem { }
}
