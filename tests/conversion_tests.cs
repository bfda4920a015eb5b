/*
 * Runs whole conversions against the stub project and checks the saved listing. project_fixture
 * builds folders of .sat files with position_info.csv rows. A confirm_vm carries the settings
 * script, the attribute and rule files and the transform, and project.convert returns the error
 * text, which is empty on success. The listing lines starting with "instance", "filter" and "view"
 * then show family and type names, locations, rotations, parameters and filter overrides. Smaller
 * tests cover the rotation-matrix reader, the fixed order of name commands and how a document
 * transaction treats warnings and errors.
 */
using Autodesk.Revit.DB;
using Revit_Converter_Generic;
using rfa_converter_generic;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace tests
{
    public class conversion_tests
    {
        /// <summary>
        /// Identity rotation matrix, written into the nine xx..zz columns of a position row.
        /// </summary>
        const string identity = project_fixture.identity;

        /// <summary>
        /// Settings are on and attributes are attached, keyed by the id column; the compiler gets
        /// the add-in's command rules before any settings text is compiled.
        /// </summary>
        static confirm_vm make_vm(string settings, params string[] folders)
        {
            var vm = new confirm_vm { Files = folders, Is_Settings_Checked = true, Settings_Content = settings, Is_Info_Attach_Checked = true, Key_Attribute = "id" };
            Custom_Functions.populate_compiler_rules(vm.compiler);
            return vm;
        }

        [Fact]
        public void start_conversion_places_named_coloured_and_attributed_instances()
        {
            using (var project = new project_fixture())
            {
                // Each row is uid, family, layer, nine matrix values, px, py, pz and the layer
                // colour; a2 has a quarter-turn matrix and the blue Pipes colour.
                var vm = make_vm("prefix-family-name P_\nset-type-name T1\nset-parameter Status done\nset-family-template Beam.rft",
                    project.folder("a", "a1,box,Walls," + identity + ",1000,0,0,255,0,0", "a2,pipe,Pipes,0,1,0,-1,0,0,0,0,1,0,0,0,0,0,255"),
                    project.folder("b", "b1,slab,Walls," + identity + ",0,0,0,255,0,0"));
                // Header names are padded with spaces and a1 appears twice; the expected
                // parameters show the later a1 row supplying Weight and Mark, and a2's non-numeric
                // weight giving no Mass.
                vm.Attribute_File_Path = project.write("attributes.csv", " id, Weight ,Mark", "a1,99", "a1,12.5,first", "a2,heavy,second");
                vm.Param_Rule_Path = project.write("rules.csv", "attribute,parameter,type", "Weight,Mass,double", "Mark,Comments,string");
                vm.Is_Transform_Checked = true;
                // 304.8 mm is one foot, so the move is (1,0,0) in feet.
                vm.Trans_X = 304.8;
                vm.Rotation = 90;

                Assert.Equal("", project.convert(vm));

                Assert.StartsWith("family document from Beam.rft", File.ReadAllLines(project.path("a/box.rfa"))[0]);
                var lines = project.listing();
                var instances = lines.Where(x => x.StartsWith("instance")).ToList();
                string turn = "90 deg about (0,0,1) at (0,0,0)";
                // a1 sits 1000 mm, or 3.281 ft, along x; the 90 degree turn about z takes it to
                // (0,3.281,0), and the move adds 1 to x.
                Assert.EndsWith("family=P_box type=T1 location=(1,3.281,0) rotations=[" + turn + "] parameters=[Mass=12.5; Comments=first; Status=done]", instances[0]);
                // a2 is turned once by its own matrix and once by Rotation, while its origin only
                // picks up the move.
                Assert.EndsWith("family=P_pipe type=T1 location=(1,0,0) rotations=[" + turn + "; " + turn + "] parameters=[Comments=second; Status=done]", instances[1]);
                Assert.Contains("family=P_slab", instances[2]);
                Assert.Equal(3, instances.Count);
                // The second token of an instance line is its element id, so the Walls filter must
                // hold a1 and then b1.
                Assert.Contains(string.Format("filter Walls elements={0},{1}", instances[0].Split(' ')[1], instances[2].Split(' ')[1]), lines);
                // Exactly two views carry both layer filters, with cut colours taken from the
                // rows.
                Assert.Equal(2, lines.Count(x => x.StartsWith("view ") && x.Contains("Walls cut=(255,0,0)") && x.Contains("Pipes cut=(0,0,255)")));
                Assert.Contains("view Architectural Plan (template) filters=[] hidden=[]", lines);

                // A failing settings script stops the run, and its compiler message comes back
                // unchanged.
                vm.Settings_Content = "bogus";
                Assert.Equal("line 1: unknown command bogus", project.convert(vm));
                vm.Is_Settings_Checked = false;
                vm.Files = new[] { project.path("b") };
                // With settings off, family and type keep the .sat file's base name.
                Assert.Equal("", project.convert(vm));
                Assert.Contains(project.listing(), x => x.Contains("family=slab type=slab"));
            }
        }

        [Fact]
        public void failed_folders_are_listed_and_the_others_still_converted()
        {
            // The project is not saved, so the expected message begins with the unsaved-project
            // note.
            using (var project = new project_fixture(saved: false))
            {
                // no_position gets a .sat file but no position_info.csv.
                project.write(Directory.CreateDirectory(project.path("no_position")).Name + "/box.sat", "solid");
                var unknown = project.folder("unknown", "u1,ghost,Walls," + identity + ",0,0,0,1,2,3");
                // Renaming the .sat leaves entry u1's family ghost without a file of its own name.
                File.Move(Path.Combine(unknown, "ghost.sat"), Path.Combine(unknown, "box.sat"));
                var vm = make_vm("set-family-template Missing.rft", project.folder("no_sat"), project.path("no_position"), unknown,
                    project.folder("good", "g1,box,Walls," + identity + ",0,0,0,1,2,3"));
                vm.Attribute_File_Path = project.write("attributes.csv", "id,Mark", "g1,as text");
                vm.Param_Rule_Path = project.path("missing_rules.csv");

                // Each failing folder is listed by name, followed by its reason; good is still
                // converted.
                Assert.Equal("\nProject File is not saved. \nFailed : \n\tno_sat\n\tno .sat file in " + project.path("no_sat") +
                    "\n\tno_position\n\tposition file " + project.path("no_position/position_info.csv") + " is missing or invalid " +
                    "\n\tunknown\n\tfamily ghost of entry u1 has no .rfa file ", project.convert(vm));
                // The template named in the settings does not exist, so the default template is
                // used instead.
                Assert.StartsWith("family document from Metric Generic Model.rft", File.ReadAllLines(project.path("good/box.rfa"))[0]);
                // The listing is read from doc.PathName, so the document must be saved before it
                // is read.
                project.doc.SaveAs(project.path("project.rvt"), new SaveAsOptions());
                // With the rule file missing, the parameters are the key and Mark under their own
                // names, with the text kept as given.
                Assert.Single(project.listing(), x => x.EndsWith("parameters=[id=g1; Mark=as text]"));
            }
        }

        [Theory]
        [InlineData("1,0,0,0,1,0,0,0,1", 0, 0, 0, 1)]
        [InlineData("1,0,0,0,-1,0,0,0,-1", 180, 1, 0, 0)]
        [InlineData("-1,0,0,0,-1,0,0,0,1", 180, 0, 0, 1)]
        [InlineData("1,0,0,0,0,1,0,-1,0", 90, 1, 0, 0)]
        public void get_r_axis_angle_reads_the_rotation_matrix(string matrix, double degrees, double x, double y, double z)
        {
            var v = matrix.Split(',').Select(double.Parse).ToArray();
            // px of 304.8 mm places the axis start at (1,0,0) in feet.
            var p = new position_entry { xx = v[0], xy = v[1], xz = v[2], yx = v[3], yy = v[4], yz = v[5], zx = v[6], zy = v[7], zz = v[8], px = 304.8 };
            Line axis;
            double angle;
            Assert.True(Custom_Functions.get_r_axis_angle(p, out axis, out angle));
            Assert.Equal(degrees, angle * 180 / Math.PI, 6);
            // The axis ends one unit from its start along the rotation axis; for the identity
            // matrix, with angle 0, the expected axis is z.
            Assert.Equal(new XYZ(1 + x, y, z).ToString(), axis.GetEndPoint(1).ToString());
        }

        [Fact]
        public void name_commands_apply_in_their_fixed_order()
        {
            var vm = make_vm("");
            string msg;
            Assert.True(vm.compiler.compile_string("postfix-family-name _1\nprefix-family-name A_\nprefix-family-name B_\n" +
                "substitute-family-name o+ with 0\nprefix-type-name T_\npostfix-type-name _x", out msg));
            // The postfix is applied although it is written first, only the A_ prefix shows, and
            // o+ replaces the run oo in Door with one 0, giving A_D0r_1.
            Assert.Equal("A_D0r_1", Custom_Functions.transform_family_name(vm.compiler.cmds, "Door"));
            Assert.Equal("T_Door_x", Custom_Functions.transform_type_name(vm.compiler.cmds, "Door"));
            // Compiling again replaces the earlier commands, and set-type-name wins over the type
            // prefix.
            Assert.True(vm.compiler.compile_string("prefix-type-name T_\nset-type-name Fixed", out msg));
            Assert.Equal("Fixed", Custom_Functions.transform_type_name(vm.compiler.cmds, "Door"));
        }

        [Theory]
        [InlineData("W,W", "")]
        [InlineData("W,E,W", "E")]
        public void the_document_transaction_drops_warnings_on_commit(string severities, string left)
        {
            using (var project = new project_fixture())
            {
                var rh = new rfa_handler { active_document = project.doc };
                string msg;
                // A second start fails while the first transaction is still open.
                Assert.True(rh.start_document_transaction(out msg));
                Assert.False(rh.start_document_transaction(out msg));
                project.doc.failures.AddRange(severities.Split(',').Select(x => new FailureMessageAccessor(x == "W" ? FailureSeverity.Warning : FailureSeverity.Error)));
                // Commit succeeds only when every failure was a warning; warnings are removed and
                // errors stay, so W,E,W leaves E.
                Assert.Equal(left == "", rh.commit_document_transaction());
                Assert.Equal(left, string.Join(",", project.doc.failures.Select(x => x.GetSeverity().ToString()[0])));
            }
        }
    }
}
