/*
 * Places converted families into the active project. It reads the position file, loads each named
 * .rfa once, renames family and type by user commands, and creates one instance per entry at its
 * millimetre position. Each instance is turned by its entry's own axis and angle, then by the
 * optional global rotation and move. Instances are grouped by layer into selection filters added
 * to all views with layer colours. The call order is set_transformation if wanted,
 * start_document_transaction, place_rfas, then commit_document_transaction. uids maps each
 * instance to its entry uid for the parameter step.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Revit_Converter_Generic;
using setting_compiler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telvotro_Lib;

namespace rfa_converter_generic
{
    public class rfa_handler
    {
        public default_file_locations df_locations;
        public Document active_document;
        public List<user_command> user_cmds;
        public string project_directory;

        /// <summary>
        /// Left open across calls so that loading and placing share one transaction, committed at
        /// the end.
        /// </summary>
        Transaction document_transaction;
        /// <summary>
        /// Stays null until set_transformation is called; place_rfas uses that to decide whether to
        /// apply the global transform.
        /// </summary>
        XYZ translation;
        double rotation;

        /// <summary>x, y and z in mm; rotation in degrees about the Z axis through the origin.</summary>
        public void set_transformation(double x, double y, double z, double rotation)
        {
            // For example, x = 1000 mm gives about 3.2808 ft.
            this.translation = new XYZ(Unit_Handler.mm_to_foot(x), Unit_Handler.mm_to_foot(y), Unit_Handler.mm_to_foot(z));
            // Converted to radians: 90 degrees gives π/2, about 1.5708.
            this.rotation = rotation * Math.PI / 180;
        }

        /// <summary>The 3D view opens a transaction of its own, so it is made first.</summary>
        public bool start_document_transaction(out string msg)
        {
            msg = "";
            try
            {
                Custom_Functions.create_3d_view(active_document);
                var transaction = new Transaction(active_document, "place families");
                transaction.Start();
                var options = transaction.GetFailureHandlingOptions();
                // Failures raised when this transaction commits go through warning_ignore.
                options.SetFailuresPreprocessor(new warning_ignore());
                transaction.SetFailureHandlingOptions(options);
                // Stored only after Start succeeds. Committing without a successful start finds
                // null here.
                document_transaction = transaction;
                return true;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
        }

        public bool commit_document_transaction()
        {
            // False when the transaction rolls back instead; an exception from Commit propagates.
            return document_transaction.Commit() == TransactionStatus.Committed;
        }

        public bool place_rfas(out string msg, out Dictionary<ElementId, string> uids)
        {
            msg = "";
            uids = new Dictionary<ElementId, string>();
            // position_file_path is combined with the project folder, so a relative path resolves
            // inside it.
            string position_path = Path.Combine(project_directory, df_locations.position_file_path);
            List<position_entry> entries = null;
            try
            {
                // The exception text is kept so that the failure message below can say why.
                entries = position_entry.read_position_file(position_path);
            }
            catch (Exception e)
            {
                msg = e.Message;
            }
            if (entries == null || entries.Count == 0)
            {
                // msg is "" when the file was read but gave no entries.
                msg = string.Format("position file {0} is missing or invalid {1}", position_path, msg);
                return false;
            }
            // Every family file is checked before any is loaded, so a missing one adds nothing to
            // the document.
            var missing = entries.FirstOrDefault(x => !File.Exists(rfa_path(x.family)));
            if (missing != null)
            {
                msg = string.Format("family {0} of entry {1} has no .rfa file", missing.family, missing.uid);
                return false;
            }

            var symbols = new Dictionary<string, FamilySymbol>();
            // Many entries can share a family; each family is loaded once.
            foreach (var family_name in entries.Select(x => x.family).Distinct())
            {
                Family family;
                if (!active_document.LoadFamily(rfa_path(family_name), out family))
                {
                    msg = string.Format("family {0} cannot be loaded", family_name);
                    return false;
                }
                // symbols stays keyed by the name in the position file, not the new name, so
                // entries still find their type.
                family.Name = Custom_Functions.transform_family_name(user_cmds, family.Name);
                // Only the family's first type is used.
                var symbol = (FamilySymbol)active_document.GetElement(family.GetFamilySymbolIds().First());
                symbol.Name = Custom_Functions.transform_type_name(user_cmds, symbol.Name);
                symbols[family_name] = symbol;
            }

            var layer_ids = new Dictionary<string, List<ElementId>>();
            foreach (var entry in entries)
            {
                var symbol = symbols[entry.family];
                // A type must be active before instances of it can be made; only the first entry
                // of each type activates it.
                if (!symbol.IsActive) symbol.Activate();
                var location = new XYZ(Unit_Handler.mm_to_foot(entry.px), Unit_Handler.mm_to_foot(entry.py), Unit_Handler.mm_to_foot(entry.pz));
                var instance = active_document.Create.NewFamilyInstance(location, symbol, StructuralType.NonStructural);

                Line axis;
                double angle;
                Custom_Functions.get_r_axis_angle(entry, out axis, out angle);
                // A zero angle skips the entry's own rotation.
                if (angle != 0) ElementTransformUtils.RotateElement(active_document, instance.Id, axis, angle);
                // Rotation about the project Z axis comes before the move, or the move would be
                // rotated too. For example, with 90° and translation (1,0,0) ft, an instance at
                // (1,0,0) rotates to (0,1,0) and moves to (1,1,0). The reverse order would end at
                // (0,2,0).
                if (translation != null)
                {
                    var z_axis = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 0, 1));
                    ElementTransformUtils.RotateElement(active_document, instance.Id, z_axis, rotation);
                    ElementTransformUtils.MoveElement(active_document, instance.Id, translation);
                }

                uids.Add(instance.Id, entry.uid);
                // Instances are grouped by layer name so that each layer gets one filter.
                if (!layer_ids.ContainsKey(entry.layer)) layer_ids[entry.layer] = new List<ElementId>();
                layer_ids[entry.layer].Add(instance.Id);
            }

            var filter_ids = Custom_Functions.create_selection_filters(active_document, layer_ids);
            Custom_Functions.add_filter_to_all_views(active_document, filter_ids);
            // Colours come from the entries' layers and are applied in every view that received
            // the filters.
            Custom_Functions.override_filter_color_for_all_views(active_document, Custom_Functions.get_layer_color_mapping(entries));
            return true;
        }

        string rfa_path(string family_name)
        {
            return Path.Combine(project_directory, family_name + ".rfa");
        }
    }
}
