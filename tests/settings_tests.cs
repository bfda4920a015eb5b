/*
 * Exercises the settings compiler through the add-in's command rules: loading a file into
 * confirm_vm, error messages that name the line and token, and quoting that survives a ToString
 * round trip.
 */
using Revit_Converter_Generic;
using setting_compiler;
using System;
using System.Linq;
using Xunit;

namespace tests
{
    public class settings_tests
    {
        /// <summary>
        /// Compiles with the add-in's rules and fails the test at once if the text is rejected.
        /// </summary>
        static settings_compiler make_compiler(string content)
        {
            var compiler = new settings_compiler();
            Custom_Functions.populate_compiler_rules(compiler);
            string msg;
            Assert.True(compiler.compile_string(content, out msg));
            return compiler;
        }

        [Fact]
        public void load_settings_shows_the_compiled_commands()
        {
            using (var project = new project_fixture())
            {
                var vm = new confirm_vm { Settings_Path = project.write("settings.txt", "prefix-family-name  P_", "", "set-parameter Status \"in review\"") };
                Custom_Functions.populate_compiler_rules(vm.compiler);
                vm.Load_Settings();
                // The shown content is rebuilt from the compiled commands, so doubled spaces and
                // blank lines vanish while quotes are kept.
                Assert.Equal("prefix-family-name P_" + Environment.NewLine + "set-parameter Status \"in review\"", vm.Settings_Content);
                Assert.Equal("Settings are updated successfully.", vm.Message);
                vm.Settings_Path = project.path("missing.txt");
                vm.Load_Settings();
                // A missing file clears the content and marks the load as failed.
                Assert.Equal("", vm.Settings_Content);
                Assert.False(vm.Is_Success);
            }
        }

        /// <summary>
        /// Line numbers count blank lines, and tokens are numbered from 1 after the command name.
        /// </summary>
        [Theory]
        [InlineData("set-type-name A\nrename-family A", "line 2: unknown command rename-family")]
        [InlineData("set-parameter Status", "line 1: set-parameter takes 2 tokens, not 1")]
        [InlineData("\nsubstitute-family-name A by B", "line 2: token 2 \"by\" is not valid")]
        public void a_wrong_line_is_named_and_the_commands_stay(string content, string expected)
        {
            // A rejected compile must leave the earlier commands in place.
            var compiler = make_compiler("set-type-name kept");
            string msg;
            Assert.False(compiler.compile_string(content, out msg));
            Assert.Equal(expected, msg);
            Assert.Equal("kept", compiler.cmds.Single().tokens.Single());
        }

        [Fact]
        public void quoted_tokens_survive_the_round_trip_of_ToString()
        {
            // Quotes let a token hold spaces or be empty; ToString must quote them again so the
            // recompiled commands match.
            var compiler = make_compiler("set-family-template \"Metric Generic Model.rft\"\r\nset-parameter Mark \"\"\r\n");
            Assert.Equal("Metric Generic Model.rft", compiler.cmds[0].tokens[0]);
            var again = make_compiler(compiler.ToString());
            Assert.Equal(compiler.cmds.SelectMany(x => x.tokens.Prepend(x.command_name)), again.cmds.SelectMany(x => x.tokens.Prepend(x.command_name)));
        }
    }
}
