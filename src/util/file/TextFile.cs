/*
 * Wraps one FileStream with a StreamWriter and a StreamReader, created as the Access flags allow,
 * for line-based reading and writing. Set Mode, Access, Share and Encoding before Open. Close or
 * Dispose releases all three, after which Open can be called again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EVVIVAN.util.file
{
    public class TextFile : IDisposable
    {
        public FileMode Mode { get; set; } = FileMode.OpenOrCreate;
        public FileAccess Access { get; set; } = FileAccess.ReadWrite;
        public FileShare Share { get; set; } = FileShare.ReadWrite;

        private FileStream? _fs = null;
        protected StreamWriter? _sw = null;
        protected StreamReader? _sr = null;

        private Encoding? _enc = null;

        public Encoding Encoding { get => _enc ?? (_enc = Encoding.UTF8); set => _enc = value; }
        public bool IsOpen => _fs != null;

        public virtual void Open(string path)
        {
            // Reopening closes the previous file first.
            if (_fs != null) Close();

            // FileStream allows Append only with write-only access, so Access must be set to Write
            // for this mode.
            if (Mode == FileMode.Append)
            {
                _fs = new FileStream(path, Mode, Access, Share, bufferSize: 4096, FileOptions.SequentialScan);
            }
            else
            {
                _fs = new FileStream(path, Mode, Access, Share);
            }

            Encoding enc = this.Encoding;
            if ((Access & FileAccess.Write) != 0)
            {
                // Both wrappers leave the stream open, so Dispose closes them and the stream
                // separately.
                _sw = new StreamWriter(_fs, enc, bufferSize: 1024, leaveOpen: true);
            }
            if ((Access & FileAccess.Read) != 0)
            {
                // A byte order mark in the file overrides Encoding.
                _sr = new StreamReader(_fs, enc, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true);
            }
        }

        public void Close() => Dispose();
        public virtual void Dispose()
        {
            if (_fs != null)
            {
                // The writer is disposed, flushing its buffered text, before the stream under it;
                // clearing each field makes a second Dispose a no-op.
                System.Threading.Interlocked.Exchange(ref _sr, null)?.Dispose();
                System.Threading.Interlocked.Exchange(ref _sw, null)?.Dispose();
                System.Threading.Interlocked.Exchange(ref _fs, null)?.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        public bool EndOfStream => (_sr ?? throw new InvalidOperationException("Stream is not readable.")).EndOfStream;

        public string? ReadLine()
        {
            // Returns null when the file is not open or not readable; WriteLine likewise does
            // nothing in that case.
            return _sr?.ReadLine();
        }

        public void WriteLine(string data)
        {
            _sw?.WriteLine(data);
        }

        public void Truncate()
        {
            if (_fs != null)
            {
                _fs.SetLength(_fs.Position);
            }
        }
    }
}
