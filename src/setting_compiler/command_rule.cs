/*
 * Describes the settings language. A command_rule names a command and gives one token_rule per
 * expected token, each checking a token's type and an optional condition. A user_command holds one
 * compiled line. settings_compiler matches each line's name and tokens against these rules.
 */
using Revit_Converter_Generic;
using System;
using System.Collections.Generic;

namespace setting_compiler
{
    /// <summary>
    /// One command of the settings: its name and its tokens, in the order written.
    /// </summary>
    public class user_command
    {
        public string command_name;
        public List<string> tokens = new List<string>();
    }

    public class token_rule
    {
        public Type type;
        public Func<string, bool> condition;

        /// <summary>
        /// A null condition means the type check alone decides.
        /// </summary>
        public token_rule(Type type, Func<string, bool> condition = null)
        {
            this.type = type;
            this.condition = condition;
        }

        public bool is_valid(string token)
        {
            // The condition runs only after the type check passes, so it can rely on a token that
            // converts, such as a parsable number.
            return token.Validate_Type(type) && (condition == null || condition(token));
        }
    }

    public class command_rule
    {
        public string command_name;
        public List<token_rule> token_rules = new List<token_rule>();

        public command_rule(string command_name)
        {
            this.command_name = command_name;
        }
    }
}
