// Stands in for Revit, the host that loads the add-in: Revit.exe MANIFEST PROJECT_FILE makes a project,
// saves it as PROJECT_FILE, loads the manifest's command and runs it with that project active.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var app = new Application(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Family Templates"), "");
        var document = app.NewProjectDocument(app.DefaultProjectTemplate);
        document.SaveAs(Path.GetFullPath(args[1]), new SaveAsOptions { OverwriteExistingFile = true });

        var manifest = XDocument.Load(args[0]).Descendants("AddIn").First(x => (string)x.Attribute("Type") == "Command");
        string assembly_path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), manifest.Element("Assembly").Value);
        var command = (IExternalCommand)Assembly.LoadFrom(assembly_path).CreateInstance(manifest.Element("FullClassName").Value);

        string message = "";
        var result = command.Execute(new ExternalCommandData(new UIApplication(app, document)), ref message, new ElementSet());
        Console.WriteLine("{0} {1}", result, message);
    }
}
