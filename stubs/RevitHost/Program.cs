// The host example (stand-in for Revit itself): reads .addin manifests, loads each assembly, calls
// OnStartup, raises ApplicationInitialized and Idling, runs each --click NAME against the active
// document, then OnShutdown. It prints each Result, message and exception.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.StandIn;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Drives add-ins from the command line as Revit would in one session: application entries in
    /// each manifest are built and started, while command entries are only recorded under their
    /// Text and class name. Then the session is initialized, idled, clicked through and shut down
    /// in that order.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> manifests = new List<string>(), clicks = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--click" && i + 1 < args.Length) clicks.Add(args[++i]);
                else manifests.Add(args[i]);
            }
            if (manifests.Count == 0)
            {
                Console.WriteLine("usage: RevitHost MANIFEST.addin... [--click NAME]...");
                return 2;
            }
            UIApplication uiApp = Host.NewSession();
            UIControlledApplication uiCApp = new UIControlledApplication(new ControlledApplication());
            List<IExternalApplication> apps = new List<IExternalApplication>();
            Dictionary<string, Tuple<string, string>> commands = new Dictionary<string, Tuple<string, string>>();
            foreach (string manifest in manifests)
            {
                foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn"))
                {
                    string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifest)), (string)addIn.Element("Assembly"));
                    string className = (string)addIn.Element("FullClassName");
                    if ((string)addIn.Attribute("Type") == "Command")
                    {
                        commands[(string)addIn.Element("Text") ?? className] = Tuple.Create(assembly, className);
                        commands[className] = Tuple.Create(assembly, className);
                        continue;
                    }
                    Console.WriteLine("Loading " + className + " from " + assembly);
                    try
                    {
                        uiCApp.ActiveAddInId = new AddInId(new Guid((string)addIn.Element("AddInId")));
                        IExternalApplication app = (IExternalApplication)Assembly.LoadFrom(assembly).GetType(className, true).GetConstructor(Type.EmptyTypes).Invoke(null);
                        apps.Add(app);
                        Console.WriteLine(className + ".OnStartup: " + app.OnStartup(uiCApp));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(className + ".OnStartup failed: " + Describe(ex));
                    }
                }
            }
            Host.Initialized(uiCApp, uiApp);
            // Idling is raised once here and once after each click, whereas Revit raises it over
            // and over while it waits for work.
            Host.Idle(uiCApp, uiApp);
            foreach (string click in clicks)
            {
                Click(uiApp, uiCApp, commands, click);
                Host.Idle(uiCApp, uiApp);
            }
            foreach (IExternalApplication app in apps)
            {
                try { Console.WriteLine(app.GetType().FullName + ".OnShutdown: " + app.OnShutdown(uiCApp)); }
                catch (Exception ex) { Console.WriteLine(app.GetType().FullName + ".OnShutdown failed: " + Describe(ex)); }
            }
            return 0;
        }

        /// <summary>A ribbon button's name, a manifest command, or a command's class name as a button names it.</summary>
        private static void Click(UIApplication uiApp, UIControlledApplication uiCApp, Dictionary<string, Tuple<string, string>> commands, string name)
        {
            Tuple<string, string> target;
            PushButton button = Host.Buttons(uiCApp).FirstOrDefault(b => b.Name == name || b.ItemText == name);
            if (button != null) target = Tuple.Create(button.AssemblyName, button.ClassName);
            else if (!commands.TryGetValue(name, out target))
            {
                Type found = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
                target = found == null ? null : Tuple.Create(found.Assembly.Location, found.FullName);
            }
            if (target == null)
            {
                Console.WriteLine(name + ": no such button or command");
                return;
            }
            string message = "";
            try
            {
                Type type = Assembly.LoadFrom(target.Item1).GetType(target.Item2, true);
                IExternalCommand command = (IExternalCommand)Activator.CreateInstance(type, true);
                Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine(name + ": " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(name + " failed: " + Describe(ex));
            }
        }

        private static string Describe(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            return ex.GetType().Name + ": " + ex.Message;
        }
    }
}
