/*
 * Builds the dialog that edits a confirm_vm as a three-column table of label, control and buttons.
 * Most controls are bound two-way to view-model properties by name through reflection. The folders
 * box only writes into Files, and the message label repaints on every property change. Confirm
 * sets DialogResult to OK, which closes the modal dialog, only when the view model validates.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Revit_Converter_Generic
{
    public class confirm_form : Form
    {
        readonly confirm_vm vm;
        /// <summary>
        /// Each add_row adds exactly three controls, so cells fill in the order label, control,
        /// buttons.
        /// </summary>
        readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };

        public confirm_form(confirm_vm vm)
        {
            this.vm = vm;
            Text = "Revit Converter";
            ClientSize = new Size(720, 640);
            // The first column sizes to its labels and the second takes all remaining width.
            table.ColumnStyles.Add(new ColumnStyle());
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // A null Files shows as an empty box.
            var folders = new TextBox { Name = "folders", Multiline = true, Height = 80, ScrollBars = ScrollBars.Vertical, Lines = vm.Files ?? new string[0] };
            // Lines are trimmed and blank ones dropped, so "  C:\a \n\n" gives one folder "C:\a".
            // A later change to vm.Files does not reach the box.
            EventHandler update_files = (s, e) => vm.Files = folders.Lines.Select(x => x.Trim()).Where(x => x != "").ToArray();
            folders.TextChanged += update_files;
            // Called once so that Files already holds the cleaned lines before any typing.
            update_files(null, null);
            add_row("Project folders, one a line", folders);

            add_row("", check_box("Transform", "Is_Transform_Checked"));
            add_row("X (mm)", text_box("Trans_X"));
            add_row("Y (mm)", text_box("Trans_Y"));
            add_row("Z (mm)", text_box("Trans_Z"));
            add_row("Rotation (degrees)", text_box("Rotation"));

            add_row("", check_box("Attach information", "Is_Info_Attach_Checked"));
            add_row("Key attribute", text_box("Key_Attribute"));
            add_row("Attribute file", text_box("Attribute_File_Path"), button("Select", vm.Select_Attribute_File));
            add_row("Parameter rule", text_box("Param_Rule_Path"), button("Select", vm.Select_Params_Rule), button("Clear", vm.Clear_Parameter_Rule));

            add_row("", check_box("Settings", "Is_Settings_Checked"));
            add_row("Settings file", text_box("Settings_Path"), button("Select", vm.Select_Settings), button("Load", vm.Load_Settings), button("Clear", vm.Clear_Settings));
            var settings_content = text_box("Settings_Content");
            settings_content.Multiline = true;
            settings_content.Height = 100;
            add_row("Settings content", settings_content);

            var message = new Label { Name = "Message", AutoSize = true };
            // Runs on every property change, so the label always reflects the latest Log_Message.
            vm.PropertyChanged += (s, e) =>
            {
                message.Text = vm.Message;
                message.ForeColor = vm.Is_Success ? Color.DarkGreen : Color.Red;
            };
            // Setting DialogResult to Cancel closes the modal dialog.
            add_row("", message, button("Tutorial", vm.OpenTutorial), button("Confirm", confirm), button("Cancel", () => DialogResult = DialogResult.Cancel));
            Controls.Add(table);
        }

        void confirm()
        {
            string msg;
            // On failure the reason is logged with success false and shows in red.
            if (vm.validate_vm_data(out msg)) DialogResult = DialogResult.OK;
            else vm.Log_Message(msg, false);
        }

        void add_row(string label, Control control, params Button[] buttons)
        {
            var button_panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            button_panel.Controls.AddRange(buttons);
            // The control fills its cell; an empty label still takes the first cell so the columns
            // stay aligned.
            control.Dock = DockStyle.Fill;
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            table.Controls.Add(button_panel);
        }

        TextBox text_box(string property) => bind(new TextBox(), "Text", property);

        CheckBox check_box(string text, string property) => bind(new CheckBox { Text = text, AutoSize = true }, "Checked", property);

        /// <summary>Two-way binding; a value that does not convert, such as a half-typed number, is not stored.</summary>
        T bind<T>(T control, string control_property, string property) where T : Control
        {
            // property must name a public property of confirm_vm, or source is null and the first
            // pull throws.
            PropertyInfo target = typeof(T).GetProperty(control_property), source = typeof(confirm_vm).GetProperty(property);
            // A push sets the view model, which raises PropertyChanged. Without this flag, pull
            // would rewrite the control mid-edit; for example, typing "1.50" would turn into
            // "1.5".
            bool pushing = false;
            // A null value shows as empty text.
            Action pull = () => target.SetValue(control, Convert.ChangeType(source.GetValue(vm) ?? "", target.PropertyType));
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == property && !pushing) pull(); };
            EventHandler push = (s, e) =>
            {
                pushing = true;
                // Conversion uses the current culture. Text such as "-" or "" for a double throws
                // FormatException, so the previous number stays in the view model.
                try { source.SetValue(vm, Convert.ChangeType(target.GetValue(control), source.PropertyType)); }
                catch (FormatException) { }
                pushing = false;
            };
            // Check boxes push when checked or unchecked; every other control pushes on each text
            // change.
            if (control is CheckBox) (control as CheckBox).CheckedChanged += push;
            else control.TextChanged += push;
            // The first pull shows the current view-model value before the form opens. The control
            // is named after its property.
            pull();
            control.Name = property;
            return control;
        }

        Button button(string text, Action action)
        {
            var b = new Button { Name = text, Text = text, AutoSize = true };
            b.Click += (s, e) => action();
            return b;
        }
    }
}
