/*
 * Turns every .sat file in project_directory into a family file beside it. Each file gets a fresh
 * family document from family_template, the geometry is imported into its first view in one
 * transaction, and the result is saved as the same name with .rfa, overwriting any existing file.
 * The first failure stops the run and puts the file name and error in msg; families already
 * written stay on disk.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.IO;
using System.Linq;

namespace rfa_converter_generic
{
    public class rfa_converter
    {
        public string family_template;
        public string project_directory;

        public bool convert_directory(Application app, out string msg)
        {
            msg = "";
            // Only the top folder is searched. A missing folder is treated like an empty one, so
            // both report no .sat file.
            var sat_files = Directory.Exists(project_directory) ? Directory.GetFiles(project_directory, "*.sat") : new string[0];
            if (sat_files.Length == 0)
            {
                msg = "no .sat file in " + project_directory;
                return false;
            }
            foreach (var sat_file in sat_files)
            {
                try
                {
                    // Created inside the try, so an unusable template is reported against the
                    // first file.
                    Document family_doc = app.NewFamilyDocument(family_template);
                    try
                    {
                        using (Transaction t = new Transaction(family_doc, "import"))
                        {
                            t.Start();
                            // Throws if the template has no view, which ends the run through the
                            // catch below.
                            var view = new FilteredElementCollector(family_doc).OfClass(typeof(View)).Cast<View>().First();
                            family_doc.Import(sat_file, new SATImportOptions(), view);
                            t.Commit();
                        }
                        family_doc.SaveAs(Path.ChangeExtension(sat_file, ".rfa"), new SaveAsOptions { OverwriteExistingFile = true });
                    }
                    finally
                    {
                        // Closes the document even when import or save fails. It was already
                        // saved, so nothing is written again.
                        family_doc.Close(false);
                    }
                }
                catch (Exception e)
                {
                    msg = string.Format("{0}: {1}", Path.GetFileName(sat_file), e.Message);
                    return false;
                }
            }
            return true;
        }
    }
}
