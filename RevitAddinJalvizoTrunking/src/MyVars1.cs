/*
 * Holds one shared MyVars1 instance, reached through the static singleton field, carrying the
 * Revit UIApplication and four integers: lef, rig, top and bot.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitAddinJalvizoTrunking
{
    public class MyVars1
    {
        public static MyVars1 singleton = new MyVars1();

        public UIApplication UIAPP { get; set; }

        public int lef { get; set; }
        public int rig { get; set; }
        public int top { get; set; }
        public int bot { get; set; }

    }
}
