/*
 * Runs the converter as a Revit command. It fills a new confirm_vm, registers the settings
 * compiler rules on it, and shows the dialog. After an OK it hands the view model and its folders
 * to main_logic.start_conversion, which takes the active document and the Revit template
 * locations.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace Revit_Converter_Generic
{
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var vm = new confirm_vm();
            // The compiler rules must be registered before any settings text is compiled.
            Custom_Functions.populate_compiler_rules(vm.compiler);
            using (var form = new confirm_form(vm))
            {
                // Cancelling or closing the dialog returns before any conversion starts.
                if (form.ShowDialog() != DialogResult.OK) return Result.Cancelled;
            }
            var result = main_logic.start_conversion(commandData, vm, commandData.Application.ActiveUIDocument.Document,
                vm.Files, new revit_file_locations(commandData.Application.Application));
            // An empty result string means success; any other result is shown as the message.
            TaskDialog.Show("Revit Converter", result == "" ? "The conversion finished." : result);
            return Result.Succeeded;
        }
    }
}
