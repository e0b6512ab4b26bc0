using System.Collections.Generic;

namespace HeadshotsImporter
{
    /// <summary>
    /// Settings and selections shared by the whole program. Program.Main fills the settings from
    /// App.config, the DBSupport loaders fill the lists.
    /// </summary>
    public static class Globals
    {
        // MySQL connection settings, used by DBSupport.Init
        public static string MySQLServer = "";
        public static string MySQLUserid = "";
        public static string MySQLPassword = "";
        public static string MySQLSchema = "";
        public static int MySQLPort = 3306;
        public static int MySQLTimeout = 30;

        public static DbInstMgr DbInstMgr;
        public static bool IsClosing;

        public static string GenHSFile = "";
        public static int ThumbnailSize;
        public static bool AllowGeneralBin;

        public static List<HubInfo> LstHubs = new List<HubInfo>();
        public static HubInfo HubSelected;
        public static string HubSelectedName = "";

        public static List<BinInfo> LstBins = new List<BinInfo>();
        public static BinInfo BinSelected;

        public static List<EventInfo> LstEvents = new List<EventInfo>();
        public static EventInfo EventSelected;
        public static List<EventInfo> EventsSelected = new List<EventInfo>();
    }
}
