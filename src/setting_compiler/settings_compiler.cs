/*
 * Compiles settings text into user_commands. Each line is split into tokens by token_pattern, and
 * the first token names the command. The remaining tokens must match the named rule in count and
 * in each token_rule. rules must be filled before compiling, and ToString writes cmds back in the
 * same syntax.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace setting_compiler
{
    /// <summary>One command a line: its name, then its tokens; a token with spaces stands in quotes.</summary>
    public class settings_compiler
    {
        public List<command_rule> rules = new List<command_rule>();
        public List<user_command> cmds = new List<user_command>();

        /// <summary>
        /// For example, set-parameter "Fire Rating" 60 gives set-parameter, Fire Rating and 60. An
        /// unclosed quote, as in "a b, falls back to \S+ and gives "a and b.
        /// </summary>
        static readonly Regex token_pattern = new Regex("\"([^\"]*)\"|\\S+");

        public bool compile_file(string path, out string msg)
        {
            string content;
            try
            {
                content = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                msg = "settings file cannot be read: " + e.Message;
                return false;
            }
            return compile_string(content, out msg);
        }

        /// <summary>On an error cmds stay as they were and msg names the line and the reason.</summary>
        public bool compile_string(string content, out string msg)
        {
            var result = new List<user_command>();
            // Lines split on \n only, but a trailing \r is whitespace that \S+ never takes, so
            // CRLF text parses too. Null or empty content compiles to no commands.
            var lines = (content ?? "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var tokens = token_pattern.Matches(lines[i]).Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
                // Blank or whitespace-only lines are skipped.
                if (tokens.Count == 0) continue;
                var command = new user_command { command_name = tokens[0], tokens = tokens.Skip(1).ToList() };
                // If two rules share a name, the first one wins.
                var rule = rules.FirstOrDefault(x => x.command_name == command.command_name);
                string error = null;
                if (rule == null)
                {
                    error = "unknown command " + command.command_name;
                }
                else if (rule.token_rules.Count != command.tokens.Count)
                {
                    error = string.Format("{0} takes {1} tokens, not {2}", command.command_name, rule.token_rules.Count, command.tokens.Count);
                }
                else
                {
                    // Stops at the first bad token; the message counts tokens from 1.
                    for (int k = 0; k < command.tokens.Count && error == null; k++)
                    {
                        if (!rule.token_rules[k].is_valid(command.tokens[k]))
                            error = string.Format("token {0} \"{1}\" is not valid", k + 1, command.tokens[k]);
                    }
                }
                if (error != null)
                {
                    // Lines count from 1. The first error ends compiling, so later lines go
                    // unchecked.
                    msg = string.Format("line {0}: {1}", i + 1, error);
                    return false;
                }
                result.Add(command);
            }
            // cmds is replaced only when every line passes.
            cmds = result;
            msg = "";
            return true;
        }

        public override string ToString()
        {
            // Empty tokens and tokens with whitespace are quoted so that they parse back as one
            // token; for example, "" is written as a pair of quotes.
            return string.Join(Environment.NewLine, cmds.Select(c => string.Join(" ",
                new[] { c.command_name }.Concat(c.tokens.Select(t => t == "" || t.Any(char.IsWhiteSpace) ? "\"" + t + "\"" : t)))));
        }
    }
}
