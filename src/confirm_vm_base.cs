/*
 * View-model state for a conversion run: chosen files, transform values, key attribute, settings
 * text, and the settings_compiler that main_logic.start_conversion reuses. The file-selection
 * methods store a path only after Csv_Handler.get_headers reads it, so a rejected file leaves the
 * previous path in place. Load_Settings compiles the file at Settings_Path and puts the compiler's
 * text form into Settings_Content, which start_conversion compiles again from that string.
 */
using Telvotro_Lib;
using System;

namespace Revit_Converter_Generic
{
    public class confirm_vm_base : base_vm
    {
        internal bool _is_transform_checked = false;
        internal string[] files;
        internal double rotation;
        internal double trans_x;
        internal double trans_y;
        internal double trans_z;
        internal bool _is_info_attach_checked = false;
        internal bool _is_settings_checked = false;
        internal string key_attribute;
        internal string attribute_path;
        internal string params_rule_path;
        internal string settings_path;
        internal string settings_content;
        /// <summary>
        /// start_conversion compiles Settings_Content with this same instance and then reads its
        /// cmds.
        /// </summary>
        public setting_compiler.settings_compiler compiler = new setting_compiler.settings_compiler();

        public virtual string Settings_Content { get; set; }
        public virtual bool Is_Settings_Checked { get; set; }

        public virtual string Settings_Path { get; set; }

        public virtual bool Is_Info_Attach_Checked { get; set; }
        public virtual string Key_Attribute { get; set; }

        public virtual double Trans_X { get; set; }

        public virtual double Trans_Y { get; set; }

        public virtual double Trans_Z { get; set; }

        public virtual string[] Files { get; set; }

        public virtual double Rotation { get; set; }

        public virtual bool Is_Transform_Checked { get; set; }
        public virtual string Attribute_File_Path { get; set; }

        public virtual string Param_Rule_Path { get; set; }

        /// <summary>
        /// Checks run only when information attachment is on: the key attribute must be non-blank
        /// and the attribute file's headers must be readable. msg stays empty on success.
        /// </summary>
        public bool validate_vm_data(out string msg)
        {
            msg = "";
            if (this.Is_Info_Attach_Checked)
            {
                if (string.IsNullOrWhiteSpace(this.Key_Attribute))
                {
                    msg = "Please provide a key attribute";
                    return false;
                }

                var headers = Csv_Handler.get_headers(this.Attribute_File_Path);
                if (headers == null)
                {
                    msg = "csv file is invalid, information cannot be attached";
                    return false;
                }
            }
            return true;
        }

        public void Select_Attribute_File()
        {
            string source;
            // A cancelled or failed selection, or unreadable headers, stores nothing. Each outcome
            // is logged with true for success and false otherwise.
            bool selected = IO_Handler.try_select_a_file(out source);
            if (!selected)
            {
                this.Log_Message("file selection failed", false);
                return;
            }
            var headers = Csv_Handler.get_headers(source);
            if (headers == null)
            {
                this.Log_Message("csv file is invalid", false);
                return;
            }
            this.Attribute_File_Path = source;
            this.Log_Message("attributes file selected", true);
        }

        public void Select_Params_Rule()
        {
            string source;
            bool selected = IO_Handler.try_select_a_file(out source);
            if (!selected)
            {
                this.Log_Message("file selection failed", false);
                return;
            }
            var headers = Csv_Handler.get_headers(source);
            if (headers == null)
            {
                this.Log_Message("csv file is invalid", false);
                return;
            }
            this.Param_Rule_Path = source;
            this.Log_Message("attributes file selected", true);
        }

        public void Load_Settings()
        {
            // On failure Settings_Content is emptied, so a later run does not reuse the previous
            // settings text.
            var compiled = compiler.compile_file(this.Settings_Path, out var msg);
            if (compiled)
            {
                this.Settings_Content = compiler.ToString();
                this.Log_Message("Settings are updated successfully.", true);
                return;
            }
            this.Settings_Content = "";
            this.Log_Message(msg, false);
        }

        /// <summary>
        /// Clears only the text; Settings_Path and the compiler's last result stay as they are.
        /// </summary>
        public void Clear_Settings()
        {
            this.Settings_Content = "";
            this.Log_Message("Addtional Settings Cleared", true);
        }

        public void Select_Settings()
        {
            string source;
            bool selected = IO_Handler.try_select_a_file(out source);
            if (!selected)
            {
                this.Log_Message("file selection failed", false);
                return;
            }
            var headers = Csv_Handler.get_headers(source);
            if (headers == null)
            {
                this.Log_Message("csv file is invalid", false);
                return;
            }
            this.Settings_Path = source;
            this.Log_Message("settings file selected", true);
        }

        public void Clear_Parameter_Rule()
        {
            this.Param_Rule_Path = "";
            this.Log_Message("Parameter Rule Cleared.", true);
        }

        /// <summary>
        /// Opens the tutorial with the system's default handler; any failure to start it is
        /// reported through User_Handler instead of being thrown.
        /// </summary>
        public void OpenTutorial()
        {
            string target = @"\\docs-server.example\Public\Austausch\Docs\revit_converter.html";
            try
            {
                System.Diagnostics.Process.Start(target);      
            }
            catch (Exception)
            {
                User_Handler.WriteLine("You do not have access to the company network.");
            }

        }
    }
}
