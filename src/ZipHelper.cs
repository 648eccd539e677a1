/*
 * Turns a string into base64 text of its gzipped UTF-8 bytes and back, each direction doing the
 * reverse steps of the other.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// GZip of strings, as base64 text (how DB keeps downloaded config and notices).
/// </summary>
public static class ZipHelper
{
    public static string GZipCompressString(string text)
    {
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                gzip.Write(data, 0, data.Length);
            }
            // The gzip stream is disposed before ToArray, so its last block and footer are already
            // written to the MemoryStream.
            return Convert.ToBase64String(output.ToArray());
        }
    }

    public static string GZipDecompressString(string base64)
    {
        using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
        using (var reader = new StreamReader(gzip, Encoding.UTF8))
            return reader.ReadToEnd();
    }
}
