using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telvotro_Lib
{
    public static class Csv_Handler
    {
        /// <summary>Null when the file cannot be read or its first line is blank.</summary>
        public static List<string> get_headers(string path)
        {
            try
            {
                var first_line = File.ReadLines(path).FirstOrDefault();
                if (string.IsNullOrWhiteSpace(first_line)) return null;
                return first_line.Split(',').Select(x => x.Trim()).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Header to value for each row; a row with another number of fields is skipped.</summary>
        public static List<Dictionary<string, string>> build_dictionary_on_header(string path)
        {
            var result = new List<Dictionary<string, string>>();
            var headers = get_headers(path);
            if (headers == null) return result;
            foreach (var line in File.ReadLines(path).Skip(1))
            {
                var fields = line.Split(',');
                if (fields.Length != headers.Count) continue;
                var row = new Dictionary<string, string>();
                for (int i = 0; i < fields.Length; i++) row[headers[i]] = fields[i].Trim();
                result.Add(row);
            }
            return result;
        }
    }
}
