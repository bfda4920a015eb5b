// Stands in for the Revit API so the add-in builds and runs here: the application, the UI side and attributes.
using System;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// Imitates Revit's application. A new family document holds only one view. NewProjectDocument
    /// ignores its template argument and builds a fixed set of elements, whereas Revit opens the
    /// given template.
    /// </summary>
    public class Application
    {
        public Application(string family_template_path, string default_project_template)
        {
            FamilyTemplatePath = family_template_path;
            DefaultProjectTemplate = default_project_template;
        }

        public string FamilyTemplatePath { get; }
        public string DefaultProjectTemplate { get; }

        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName)) throw new FileNotFoundException("The family template does not exist: " + templateFileName);
            var document = new Document(templateFileName);
            document.add(new View(document, "Ref. Level", false), false);
            return document;
        }

        public Document NewProjectDocument(string templateFileName)
        {
            var document = new Document(null);
            document.add(new View(document, "Level 1", false), false);
            document.add(new View(document, "Architectural Plan", true), false);
            document.add(new ViewFamilyType(document, "3D View", ViewFamily.ThreeDimensional), false);
            document.add(new FillPatternElement(document, "<Solid fill>", true), false);
            return document;
        }
    }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.ApplicationServices;

    public enum Result { Succeeded, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIDocument { public Document Document { get; internal set; } }

    public class UIApplication
    {
        public UIApplication(Application application, Document active_document)
        {
            Application = application;
            ActiveUIDocument = new UIDocument { Document = active_document };
        }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Writes to the console here, whereas Revit's TaskDialog.Show opens a dialog.
        /// </summary>
        public static void Show(string title, string mainInstruction) => Console.WriteLine("{0}: {1}", title, mainInstruction);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}
