// Plain stand-in of the NFC reader: the tag's bytes are the content of the file named by the
// environment variable REVISIT_NFC_TAG; no file, no tag (an empty array).
using System;
using System.IO;

namespace Evvalix
{
    public static class NFC
    {
        public static byte[] Read()
        {
            var path = Environment.GetEnvironmentVariable("REVISIT_NFC_TAG");
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }
    }
}
