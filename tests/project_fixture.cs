/*
 * Builds a throwaway project for each test: a unique temp folder with empty Metric Generic Model
 * and Beam templates, plus a stub Application and project document, saved as project.rvt unless
 * asked not to. Helpers write text files, build input folders of .sat files and a
 * position_info.csv, run main_logic.start_conversion, and read the saved project back as lines;
 * Dispose deletes the folder.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit_Converter_Generic;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class project_fixture : IDisposable
    {
        public const string identity = "1,0,0,0,1,0,0,0,1";
        public readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        public readonly Application app;
        public readonly Document doc;

        public project_fixture(bool saved = true)
        {
            app = new Application(Directory.CreateDirectory(path("templates")).FullName, "");
            write("templates/Metric Generic Model.rft");
            write("templates/Beam.rft");
            doc = app.NewProjectDocument("");
            if (saved) doc.SaveAs(path("project.rvt"), new SaveAsOptions());
        }

        public ExternalCommandData command_data => new ExternalCommandData(new UIApplication(app, doc));

        public string path(string name) => Path.Combine(root, name);

        public string write(string name, params string[] lines)
        {
            File.WriteAllLines(path(name), lines);
            return path(name);
        }

        public string folder(string name, params string[] rows)
        {
            Directory.CreateDirectory(path(name));
            // One .sat file per row, named from the family column.
            foreach (var family in rows.Select(x => x.Split(',')[1])) write(name + "/" + family + ".sat", "solid");
            // The header fixes the column order the rows passed in must follow: uid, family,
            // layer, nine matrix values, position and layer colour.
            write(name + "/position_info.csv", new[] { "uid,family,layer,xx,xy,xz,yx,yy,yz,zx,zy,zz,px,py,pz,layer_r,layer_g,layer_b" }.Concat(rows).ToArray());
            return path(name);
        }

        public string convert(confirm_vm vm) => main_logic.start_conversion(command_data, vm, doc, vm.Files, new revit_file_locations(app));

        public string[] listing() => File.ReadAllLines(doc.PathName);

        public void Dispose() => Directory.Delete(root, true);
    }
}
