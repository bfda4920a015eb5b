/*
 * Abstract source of file locations: subclasses give the template directory and project template
 * path. family_template_path picks a named template there, falling back to the default.
 */
using System.IO;

namespace Revit_Converter_Generic
{
    public abstract class default_file_locations
    {
        public string default_template_name { get { return "Metric Generic Model.rft"; } }

        /// <summary>
        /// Example: an empty name makes the combined path the directory itself, which File.Exists
        /// rejects, so the default template path is returned.
        /// </summary>
        public string family_template_path(string family_template_name)
        {
            var potential_template_path = Path.Combine(this.family_template_directory,
                family_template_name);
            if (File.Exists(potential_template_path))
            {
                return potential_template_path;
            }
            else return Path.Combine(this.family_template_directory, this.default_template_name);
        }

        public abstract string family_template_directory { get; }

        public abstract string project_template_path { get; }

        public readonly string position_file_path = "position_info.csv";
    }
}
