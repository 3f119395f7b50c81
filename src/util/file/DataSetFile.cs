/*
 * Stores a DataSet as a fixed header followed by its XML with schema, Deflate-compressed. Loading
 * reads the XML back after checking the header.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace EVVIVAN.util.file
{
    public static class DataSetFile
    {
        private static readonly byte[] MAGIC_NUMBER = Encoding.ASCII.GetBytes("\u0080\u00FE.NET-DS");
           
        public static void Save(string path, DataSet dataSet)
        {
            using var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, bufferSize: 4096, FileOptions.SequentialScan);
            using var deflate = new DeflateStream(fs, CompressionMode.Compress);
            // The header goes to the raw file stream ahead of the compressed data, so it stays
            // uncompressed.
            fs.Write(MAGIC_NUMBER, 0, MAGIC_NUMBER.Length);
            dataSet.WriteXml(deflate, XmlWriteMode.WriteSchema);
            fs.Flush();
        }
        public static DataSet Load(string path)
        {
            var dataSet = new DataSet();

            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 4096, FileOptions.SequentialScan);
            using var deflate = new DeflateStream(fs, CompressionMode.Decompress);
            var buf = new byte[MAGIC_NUMBER.Length];
            // The header is read from the raw stream before any decompression; a short read or a
            // mismatch throws InvalidDataException.
            if (fs.Read(buf, 0, buf.Length) != MAGIC_NUMBER.Length
            || !buf.SequenceEqual(MAGIC_NUMBER))
            {
                throw new InvalidDataException("ファイル形式が違います");
            }
            _ = dataSet.ReadXml(deflate, XmlReadMode.ReadSchema);
            return dataSet;
        }
        public static void Load(string path, DataSet dataSet)
        {
            DataSet? tmp = Load(path);
            if (tmp != null)
            {
                // Clears the target's data and merges the loaded data in, so the caller keeps its
                // own DataSet object.
                dataSet.Clear();
                dataSet.Merge(tmp);
            }
        }
    }
}
