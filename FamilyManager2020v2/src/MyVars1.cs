/*
 * Holds state shared across the add-in's commands, windows and event handlers in one static
 * instance, created the first time the class is used. Any code may read or overwrite any property
 * at any time. Values last for the Revit session, and each property starts as null, false or an
 * empty point until something sets it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FamilyManager2020v2
{
    public class MyVars1
    {
        public static MyVars1 singleton = new MyVars1();
        /// <summary>
        /// Set by ExtApp's first Idling event or by ExtCmd99. ExtCmd2.Place and ExtCmd3.PlaceDoor
        /// read it.
        /// </summary>
        public UIApplication UIAPP { get; set; }
        /// <summary>
        /// The family type id that ExtCmd2.Place places. Null makes Place report "No Symbol Passed"
        /// and return Failed.
        /// </summary>
        public ElementId Symb { get; set; }
        public Autodesk.Revit.UI.ExternalCommandData COMMANDDATA { get; set; }
        public Document doc { get; set; }
        public System.Drawing.Point mPoint { get; set; }
        public string name { get; set; }
        public Autodesk.Revit.DB.FamilySymbol fs { get; set; }
        public List<string> Types { get; set; }
        public String FamilyName { get; set; }
        public String FamilyPath { get; set; }
        public String FamilyFile { get; set; }
        public String _family_folder { get; set; }
        public String _family_name { get; set; }
        public String ImagType { get; set; }
        public String DocType { get; set; }
        public String HideMnu { get; set; }
        public String FamilyPathSet { get; set; }
        public String FamilyNameIniPath { get; set; }
        public bool PaneVis{ get; set; }
      
    }
}
