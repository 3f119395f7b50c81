/*
 * Reads comma-separated text, either line by line from a file through the TextFile reader or from
 * a string in memory. Cells are split on the separator with no quote handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EVVIVAN.util.file
{
    public class CsvFile : TextFile
    {
        public static List<string[]> ReadAll(string path, Encoding enc)
        {
            List<string[]> result = [];
            // A missing file gives an empty list rather than an error.
            if (File.Exists(path))
            {
                using CsvFile csv = new();
                csv.Encoding = enc;
                csv.Open(path);
                while (!csv.EndOfStream)
                {
                    string[]? values = csv.ReadLineValues();
                    if (values != null)
                    {
                        result.Add(values);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Skips the first skip lines, one header by default; a trailing newline leaves a final row
        /// with one empty cell, e.g. "a,b\n1,2\n" gives [["1","2"],[""]].
        /// </summary>
        public static List<string[]> fromText(string text, char sep = ',' , int skip=1)
        {
            List<string[]> result = [];
            string[] lines = text.Split(["\r\n", "\r", "\n"], StringSplitOptions.None);
            for (int i = skip; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split(sep, StringSplitOptions.None);
                result.Add(cells);
            }
            return result;
        }

        public string[]? ReadLineValues()
        {
            // The result is null only when no file is open; at end of file it is an empty array.
            List<string>? result = null;
            if (_sr != null)
            {
                result = [];
                StringBuilder sb = new StringBuilder();
                string? line = _sr.ReadLine();
                bool isSeparator = false;
                if (line != null)
                {
                    foreach (char c in line.ToCharArray())
                    {
                        // Only the last character's state survives the loop, and it decides
                        // whether a trailing empty cell is added.
                        isSeparator = c == ',';
                        if (isSeparator)
                        {
                            result.Add(sb.ToString());
                            sb.Clear();
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }
                    // Adds the last cell when it has text or the line ended on a comma: "a," gives
                    // ["a",""], while an empty line gives an empty array.
                    if (sb.Length > 0 || isSeparator)
                    {
                        result.Add(sb.ToString());
                        sb.Clear();
                    }
                }
            }
            return result?.ToArray();
        }

    }
}
