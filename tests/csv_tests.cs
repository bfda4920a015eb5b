/*
 * Checks confirm_vm.validate_vm_data. With attachment off, even a blank attribute file passes;
 * once it is on, a key attribute is required first, then the file must be valid, and a header line
 * holding the key is enough.
 */
using Revit_Converter_Generic;
using Xunit;

namespace tests
{
    public class csv_tests
    {
        [Fact]
        public void validate_vm_data_checks_key_attribute_and_attribute_file()
        {
            using (var project = new project_fixture())
            {
                var vm = new confirm_vm { Attribute_File_Path = project.write("blank.csv", "") };
                string msg;
                Assert.True(vm.validate_vm_data(out msg));
                vm.Is_Info_Attach_Checked = true;
                Assert.False(vm.validate_vm_data(out msg));
                Assert.Equal("Please provide a key attribute", msg);
                vm.Key_Attribute = "id";
                Assert.False(vm.validate_vm_data(out msg));
                Assert.Equal("csv file is invalid, information cannot be attached", msg);
                vm.Attribute_File_Path = project.write("a.csv", "id,Mark");
                Assert.True(vm.validate_vm_data(out msg));
            }
        }
    }
}
