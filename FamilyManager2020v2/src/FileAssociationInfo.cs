namespace FamilyManager2020v2
{
    /// <summary>
    /// The system's file association for an extension such as ".pdf": HKEY_CLASSES_ROOT\.pdf
    /// names the program type that opens it.
    /// </summary>
    public class FileAssociationInfo
    {
        private readonly string extension;

        public FileAssociationInfo(string extension)
        {
            this.extension = extension;
        }

        public bool Exists
        {
            get { return !string.IsNullOrEmpty(extension) && new RegistryWrapper().Read(extension, "") != null; }
        }
    }
}
