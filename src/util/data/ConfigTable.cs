/*
 * Keeps program settings as rows of a DataTable keyed by a string Key column. Besides the key,
 * each row holds a description, a type name, the value as text, and UI hints: tooltip, value list,
 * min and max. Make builds a fresh table with all columns, Add fills rows, and the Set helpers
 * edit hints and values of rows that already exist. Parse takes a table loaded elsewhere and wraps
 * it after checking its Key and Value columns and its key. Merge copies only Value cells into rows
 * whose keys already exist here. The typed getters and setters convert between text and int or
 * double.
 */
using System;
using System.Data;
using System.IO;

namespace EVVIVAN.util.data
{
    public class ConfigTable
    {
        private readonly DataTable _tbl;

        public enum DataType
        {
            String = 0,
            Int = 1,
            Double = 2,
        }
        private static readonly string[] _clmnsAll = [
            "Key", "Description", "DataType", "Value", "ToolTip", "ValueList", "Min", "Max"
            ];
        /// <summary>
        /// Columns an imported table must have, each of type string.
        /// </summary>
        private static readonly string[] _clmnsImportable = [
            "Key", "Value"
            ];

        public static ConfigTable Make(string name)
        {
            // Sets a column's default and returns the value, so each Columns.Add call can be
            // wrapped inline; Key gets no default and so must always be given.
            Func<DataColumn, object, object> f = (DataColumn clmn, object value) => clmn.DefaultValue = value;

            DataTable table = new(name);
            table.Columns.Add("Key", typeof(string));
            f(table.Columns.Add("Description", typeof(string)), "");
            // New rows start with type "String", stored by enum name rather than by number.
            f(table.Columns.Add("DataType", typeof(string)), Enum.GetName(typeof(DataType), DataType.String)!);
            f(table.Columns.Add("Value", typeof(string)), "");
            f(table.Columns.Add("ToolTip", typeof(string)), "");
            f(table.Columns.Add("ValueList", typeof(string)), "");
            f(table.Columns.Add("Min", typeof(string)), "");
            f(table.Columns.Add("Max", typeof(string)), "");
            // A primary key on Key lets Rows.Find look rows up and makes a duplicate key throw on
            // Add.
            table.PrimaryKey = [table.Columns["Key"]!];
            return new ConfigTable(table);

        }
        public static ConfigTable Parse(DataTable src)
        {
            return Importable(src, _clmnsImportable);
        }
        public static bool Importable(DataTable src)
        {
            return Importable(src, _clmnsImportable) != null;
        }
        /// <summary>
        /// Throws InvalidDataException on the first failed check instead of returning. The source
        /// must have string Key and Value columns and a single string primary key named Key, and it
        /// is wrapped as it is.
        /// </summary>
        private static ConfigTable Importable(DataTable src, string[] clmnNames)
        {
            foreach (string clmn in clmnNames)
            {
                if (!src.Columns.Contains(clmn))
                {
                    throw new InvalidDataException($"Column[{clmn}] does not exist");
                }
                if (src.Columns[clmn]!.DataType != typeof(string))
                {
                    throw new InvalidDataException($"Column[{clmn}] is not string");
                }
            }
            // Keyが主キーになっていない
            if (src.PrimaryKey.Length != 1)
            {
                throw new InvalidDataException("Invalied PrimaryKey");
            }
            var primaryKey = src.PrimaryKey[0];
            if (primaryKey.ColumnName != "Key")
            {
                throw new InvalidDataException("Invalied PrimaryKey Name");
            }
            if (primaryKey.DataType != typeof(string))
            {
                throw new InvalidDataException("Invalied PrimaryKey Type");
            }
            return new ConfigTable(src);
        }
        public DataTable? Source => _tbl;
        private ConfigTable(DataTable tbl)
        {
            _tbl = tbl;
        }
        public DataRow? this[string key]
        {
            // Looks the row up through the primary key; null when the key is absent.
            get => _tbl.Rows.Find(key);
        }
        public void Add(string key, string description, DataType type, string value)
        {
            // Values fill columns by position, so on a table from Make they land in Key,
            // Description, DataType and Value, and the other columns take their empty-string
            // defaults; e.g. Add("port", "", DataType.Int, "80") stores DataType "Int".
            _tbl.Rows.Add(key, description, Enum.GetName(typeof(DataType), type), value);
        }
        public void AcceptChanges()
        {
            _tbl.AcceptChanges();
        }
        public void Merge(DataTable src)
        {
            try
            {
                // A failed check throws here, so nothing is copied and the empty catch drops the
                // error; an exception later in the loop leaves the rows before it already updated.
                Importable(src);
                foreach (DataRow srcRow in src.Rows)
                {
                    var key = (string)srcRow["Key"]!;
                    var dstRow = _tbl.Rows.Find(key);
                    // Keys unknown to this table are skipped, so a merge can change values but
                    // never adds settings.
                    if (dstRow == null) continue;
                    dstRow["Value"] = srcRow["Value"];
                }

            }
            catch { }
        }

        public void SetToolTip(string key, string value)
        {
            var row = this[key];
            if (row == null) return;
            row["ToolTip"] = value;
        }
        public void SetValueList(string key, string value)
        {
            var row = this[key];
            if (row == null) return;
            row["ValueList"] = value;
        }
        public void SetValueList(string key, string[] values)
        {
            // Items are stored as one string joined by Environment.NewLine; e.g. ["a","b"] becomes
            // "a\r\nb" on Windows.
            SetValueList(key, string.Join(Environment.NewLine, values));
        }
        public void SetMinMax(string key, string min, string max)
        {
            var row = this[key];
            if (row == null) return;
            row["Min"] = min;
            row["Max"] = max;
        }
        public void SetMinMax(string key, int min, int max) => SetMinMax(key, $"{min}", $"{max}");
        /// <summary>
        /// Interpolation formats with the current culture, so 1.5 may be stored as "1,5".
        /// </summary>
        public void SetMinMax(string key, double min, double max) => SetMinMax(key, $"{min}", $"{max}");

        /// <summary>
        /// A missing key or a null Value yields an empty string.
        /// </summary>
        public string GetString(string key) => Convert.ToString(this[key]?["Value"]) ?? "";
        /// <summary>
        /// A missing key yields 0, because Convert turns null into 0; non-numeric text throws
        /// FormatException.
        /// </summary>
        public int GetInt(string key) => Convert.ToInt32(this[key]?["Value"]);
        public double GetDouble(string key) => Convert.ToDouble(this[key]?["Value"]);

        /// <summary>
        /// Like the other setters, this does nothing when the key is absent.
        /// </summary>
        public void SetString(string key, string value)
        {
            var row = this[key];
            if (row == null) return;
            row["Value"] = value;
        }
        public void SetInt(string key, int value)
        {
            var row = this[key];
            if (row == null) return;
            row["Value"] = Convert.ToString(value);
        }
        public void SetDouble(string key, double value)
        {
            var row = this[key];
            if (row == null) return;
            row["Value"] = Convert.ToString(value);
        }
    }
}
