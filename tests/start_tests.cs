/*
 * Drives the real Command.Execute with its modal confirm_form. Handlers on Application.Idle find
 * the open form and run one scripted step per idle tick, looking controls up by name. The tests
 * check that an invalid confirm keeps the form open with a message while a valid one converts, and
 * that Cancel converts nothing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit_Converter_Generic;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    public class start_tests
    {
        static Result execute(project_fixture project, params Action<Func<string, Control>>[] steps)
        {
            int step = 0;
            // Each idle tick runs at most one step, so the form can handle the first click and
            // show its message before the next step runs.
            EventHandler on_idle = (s, e) =>
            {
                var form = Application.OpenForms.OfType<confirm_form>().FirstOrDefault();
                if (form != null && step < steps.Length) steps[step++](name => form.Controls.Find(name, true)[0]);
            };
            Application.Idle += on_idle;
            string message = "";
            var result = new Command().Execute(project.command_data, ref message, new ElementSet());
            // Unhooked so that forms in later tests are not driven by these steps.
            Application.Idle -= on_idle;
            return result;
        }

        [Fact]
        public void confirm_converts_the_folders_once_the_data_is_valid()
        {
            using (var project = new project_fixture())
            {
                string folder = project.folder("a", "a1,box,Walls," + project_fixture.identity + ",0,0,0,255,0,0"), shown = null;
                var result = execute(project,
                    find =>
                    {
                        find("folders").Text = folder;
                        ((CheckBox)find("Is_Info_Attach_Checked")).Checked = true;
                        ((Button)find("Confirm")).PerformClick();
                    },
                    find =>
                    {
                        // Read after the first click, showing that the form stayed open with the
                        // validation message.
                        shown = find("Message").Text;
                        ((CheckBox)find("Is_Info_Attach_Checked")).Checked = false;
                        ((Button)find("Confirm")).PerformClick();
                    });
                Assert.Equal("Please provide a key attribute", shown);
                Assert.Equal(Result.Succeeded, result);
                Assert.Contains(project.listing(), x => x.Contains("family=box"));
            }
        }

        [Fact]
        public void cancel_converts_nothing()
        {
            using (var project = new project_fixture())
            {
                Assert.Equal(Result.Cancelled, execute(project, find => ((Button)find("Cancel")).PerformClick()));
                Assert.DoesNotContain(project.listing(), x => x.StartsWith("view 3D"));
            }
        }
    }
}
