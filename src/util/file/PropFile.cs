/*
 * Reads and writes key=value property files through an in-memory dictionary. Load keeps blank and
 * comment lines under generated keys "#1", "#2" and so on, so that Save can write them back as raw
 * lines. Values pass through Regex.Unescape on load and Regex.Escape on save, so they round-trip.
 * The typed Read and Write helpers convert on top of the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EVVIVAN.util.file
{
    public class PropFile
    {
        private Dictionary<string, string> _props = new();

        private Encoding? _enc = null;

        public Encoding Encoding { get => _enc ?? (_enc = Encoding.UTF8); set => _enc = value; }

        /// <summary>
        /// Reading a missing key throws KeyNotFoundException, and so do the Read helpers.
        /// </summary>
        public string this[string key] { get => _props[key]; set => _props[key] = value; }

        public bool ContainsKey(string key) => _props.ContainsKey(key);

        public void Load(string path)
        {
            using var textFile = new TextFile();
            textFile.Encoding = Encoding;
            textFile.Open(path);
            string? line;
            // Restarts at 0 on each Load, so a second Load overwrites earlier comment entries that
            // have the same number.
            int comment_idx = 0;
            while ((line = textFile.ReadLine()) != null)
            {
                line = line.TrimStart();

                if ((string.IsNullOrEmpty(line) || line.StartsWith('#') || line.StartsWith('!')))
                {
                    comment_idx++;
                    var k = $"#{comment_idx}";
                    _props[k] = line;
                    continue;
                }

                // An odd number of trailing backslashes joins the next line (an even number is an
                // escaped backslash written by Save); at end of file the backslash is simply removed.
                while ((line.Length - line.TrimEnd('\\').Length) % 2 == 1)
                {
                    line = line[..^1];
                    var tmp = textFile.ReadLine()?.TrimStart();
                    line += tmp;
                }

                // '=' wins over ':' wherever they sit: "a:b=c" gives key "a:b" and value "c"; a
                // line with neither is dropped.
                int i = line.IndexOf('=');
                if (i == -1) i = line.IndexOf(':');
                if (i != -1)
                {
                    string key = line[..i].Trim();
                    string val = line[(i + 1)..].TrimStart();
                    // An escape sequence that Regex.Unescape does not accept throws here.
                    _props[key] = Regex.Unescape(val);
                }
            }
        }

        public void Save(string path)
        {
            using var textFile = new TextFile();
            textFile.Encoding = Encoding;
            textFile.Open(path);
            foreach (var pair in _props)
            {
                string key = pair.Key;
                string val = pair.Value;
                // Generated comment keys are written as the raw line, with no key or '='.
                if (key.StartsWith('#'))
                {
                    textFile.WriteLine(val);
                }
                else
                {
                    string escVal = Regex.Escape(val);
                    textFile.WriteLine($"{key}={escVal}");
                }
            }
            // Sets the file length to the stream's current position, since Open with the default
            // mode does not clear an existing file.
            textFile.Truncate();
        }

        public void WriteString(string key, string value) => _props[key] = value;
        public void WriteInt(string key, int value) => _props[key] = value.ToString();
        public void WriteDouble(string key, double value) => _props[key] = value.ToString();
        public void WriteDateTime(string key, DateTime value, string format = "yyyy-MM-dd HH:mm:ss")
            => _props[key] = value.ToString(format, CultureInfo.InvariantCulture);

        public string ReadString(string key) => _props[key];
        /// <summary>
        /// Parsing uses the current culture, as WriteInt and WriteDouble do; the DateTime pair uses
        /// the invariant culture with the same default format.
        /// </summary>
        public int ReadInt(string key) => int.Parse(_props[key]);
        public double ReadDouble(string key) => double.Parse(_props[key]);
        public DateTime ReadDateTime(string key, string format = "yyyy-MM-dd HH:mm:ss")
            => DateTime.ParseExact(_props[key], format, CultureInfo.InvariantCulture);
    }
}
