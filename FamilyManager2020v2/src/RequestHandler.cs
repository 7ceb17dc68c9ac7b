using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FamilyManager2020v2
{
    /// <summary>
    /// Runs the pane's requests in Revit's API context. For Select it loads the type chosen from
    /// the family that the pane put into MyVars1, then starts its placement as ExtCmd2 does.
    /// When no type is loaded (the type dialog was cancelled) nothing is placed, and the last
    /// chosen type stays for the ribbon's Place button.
    /// </summary>
    public class RequestHandler : IExternalEventHandler
    {
        private Request m_request = new Request();

        public Request Request
        {
            get { return m_request; }
        }

        public String GetName()
        {
            return "Family Manager request handler";
        }

        public void Execute(UIApplication uiapp)
        {
            switch (Request.Take())
            {
                case RequestId.Select:
                    ElementId last = MyVars1.singleton.Symb;
                    MyVars1.singleton.Symb = null;
                    LoadHelper.LoadInActiveDocuemnt(uiapp, new LoaderFileInfo { Path = MyVars1.singleton.FamilyFile }, true, true);
                    string msg = "";
                    if (MyVars1.singleton.Symb != null)
                        ExtCmd2.Place(uiapp, ref msg);
                    else
                        MyVars1.singleton.Symb = last;
                    break;
                default:
                    break;
            }
        }
    }
}
