// Replacement of the maker's file library FileHelper: INI files (parsed by ini-parser) and text files.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IniParser;

namespace FileHelper
{
    public static class IniHelper
    {
        public static IEnumerable<string> ReadSections(string path)
        {
            return new FileIniDataParser().ReadFile(path, Encoding.UTF8).Sections.Select(p => p.SectionName);
        }

        public static string ReadData(string section, string key, string path)
        {
            var data = new FileIniDataParser().ReadFile(path, Encoding.UTF8);
            return data.Sections.ContainsSection(section) ? data[section][key] ?? string.Empty : string.Empty;
        }
    }

    public class TxtHelper
    {
        public void Write(string path, string text, FileMode mode, Encoding encoding)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var writer = new StreamWriter(new FileStream(path, mode, FileAccess.Write), encoding))
            {
                writer.Write(text);
            }
        }
    }
}
