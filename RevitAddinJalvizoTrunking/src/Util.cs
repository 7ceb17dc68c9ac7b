using Autodesk.Revit.DB;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Geometry helpers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The point halfway between the ends of the line.
        /// </summary>
        public static XYZ Midpoint(Line line)
        {
            XYZ p = line.GetEndPoint(0);
            XYZ q = line.GetEndPoint(1);
            return p + 0.5 * (q - p);
        }
    }
}
