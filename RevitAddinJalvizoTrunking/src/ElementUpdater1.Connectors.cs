namespace RevitAddinJalvizoTrunking
{
  using Autodesk.Revit.DB;

  public partial class ElementUpdater1
  {
    /// <summary>
    /// The connectors of a family instance's MEP model or of an MEP curve; null for other elements.
    /// </summary>
    public static ConnectorSet GetConnectors(Element e)
    {
      ConnectorSet connectors = null;
      FamilyInstance fi = e as FamilyInstance;
      if (fi != null && fi.MEPModel != null)
      {
        connectors = fi.MEPModel.ConnectorManager.Connectors;
      }
      else
      {
        MEPCurve curve = e as MEPCurve;
        if (curve != null)
        {
          connectors = curve.ConnectorManager.Connectors;
        }
      }
      return connectors;
    }
  }
}
