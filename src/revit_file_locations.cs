/*
 * Gives default_file_locations the template locations of the running Revit application. Each
 * access reads them afresh from the application.
 */
using Autodesk.Revit.ApplicationServices;

namespace Revit_Converter_Generic
{
    public class revit_file_locations : default_file_locations
    {
        readonly Application app;

        public revit_file_locations(Application app)
        {
            this.app = app;
        }

        public override string family_template_directory { get { return app.FamilyTemplatePath; } }

        public override string project_template_path { get { return app.DefaultProjectTemplate; } }
    }
}
