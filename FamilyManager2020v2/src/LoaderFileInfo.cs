using Autodesk.Revit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;

namespace FamilyManager2020v2
{
  /// <summary>
  /// Describes one family file to load: its path, its catalog flag and the type names read from it.
  /// </summary>
  public class LoaderFileInfo
  {
    /// <summary>
    /// Flag to indicate if to load all types
    /// </summary>

    public bool AllTypes
    {
      get;
      set;
    }

    /// <summary>
    ///Has a Catalog file
    /// </summary>

    public bool HasCatalog
    {
      get;
      set;
    }

    /// <summary>
    /// Id of the Family in the Document
    /// </summary>

    public int Id
    {
      get;
      set;
    }

    /// <summary>
    /// Name of Item to Load
    /// </summary>

    public string Name
    {
      get
      {
        // Derived from Path, so it stays empty until Path is set.
        return ToString();
      }
    }

    /// <summary>
    /// Path for the File
    /// </summary>

    public string Path
    {
      get;
      set;
    }

    /// <summary>
    /// List of Type Names
    /// </summary>

    public List<string> Types
    {
      get;
      set;
    }

    #region constructors
    /// <summary>
    /// Empty constructor
    /// </summary>

    public LoaderFileInfo()
    {
      // With no type list given, all types are loaded by default.
      AllTypes = true;
      Types = new List<string>();
    }


    /// <summary>
    /// Constructor with arguments from Revit File Reader
    /// </summary>

    public LoaderFileInfo(FamilyInfo fi)
    {
      Id = fi.Id;
      AllTypes = true;
      Path = fi.Path;
      HasCatalog = fi.HasCatalog;
      Types = new List<string>();
      if (null != fi.Types)
      {
        foreach (FamilySymbolInfo fsi in fi.Types)
        {
          // Type names are trimmed, and names that end up blank are skipped rather than added.
          var typename = fsi.Name.Trim();
          if (string.IsNullOrEmpty(typename))
          {
            continue;
          }
          Types.Add(typename);
        }
      }
    }
    #endregion

    /// <summary>
    /// Removes an Unwanted Type from the List
    /// </summary>

    public void RemoveType(string type)
    {
      // Removing a name that is not in the list leaves the list unchanged.
      if (null != Types)
      {
        Types.Remove(type);
      }
    }

    /// <summary>
    /// Readable Filename without extension
    /// </summary>

    public override string ToString()
    {
      if (null == Path)
      {
        return "";
      }

      // For example, "C:\Lib\Door.rfa" gives "Door".
      return System.IO.Path.GetFileNameWithoutExtension(Path);
    }
  }
}
