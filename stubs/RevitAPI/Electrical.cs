// Stand-in for the Revit API's cable trays (Autodesk.Revit.DB.Electrical): a cable tray is an MEP
// curve of a cable tray type, with Width and Height (shown in mm, as the project's cable tray size
// units give them), Length, and "Family and Type" naming its type.
using System;

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTrayType : ElementType
    {
        public override string FamilyName { get { return "Cable Tray with Fittings"; } }
    }

    public class CableTray : MEPCurve
    {
        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            CableTrayType type = document.GetElement(cableTrayType) as CableTrayType;
            if (type == null) throw new Exceptions.ArgumentException("The cable tray type does not exist.");
            CableTray tray = new CableTray { Category = Category.GetCategory(document, BuiltInCategory.OST_CableTray), typeId = cableTrayType, LevelId = levelId };
            document.Add(tray);
            tray.Name = type.Name;
            tray.Init(Line.CreateBound(startPoint, endPoint), Domain.DomainCableTrayConduit);
            tray.AddParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, "Width", StorageType.Double, true).Suffix = " mm";
            tray.AddParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, "Height", StorageType.Double, true).Suffix = " mm";
            tray.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(100 / 304.8);
            tray.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(50 / 304.8);
            tray.AddParameter("Family and Type", StorageType.String).Set(type.FamilyName + ": " + type.Name);
            return tray;
        }

        private ElementId typeId;
        public override ElementId GetTypeId() { return typeId; }
    }
}
