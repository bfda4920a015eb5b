/*
 * Static Revit helpers for the converter. One turns a position_entry's rotation matrix into an
 * axis line and angle. Others create an isometric 3D view, hide categories, and build selection
 * filters with solid colour overrides in non-template views. When get_layer_color_mapping's keys
 * match the names given to create_selection_filters, override_filter_color can colour those
 * filters, because it looks colours up by filter name. populate_compiler_rules defines the
 * commands the settings text may use, and the transform_*_name methods apply compiled commands to
 * family and type names. Only create_3d_view and hide_category_in_all_views open their own
 * transactions.
 */
using Autodesk.Revit.DB;
using Telvotro_Lib;
using setting_compiler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Revit_Converter_Generic
{
    public static class Custom_Functions
    {
        /// <summary>
        /// Converts the 3x3 rotation in p into an axis-angle pair. A nearly symmetric matrix means
        /// the angle is 0 or π; otherwise the axis comes from the antisymmetric part and the angle
        /// from the trace. Every path returns true.
        /// </summary>
        public static bool get_r_axis_angle(position_entry p, out Line axis, out double angle)
        {
            //assume the exact transformation is computed, this computes the axis and angle compoenents from the rotation matrix

            double tolerance = 0.01;
            double error = 0.1;
            double axis_x, axis_y, axis_z;
            // A rotation matrix equals its transpose only at angle 0 or π, so matching
            // off-diagonal pairs send control to those two cases.
            if (Math.Abs(p.yx - p.xy) < tolerance
                && Math.Abs(p.xz - p.zx) < tolerance
                && Math.Abs(p.zy - p.yz) < tolerance)
            {
                // Identity test: off-diagonal sums near zero and trace near 3, since 1 + 2·cos 0 =
                // 3. Any axis fits a zero angle, so z is used.
                if (Math.Abs(p.yx + p.xy) < error
                    && Math.Abs(p.xz + p.zx) < error
                    && Math.Abs(p.zy + p.yz) < error
                    && Math.Abs(p.xx + p.yy + p.zz - 3) < error
                    )
                {
                    axis_x = 0;
                    axis_y = 0;
                    axis_z = 1;

                    angle = 0;
                }
                else
                {
                    // At π the matrix is 2nnᵀ − I, so (R + I)/2 = nnᵀ: its diagonal gives squared
                    // axis components and the off-diagonal averages give their products. Example:
                    // a half turn about x has diagonal (1, −1, −1), giving xx = 1, yy = 0, zz = 0
                    // and axis (1, 0, 0).
                    angle = Math.PI;
                    double xx = (p.xx + 1) / 2;
                    double yy = (p.yy + 1) / 2;
                    double zz = (p.zz + 1) / 2;
                    double xy = (p.xy + p.yx) / 4;
                    double xz = (p.xz + p.zx) / 4;
                    double yz = (p.yz + p.zy) / 4;
                    // Dividing by the largest component keeps the divisor away from zero. On ties
                    // (xx == yy, or xx == zz) control falls to a later branch whose component is
                    // still the largest.
                    if (xx > yy && xx > zz)
                    {
                        // Reached only when even the largest squared component is below tolerance;
                        // a fixed 45-degree axis in the other two coordinates replaces a division
                        // by a tiny value.
                        if (xx < tolerance)
                        {
                            axis_x = 0;
                            axis_y = 0.7071;
                            axis_z = 0.7071;
                        }
                        else
                        {
                            axis_x = Math.Sqrt(xx);
                            axis_y = xy / axis_x;
                            axis_z = xz / axis_x;
                        }
                    }
                    else if (yy > zz)
                    {
                        if (yy < tolerance)
                        {
                            axis_x = 0.7071;
                            axis_y = 0;
                            axis_z = 0.7071;
                        }
                        else
                        {
                            axis_y = Math.Sqrt(yy);
                            axis_x = xy / axis_y;
                            axis_z = yz / axis_y;
                        }
                    }
                    else
                    {
                        if (zz < tolerance)
                        {
                            axis_x = 0.7071;
                            axis_y = 0.7071;
                            axis_z = 0;
                        }
                        else
                        {
                            axis_z = Math.Sqrt(zz);
                            axis_x = xz / axis_z;
                            axis_y = yz / axis_z;
                        }
                    }
                }
            }
            else
            {
                // General case: Rᵀ − R holds 2·sin(angle)·axis, so its length s is 2·sin(angle)
                // and dividing by s gives a unit axis. Example: a 90-degree turn has trace 1, so
                // Acos(0) = π/2 and s = 2.
                double s = Math.Sqrt((p.yz - p.zy) * (p.yz - p.zy)
                   + (p.zx - p.xz) * (p.zx - p.xz)
                   + (p.xy - p.yx) * (p.xy - p.yx));
                // s near zero would divide by almost nothing; s = 1 keeps the components finite,
                // left unnormalised.
                if (Math.Abs(s) < 0.001)
                {
                    s = 1;
                }
                // The trace of a rotation is 1 + 2·cos(angle), so (trace − 1)/2 is the cosine;
                // Acos gives an angle in [0, π].
                angle = Math.Acos((p.xx + p.yy + p.zz - 1) / 2);
                axis_x = (p.yz - p.zy) / s;
                axis_y = (p.zx - p.xz) / s;
                axis_z = (p.xy - p.yx) / s;
            }
            // The line starts at the entry's px, py, pz, each passed through
            // Unit_Handler.mm_to_foot before use as Revit coordinates.
            XYZ p1 = new XYZ(Unit_Handler.mm_to_foot(p.px), Unit_Handler.mm_to_foot(p.py), Unit_Handler.mm_to_foot(p.pz));

            // The second point lies one axis vector away, so the line points along the axis and
            // its length equals the axis magnitude.
            axis = Line.CreateBound(p1, p1 + new XYZ(axis_x, axis_y, axis_z));

            return true;
        }

        /// <summary>
        /// Creates an isometric 3D view named "3D" unless any View already has that name, in which
        /// case nothing changes. It uses the first three-dimensional ViewFamilyType found, and
        /// creation and orientation share one transaction.
        /// </summary>
        public static void create_3d_view(Autodesk.Revit.DB.Document doc)
        {
            string view_name = "3D";
            if (new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .FirstOrDefault(x => x.Name == view_name) != null) return;

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            var view_family_type = collector.OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType))
                .Cast<ViewFamilyType>().
                FirstOrDefault(x => x.ViewFamily == Autodesk.Revit.DB.ViewFamily.ThreeDimensional);
            Autodesk.Revit.DB.View3D new_view;
            using (Transaction t = new Transaction(doc, "abc"))
            {
                t.Start();
                new_view = View3D.CreateIsometric(doc, view_family_type.Id);
                new_view.Name = view_name;

                XYZ dir = new XYZ(0, 0, 1);//z unit vector
                XYZ up = new XYZ(0, 0, -1);
                XYZ right = new XYZ(0, 1, 0);

                // All three vectors get the same two rotations, so their relative angles are kept.
                // 54.736 degrees is acos(1/√3): tilting (0, 0, 1) by it about x, then turning 45
                // degrees about z, gives about (0.577, −0.577, 0.577), a cube diagonal.
                dir = rotate_x(dir, 54.736d * Math.PI / 180);
                up = rotate_x(up, 54.736d * Math.PI / 180);
                right = rotate_x(right, 54.736d * Math.PI / 180);
                dir = rotate_z(dir, Math.PI / 4);
                up = rotate_z(up, Math.PI / 4);
                right = rotate_z(right, Math.PI / 4);

                new_view.SetOrientation(new ViewOrientation3D(dir, right, up));
                t.Commit();
            }
        }


        /// <summary>
        /// Hides the given built-in categories in every non-template view within one transaction.
        /// Categories are looked up once beforehand, so the view loop only calls SetCategoryHidden.
        /// </summary>
        public static void hide_category_in_all_views(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.BuiltInCategory[] categories)
        {
            List<Category> cats = new List<Category>();
            foreach (var b in categories)
            {
                cats.Add(doc.Settings.Categories.get_Item(b));
            }
            using (Transaction t = new Transaction(doc))
            {
                t.Start("Hide All Views");
                var views = new FilteredElementCollector(doc);
                views.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_Views);
                foreach (var view in views)
                {
                    Autodesk.Revit.DB.View v = view as Autodesk.Revit.DB.View;
                    if (!v.IsTemplate)
                    {
                        foreach (var category in cats)
                        {
                            v.SetCategoryHidden(category.Id, true);
                        }
                    }
                }



                t.Commit();
            }
        }

        /// <summary>
        /// Rotates about z by rad radians, counter-clockwise seen from +z, keeping z; (1, 0, 0) by
        /// π/2 becomes (0, 1, 0).
        /// </summary>
        private static Autodesk.Revit.DB.XYZ rotate_z(Autodesk.Revit.DB.XYZ vector, double rad)
        {
            var x = vector.X;
            var y = vector.Y;
            var z = vector.Z;
            double _x = x * Math.Cos(rad) - y * Math.Sin(rad);
            double _y = x * Math.Sin(rad) + y * Math.Cos(rad);
            return new Autodesk.Revit.DB.XYZ(_x, _y, z);
        }

        /// <summary>
        /// Rotates about x by the right-hand rule, keeping x; (0, 1, 0) by π/2 becomes (0, 0, 1).
        /// </summary>
        private static Autodesk.Revit.DB.XYZ rotate_x(Autodesk.Revit.DB.XYZ vector, double rad)
        {
            var x = vector.X;
            var y = vector.Y;
            var z = vector.Z;
            double _y = y * Math.Cos(rad) - z * Math.Sin(rad);
            double _z = y * Math.Sin(rad) + z * Math.Cos(rad);
            return new Autodesk.Revit.DB.XYZ(x, _y, _z);
        }

        /// <summary>
        /// Rotates about y by the right-hand rule, keeping y; (0, 0, 1) by π/2 becomes (1, 0, 0).
        /// </summary>
        private static Autodesk.Revit.DB.XYZ rotate_y(Autodesk.Revit.DB.XYZ vector, double rad)
        {
            var x = vector.X;
            var y = vector.Y;
            var z = vector.Z;
            double _z = z * Math.Cos(rad) - x * Math.Sin(rad);

            return new Autodesk.Revit.DB.XYZ(z * Math.Sin(rad) + x * Math.Cos(rad), y, _z);
        }

        /// <summary>
        /// Adds ids to the selection filter named filter_name and returns its id. An existing
        /// filter of that name has the ids added to its set; otherwise a new one is created. No
        /// transaction is opened here, so the caller must have one running.
        /// </summary>
        public static ElementId create_selection_filter(Autodesk.Revit.DB.Document doc, string filter_name, List<ElementId> ids)
        {
            ElementId result = ElementId.InvalidElementId;
            // A false result means a filter element already uses the name, so it is reused instead
            // of creating a second filter with that name.
            if (!FilterElement.IsNameUnique(doc, filter_name))
            {
                var filter = new FilteredElementCollector(doc)
                    .OfClass(typeof(SelectionFilterElement)).Cast<SelectionFilterElement>()
                    .Where(f => f.Name == filter_name).First();
                filter.AddSet(ids);
                result = filter.Id;
            }
            else
            {
                SelectionFilterElement new_filter = SelectionFilterElement.Create(doc, filter_name);
                new_filter.AddSet(ids);
                result = new_filter.Id;
            }

            return result;
        }

        /// <summary>
        /// Creates or extends one selection filter per key with that key's ids, and keeps only
        /// valid ids in the dictionary's enumeration order. An empty dictionary gives an empty
        /// list.
        /// </summary>
        public static List<ElementId> create_selection_filters(Autodesk.Revit.DB.Document doc, Dictionary<string, List<ElementId>> filter_elements_mapping)
        {
            List<ElementId> result = new List<ElementId>();
            foreach (var key in filter_elements_mapping.Keys)
            {
                var filter_id = create_selection_filter(doc, key, filter_elements_mapping[key]);
                if (filter_id != null && filter_id != ElementId.InvalidElementId) result.Add(filter_id);
            }
            return result;
        }

        /// <summary>
        /// In one view, gives every selection filter whose name is a key in filter_color_mapping a
        /// solid surface and cut pattern in the mapped colour. Filters not named in the mapping
        /// stay unchanged, and keys with no matching filter are ignored.
        /// </summary>
        public static void override_filter_color(Autodesk.Revit.DB.Document doc, View view, Dictionary<string, Color> filter_color_mapping)
        {
            Dictionary<ElementId, OverrideGraphicSettings> results = new Dictionary<ElementId, OverrideGraphicSettings>();
            var fills = new FilteredElementCollector(doc);
            fills.OfClass(typeof(FillPatternElement));
            // Remains InvalidElementId if no solid fill pattern exists; otherwise the first solid
            // one found is used.
            ElementId fill_id = ElementId.InvalidElementId;
            foreach (FillPatternElement fill in fills)
            {
                if (fill.GetFillPattern().IsSolidFill)
                {
                    fill_id = fill.Id;
                    break;
                }
            }

            var filters = new FilteredElementCollector(doc);
            filters.OfClass(typeof(SelectionFilterElement));
            foreach (SelectionFilterElement filter in filters)
            {
                if (filter_color_mapping.ContainsKey(filter.Name))
                {
                    // Starting from the view's current overrides keeps every setting not changed
                    // below.
                    OverrideGraphicSettings over = view.GetFilterOverrides(filter.Id);
                    over.SetSurfaceForegroundPatternId(fill_id);
                    over.SetSurfaceForegroundPatternColor(filter_color_mapping[filter.Name]);
                    over.SetSurfaceForegroundPatternVisible(true);
                    over.SetCutForegroundPatternId(fill_id);
                    over.SetCutForegroundPatternColor(filter_color_mapping[filter.Name]);
                    over.SetCutForegroundPatternVisible(true);

                    // Overrides are collected first and applied in a second loop, so the collector
                    // is fully walked before the view is modified.
                    results.Add(filter.Id, over);
                }
            }

            foreach (var fid in results.Keys)
            {
                view.SetFilterOverrides(fid, results[fid]);
            }
        }

        /// <summary>
        /// Runs override_filter_color on each non-template view, so the fill pattern and filters
        /// are searched again for every view.
        /// </summary>
        public static void override_filter_color_for_all_views(Autodesk.Revit.DB.Document doc, Dictionary<string, Color> filter_color_mapping)
        {
            var views = new FilteredElementCollector(doc);
            views.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_Views);
            foreach (var v in views)
            {
                View view = v as View;
                if (!view.IsTemplate)
                {
                    override_filter_color(doc, view, filter_color_mapping);
                }
            }
        }

        /// <summary>
        /// Adds each filter id to every non-template view that does not already list it, so a
        /// repeated call adds no filter twice.
        /// </summary>
        public static void add_filter_to_all_views(Autodesk.Revit.DB.Document doc, List<ElementId> filter_ids)
        {
            var views = new FilteredElementCollector(doc);
            views.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_Views);
            foreach (var v in views)
            {
                View view = v as View;
                if (!view.IsTemplate)
                {
                    var filters = view.GetFilters();
                    foreach (var fid in filter_ids)
                    {
                        if (!filters.Contains(fid))
                        {
                            view.AddFilter(fid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extension reporting whether targetType's TypeDescriptor converter accepts input. The
        /// converted value is discarded, and any exception gives false. Example: "12" with
        /// typeof(int) gives true, "abc" gives false.
        /// </summary>
        public static bool Validate_Type(this string input, Type targetType)
        {
            try
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(targetType);
                converter.ConvertFromString(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces compiler.rules with eight commands, each a name followed by its ordered token
        /// rules. set-parameter takes two strings, substitute-family-name three, and the rest one
        /// each.
        /// </summary>
        public static void populate_compiler_rules(settings_compiler compiler)
        {
            var set_parameter_rule = new command_rule("set-parameter");
            set_parameter_rule.token_rules.Add(new token_rule(typeof(string)));
            set_parameter_rule.token_rules.Add(new token_rule(typeof(string)));


            var prefix_family_name_rule = new command_rule("prefix-family-name");
            prefix_family_name_rule.token_rules.Add(new token_rule(typeof(string)));

            var postfix_family_name_rule = new command_rule("postfix-family-name");
            postfix_family_name_rule.token_rules.Add(new token_rule(typeof(string)));

            var prefix_type_name_rule = new command_rule("prefix-type-name");
            prefix_type_name_rule.token_rules.Add(new token_rule(typeof(string)));

            var postfix_type_name_rule = new command_rule("postfix-type-name");
            postfix_type_name_rule.token_rules.Add(new token_rule(typeof(string)));

            var replace_name_rule = new command_rule("substitute-family-name");
            replace_name_rule.token_rules.Add(new token_rule(typeof(string)));
            // The middle token must be the literal "with", so the command reads pattern, with,
            // replacement; transform_family_name reads tokens 0 and 2.
            replace_name_rule.token_rules.Add(new token_rule(typeof(string), x => x == "with"));
            replace_name_rule.token_rules.Add(new token_rule(typeof(string)));

            var set_type_name_rule = new command_rule("set-type-name");
            set_type_name_rule.token_rules.Add(new token_rule(typeof(string)));

            var set_family_template_rule = new command_rule("set-family-template");
            set_family_template_rule.token_rules.Add(new token_rule(typeof(string)));

            compiler.rules = new List<command_rule>()
            {
                set_parameter_rule,
                prefix_family_name_rule,
                postfix_family_name_rule,
                prefix_type_name_rule,
                postfix_type_name_rule,
                replace_name_rule,
                set_type_name_rule,
                set_family_template_rule
            };
        }

        /// <summary>
        /// Applies family-name commands in a fixed order: regex substitution, then prefix, then
        /// postfix, using only the first command of each name. Example: "Door" with substitute "o+"
        /// with "0", prefix "X_" and postfix "_v" becomes "D0r", then "X_D0r", then "X_D0r_v".
        /// </summary>
        public static string transform_family_name(List<user_command> cmds, string original_name)
        {
            string result = original_name;

            if (cmds == null) return result;

            var cmd = cmds.FirstOrDefault(x => x.command_name == "substitute-family-name");
            if (cmd != null)
            {
                string src = cmd.tokens[0];
                string des = cmd.tokens[2];
                // tokens[0] is a regular-expression pattern, not plain text, and every match is
                // replaced.
                result = Regex.Replace(result, src, des);
            }


            cmd = cmds.FirstOrDefault(x => x.command_name == "prefix-family-name");
            if (cmd != null)
            {
                result = cmd.tokens[0] + result;
            }

            cmd = cmds.FirstOrDefault(x => x.command_name == "postfix-family-name");
            if (cmd != null)
            {
                string postfix = cmd.tokens[0];
                result = result + postfix;
            }
            return result;
        }

        /// <summary>
        /// A set-type-name command replaces the whole name and returns at once, so prefix and
        /// postfix are ignored when it exists. Otherwise prefix and then postfix apply.
        /// </summary>
        public static string transform_type_name(List<user_command> cmds, string original_name)
        {
            string result = original_name;

            if (cmds == null) return result;

            var cmd = cmds.FirstOrDefault(x => x.command_name == "set-type-name");
            if (cmd != null)
            {
                result = cmd.tokens[0];
                return result;
            }

            cmd = cmds.FirstOrDefault(x => x.command_name == "prefix-type-name");
            if (cmd != null)
            {
                result = cmd.tokens[0] + result;
            }

            cmd = cmds.FirstOrDefault(x => x.command_name == "postfix-type-name");
            if (cmd != null)
            {
                string postfix = cmd.tokens[0];
                result = result + postfix;
            }
            return result;
        }

        /// <summary>
        /// Maps each prefixed layer to the colour of the first entry on it; later entries do not
        /// change it. Example: layer "A" entries in red, then blue, with prefix "L_" give one key
        /// "L_A" holding red.
        /// </summary>
        public static Dictionary<string, Color> get_layer_color_mapping(List<position_entry> instance_positions, string prefix = "")
        {
            Dictionary<string, Color> map = new Dictionary<string, Color>();
            foreach (position_entry pos in instance_positions)
            {
                string pos_layer = prefix + pos.layer;
                if (!map.ContainsKey(pos_layer))
                {
                    map.Add(pos_layer, new Color(
                                    pos.layer_r,
                                    pos.layer_g,
                                    pos.layer_b
                                    ));
                }

            }
            return map;
        }
    }
}
