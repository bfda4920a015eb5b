using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telvotro_Lib;

namespace Revit_Converter_Generic
{
    /// <summary>A row of a position file: columns named as the fields, the matrix rows are local axes, mm.</summary>
    public class position_entry
    {
        public string uid;
        public string family;
        public string layer;
        public double xx, xy, xz, yx, yy, yz, zx, zy, zz;
        public double px, py, pz;
        public byte layer_r, layer_g, layer_b;

        /// <summary>Throws when a column is missing or a value does not convert.</summary>
        public static List<position_entry> read_position_file(string path)
        {
            return Csv_Handler.build_dictionary_on_header(path).Select(row =>
            {
                var entry = new position_entry();
                foreach (var field in typeof(position_entry).GetFields())
                {
                    field.SetValue(entry, Convert.ChangeType(row[field.Name], field.FieldType, CultureInfo.InvariantCulture));
                }
                return entry;
            }).ToList();
        }
    }
}
