// Plain stand-in of the maker's MES client Evvalix_MES: the product code lengths and the current-data folder,
// read from the program's App.config (appSettings CutLength, SnLength, CurrentDataPath).
using System.Configuration;

namespace Evvalix_MES
{
    public class PcbInfo
    {
        private static PcbInfo _instance;

        public static PcbInfo CreateInstance()
        {
            return _instance ?? (_instance = new PcbInfo());
        }

        public int CutLength { get; } = int.Parse(ConfigurationManager.AppSettings["CutLength"]);

        public int SnLength { get; } = int.Parse(ConfigurationManager.AppSettings["SnLength"]);
    }

    public static class SystemConfig
    {
        public static string CurrentDataPath { get; } = ConfigurationManager.AppSettings["CurrentDataPath"];
    }
}
