// Stand-in for the Revit API's built-in category and parameter enumerations: the values the add-ins name.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only the categories listed here exist in this stub, while Revit's BuiltInCategory has far
    /// more members.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Doors = -2000023,
        OST_GenericModel = -2000151,
        OST_Lines = -2000051,
        OST_Rooms = -2000160,
        OST_MEPSpaces = -2003600,
        OST_MechanicalEquipment = -2001140,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010,
        OST_DuctAccessory = -2008016,
        OST_DuctSystem = -2008015,
        OST_Materials = -2000700,
        OST_CableTray = -2008130,
        OST_CableTrayFitting = -2008126,
        OST_Schedules = -2000573,
        OST_Views = -2000279,
        OST_Levels = -2000240,
    }

    /// <summary>
    /// Likewise, only a few of Revit's built-in parameters are listed here.
    /// </summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_TYPE_PARAM = -1002051,
        SYMBOL_NAME_PARAM = -1002002,
        RBS_CURVE_HEIGHT_PARAM = -1140135,
        RBS_CURVE_WIDTH_PARAM = -1140136,
        RBS_CURVE_LENGTH_PARAM = -1140108,
        RBS_START_DIMENSION_COMMONUSE_NAME = -1140220,
        ELEM_FAMILY_AND_TYPE_PARAM = -1002052,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -1140326,
        RBS_SYSTEM_NAME_PARAM = -1140325,
        RBS_START_LEVEL_PARAM = -1140360,
    }

    /// <summary>The names Revit's UI gives the built-in categories; a family file names its category this way.</summary>
    internal static class CategoryNames
    {
        private static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Doors, "Doors" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_Lines, "Lines" },
            { BuiltInCategory.OST_Rooms, "Rooms" },
            { BuiltInCategory.OST_MEPSpaces, "Spaces" },
            { BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" },
            { BuiltInCategory.OST_DuctCurves, "Ducts" },
            { BuiltInCategory.OST_DuctFitting, "Duct Fittings" },
            { BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
            { BuiltInCategory.OST_DuctSystem, "Duct Systems" },
            { BuiltInCategory.OST_Materials, "Materials" },
            { BuiltInCategory.OST_CableTray, "Cable Trays" },
            { BuiltInCategory.OST_CableTrayFitting, "Cable Tray Fittings" },
            { BuiltInCategory.OST_Schedules, "Schedules" },
            { BuiltInCategory.OST_Views, "Views" },
            { BuiltInCategory.OST_Levels, "Levels" },
        };

        public static string NameOf(BuiltInCategory c) { string n; return names.TryGetValue(c, out n) ? n : c.ToString(); }

        public static BuiltInCategory Parse(string name)
        {
            return names.Where(kv => kv.Value == name).Select(kv => kv.Key).DefaultIfEmpty(BuiltInCategory.OST_GenericModel).First();
        }
    }
}
