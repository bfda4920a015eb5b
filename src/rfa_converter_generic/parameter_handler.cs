/*
 * Writes attribute values onto placed instances. id_key_mapping pairs each element with its key
 * value, and the row of parameter_list whose key_attribute column equals that value supplies the
 * values. The rules, or without them every column as text, choose the target parameter. Each
 * set-parameter command from the settings is then applied to every mapped element. All writes
 * happen in one transaction, so no other transaction may be open on active_document.
 * active_document, user_cmds and the mapping must be set before filling.
 */
using Autodesk.Revit.DB;
using Revit_Converter_Generic;
using setting_compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace rfa_converter_generic
{
    public class parameter_handler
    {
        public Document active_document;
        public List<user_command> user_cmds;
        /// <summary>
        /// Element id to key value, filled from the placement step's uids.
        /// </summary>
        public Dictionary<ElementId, string> id_key_mapping = new Dictionary<ElementId, string>();

        List<Dictionary<string, string>> parameter_list = new List<Dictionary<string, string>>();
        string key_attribute;
        Param_Rule_Result rules;

        public void set_parameter_list(List<Dictionary<string, string>> parameter_list)
        {
            this.parameter_list = parameter_list;
        }

        public void set_key_attribute(string key_attribute)
        {
            this.key_attribute = key_attribute;
        }

        public void set_parameter_rules(Param_Rule_Result rules)
        {
            this.rules = rules;
        }

        public void fill_parameters_to_families()
        {
            using (Transaction t = new Transaction(active_document, "fill parameters"))
            {
                t.Start();
                foreach (var id in id_key_mapping.Keys)
                {
                    Element element = active_document.GetElement(id);
                    // The first matching row wins and later duplicates are ignored. A null
                    // key_attribute is tested as "" so that ContainsKey never receives null.
                    var row = parameter_list.FirstOrDefault(r => r.ContainsKey(key_attribute ?? "") && r[key_attribute] == id_key_mapping[id]);
                    // An element without a matching row still receives the set-parameter commands
                    // below.
                    if (row != null)
                    {
                        // Without rules every column goes into the parameter of its name as text.
                        var row_rules = rules != null && rules.rules.Count > 0 ? rules.rules : row.Keys.Select(x =>
                            new Param_Rule_Result.param_rule { attribute = x, parameter = x, type = typeof(string) });
                        // Rules whose attribute column is missing from this row are skipped.
                        foreach (var rule in row_rules.Where(x => row.ContainsKey(x.attribute)))
                        {
                            set_value(element.LookupParameter(rule.parameter), row[rule.attribute], rule.type);
                        }
                    }

                    // Runs after the row values, so a command overrides a rule value for the same
                    // parameter.
                    foreach (var cmd in user_cmds.Where(x => x.command_name == "set-parameter"))
                    {
                        // Takes tokens[0] as the parameter name and tokens[1] as its text value. A
                        // parameter the element lacks is skipped.
                        element.LookupParameter(cmd.tokens[0])?.Set(cmd.tokens[1]);
                    }
                }
                t.Commit();
            }
        }

        /// <summary>A value that does not convert to the rule's type is left out.</summary>
        static void set_value(Parameter parameter, string value, System.Type type)
        {
            if (parameter == null || !value.Validate_Type(type)) return;
            // For example, "12.5" with type double is set as 12.5, and "3" with type int as 3. A
            // number goes to Revit unconverted, and Revit reads a double in its internal units,
            // which is feet for lengths.
            object converted = TypeDescriptor.GetConverter(type).ConvertFromString(value);
            if (converted is double) parameter.Set((double)converted);
            else if (converted is int) parameter.Set((int)converted);
            else parameter.Set(value);
        }
    }
}
