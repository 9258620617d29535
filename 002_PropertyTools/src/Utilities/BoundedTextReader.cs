/*
 * Reads a small text file whole, refusing files past a byte limit, so that a huge or endless file
 * named like a licence cannot exhaust memory. UTF-8 unless a byte order mark says otherwise.
 */
using System.Text;

namespace PropertyTools.Utilities
{
    public static class BoundedTextReader
    {
        /// <summary>
        /// Throws InvalidDataException when the file holds more than maxBytes bytes, and passes on
        /// any IO exception of the read.
        /// </summary>
        public static string ReadFile(string path, int maxBytes)
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var buffer = new byte[maxBytes + 1];
            int total = 0, read;
            // One byte more than allowed is read, so a file that grows while being read is caught too.
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
                total += read;
            if (total > maxBytes)
                throw new InvalidDataException($"File exceeds {maxBytes} bytes: {path}");

            using var reader = new StreamReader(new MemoryStream(buffer, 0, total), Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            return reader.ReadToEnd();
        }
    }
}
