using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Tests.Shared
{
    /// <summary>Runs a command as the host does, and catches what is shown on the console.</summary>
    static class Commands
    {
        public static Result Run(IExternalCommand command, UIApplication uiApp, out string message)
        {
            message = "";
            return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
        }

        /// <summary>A user setting of the add-in whose ExtApp is given (its Settings class is internal).</summary>
        public static string Setting(Type extApp, string name)
        {
            object settings = extApp.Assembly.GetType(extApp.Namespace + ".Properties.Settings").GetProperty("Default").GetValue(null);
            return (string)settings.GetType().GetProperty(name).GetValue(settings);
        }

        public static string Console(Action action)
        {
            TextWriter old = System.Console.Out;
            StringWriter capture = new StringWriter();
            System.Console.SetOut(capture);
            try { action(); }
            finally { System.Console.SetOut(old); }
            return capture.ToString();
        }
    }
}
