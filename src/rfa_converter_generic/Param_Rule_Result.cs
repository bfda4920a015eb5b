/*
 * Loads parameter rules from a CSV with attribute, parameter and type columns, each row keyed by
 * header name. A missing column, an unknown type name or an empty file leaves the rules empty and
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvotro_Lib;

namespace rfa_converter_generic
{
    /// <summary>A CSV attribute,parameter,type: each attribute column goes into a parameter of that type.</summary>
    public class Param_Rule_Result
    {
        public class param_rule
        {
            public string attribute;
            public string parameter;
            public Type type;
        }

        /// <summary>
        /// Lookup is case-sensitive, so "Double" is unknown and fails the whole file.
        /// </summary>
        static readonly Dictionary<string, Type> type_names = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "double", typeof(double) }, { "int", typeof(int) }
        };

        public List<param_rule> rules = new List<param_rule>();

        public bool try_parse_param_rules(string path)
        {
            // Cleared first so that a failed parse never leaves the previous rules in place.
            rules = new List<param_rule>();
            try
            {
                // ToList forces every lookup to run inside the try, so a KeyNotFoundException from
                // a row is caught here.
                var parsed = Csv_Handler.build_dictionary_on_header(path).Select(row => new param_rule
                {
                    attribute = row["attribute"],
                    parameter = row["parameter"],
                    type = type_names[row["type"]]
                }).ToList();
                if (parsed.Count == 0) return false;
                rules = parsed;
                return true;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }
    }
}
