/*
 * Runs one conversion of several project directories into the active document. Settings are
 * compiled first. Each directory is converted by rfa_converter and placed by rfa_handler inside
 * one shared document transaction, and the placed element ids are gathered for parameter_handler.
 * Parameters are filled only after that transaction commits, and the document is then saved.
 */
using setting_compiler;
using rfa_converter_generic;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Telvotro_Lib;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit;

namespace Revit_Converter_Generic
{
    public static class main_logic
    {

        /// <summary>
        /// Returns an empty string on full success. Otherwise it returns the save error and failure
        /// text, or the message from a failed settings compile, transaction start or commit.
        /// </summary>
        public static string start_conversion(
            ExternalCommandData commandData, confirm_vm_base vm, Document active_doc, string[] paths,
            default_file_locations df_locations)
        {
            Application app = commandData.Application.Application;

            var header_value_list = new List<Dictionary<string, string>>();
            Param_Rule_Result rule = null;
            if (vm.Is_Info_Attach_Checked)
            {
                header_value_list = Csv_Handler.build_dictionary_on_header(vm.Attribute_File_Path);
                rule = new Param_Rule_Result();
                rule.try_parse_param_rules(vm.Param_Rule_Path);
            }

            // gather information of all files
            string result_msg = "";
            string failure_files_str = "";
            string compile_msg;

            settings_compiler compiler = vm.compiler;
            // Compiling Settings_Content again with the vm's compiler refreshes compiler.cmds,
            // read below; a failed compile ends the run before any model change.
            if (vm.Is_Settings_Checked && !compiler.compile_string(vm.Settings_Content, out compile_msg))
            {
                return compile_msg;
            }
            var cmds = vm.Is_Settings_Checked ? compiler.cmds : new List<user_command>();
            rfa_converter rfa = new rfa_converter();
            var set_template_cmd = cmds.FirstOrDefault(x => x.command_name == "set-family-template");
            // An empty name makes family_template_path fall back to the default template.
            string user_specified_template_name = set_template_cmd == null ? "" : set_template_cmd.tokens[0];
            rfa.family_template = df_locations.family_template_path(user_specified_template_name);

            rfa_handler rh = new rfa_handler();
            rh.df_locations = df_locations;
            rh.active_document = active_doc;

            parameter_handler ph = new parameter_handler();
            ph.active_document = active_doc;
            ph.set_parameter_list(header_value_list);
            ph.set_key_attribute(vm.Key_Attribute);
            ph.set_parameter_rules(rule);
            ph.user_cmds = cmds;

            rh.user_cmds = cmds;

            if (vm.Is_Transform_Checked)
            {
                rh.set_transformation(vm.Trans_X, vm.Trans_Y, vm.Trans_Z, vm.Rotation);
            }

            string document_msg;

            // All directories' placements share this transaction, so a failed commit drops every
            // placement at once.
            if (!rh.start_document_transaction(out document_msg))
            {
                return document_msg;
            }



            foreach (var project_directory in paths)
            {
                rfa.project_directory = project_directory;
                // A directory that fails to convert or place adds its folder name and message and
                // is skipped; the rest still run. Example: failures in A and B return "\nFailed :
                // \n\tA\n\tmsgA\n\tB\n\tmsgB ".
                var status = rfa.convert_directory(app, out document_msg);
                if (!status)
                {
                    failure_files_str += string.Format("\n\t{0}\n\t{1}",
                        Path.GetFileName(project_directory),
                        document_msg);
                    continue;
                }

                rh.project_directory = project_directory;
                Dictionary<ElementId, string> uids;
                status = rh.place_rfas(out document_msg, out uids);

                if (!status)
                {
                    failure_files_str += string.Format("\n\t{0}\n\t{1}",
                        Path.GetFileName(project_directory),
                        document_msg);
                    continue;
                }
                // Each directory's element-to-key pairs are merged into one mapping, read by
                // fill_parameters_to_families after the commit.
                foreach (var id in uids.Keys)
                {
                    ph.id_key_mapping.Add(id, uids[id]);
                }
            }

            if (!rh.commit_document_transaction())
            {
                return "The placement was rolled back.";
            }
            ph.fill_parameters_to_families();
            
            try
            {
                // A failed save keeps the placed elements and only adds a note to the returned
                // message.
                active_doc.Save();
            }
            catch (Exception)
            {
                result_msg += "\nProject File is not saved. ";
            }
            if (failure_files_str != string.Empty)
            {
                result_msg += string.Format("\nFailed : {0} ", failure_files_str);
            }
            return result_msg;
        }

    }
}
