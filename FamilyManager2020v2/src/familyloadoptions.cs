/*
 * Answers Revit's questions when a loaded family already exists in the document: loading always
 * continues and existing parameter values are overwritten, whether or not the family is in use.
 */
using Autodesk.Revit.DB;

namespace FamilyManager2020v2
{
    public class familyloadoptions : IFamilyLoadOptions
    {

        public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            if (!familyInUse)
            {
                overwriteParameterValues = true;
                return true;
            }

            overwriteParameterValues = true;
            return true;
        }

        /// <summary>
        /// For nested shared families, FamilySource.Family takes the version from the family being
        /// loaded.
        /// </summary>
        public bool OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            if (!familyInUse)
            {
                source = FamilySource.Family;
                overwriteParameterValues = true;
                return true;
            }

            source = FamilySource.Family;
            overwriteParameterValues = true;
            return true;
        }
    }
}
