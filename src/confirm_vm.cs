/*
 * Concrete view model. Each overridden property stores into a backing field from confirm_vm_base
 * and, through set_field, raises PropertyChanged under its own name. That event keeps
 * confirm_form's bindings and message label in step. The backing fields and the actions behind the
 * form's buttons come from the base class, not from here.
 */
namespace Revit_Converter_Generic
{
    public class confirm_vm : confirm_vm_base
    {
        /// <summary>
        /// Edited as free text in the form's multiline settings box.
        /// </summary>
        public override string Settings_Content { get { return settings_content; } set { set_field(ref settings_content, value); } }
        public override bool Is_Settings_Checked { get { return _is_settings_checked; } set { set_field(ref _is_settings_checked, value); } }
        public override string Settings_Path { get { return settings_path; } set { set_field(ref settings_path, value); } }
        public override bool Is_Info_Attach_Checked { get { return _is_info_attach_checked; } set { set_field(ref _is_info_attach_checked, value); } }
        public override string Key_Attribute { get { return key_attribute; } set { set_field(ref key_attribute, value); } }
        /// <summary>
        /// In millimetres. The form's text is converted to double before it is stored.
        /// </summary>
        public override double Trans_X { get { return trans_x; } set { set_field(ref trans_x, value); } }
        public override double Trans_Y { get { return trans_y; } set { set_field(ref trans_y, value); } }
        public override double Trans_Z { get { return trans_z; } set { set_field(ref trans_z, value); } }
        /// <summary>
        /// Not bound by name: the form writes the trimmed, non-blank lines of its folders box here.
        /// </summary>
        public override string[] Files { get { return files; } set { set_field(ref files, value); } }
        /// <summary>
        /// In degrees, as the form labels it.
        /// </summary>
        public override double Rotation { get { return rotation; } set { set_field(ref rotation, value); } }
        public override bool Is_Transform_Checked { get { return _is_transform_checked; } set { set_field(ref _is_transform_checked, value); } }
        public override string Attribute_File_Path { get { return attribute_path; } set { set_field(ref attribute_path, value); } }
        public override string Param_Rule_Path { get { return params_rule_path; } set { set_field(ref params_rule_path, value); } }
    }
}
