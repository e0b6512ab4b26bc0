/*
 * Reads the settings from App.config into Globals, creates the shared DbInstMgr and borrows one
 * pooled instance to load content groups and events, then returns it. The configured event becomes
 * both the single and the list selection before the dialog runs. int.Parse and bool.Parse throw on
 * a missing or malformed setting, so start-up stops there.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace HeadshotsImporter
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Globals.MySQLServer = ConfigurationManager.AppSettings["MySQLServer"];
            Globals.MySQLPort = int.Parse(ConfigurationManager.AppSettings["MySQLPort"]);
            Globals.MySQLSchema = ConfigurationManager.AppSettings["MySQLSchema"];
            Globals.MySQLUserid = ConfigurationManager.AppSettings["MySQLUserid"];
            Globals.MySQLPassword = ConfigurationManager.AppSettings["MySQLPassword"];
            Globals.MySQLTimeout = int.Parse(ConfigurationManager.AppSettings["MySQLTimeout"]);
            Globals.ThumbnailSize = int.Parse(ConfigurationManager.AppSettings["ThumbnailSize"]);
            Globals.AllowGeneralBin = bool.Parse(ConfigurationManager.AppSettings["AllowGeneralBin"]);
            Globals.GenHSFile = ConfigurationManager.AppSettings["GenHSFile"];

            Globals.DbInstMgr = new DbInstMgr();
            // On null nothing is loaded here, and the event lookup below searches only what
            // LstEvents already holds.
            DbPoolInst objDbInst = Globals.DbInstMgr.GetDbInst(true, "Program:Main");
            if (objDbInst != null)
            {
                objDbInst.Db.GetContentGroups();
                // Receives whatever HubSelected holds once the content groups are loaded.
                objDbInst.Db.GetEvents(Globals.HubSelected);
                Globals.DbInstMgr.FreeDbInst(objDbInst);
            }

            // An unknown event leaves EventSelected null; the dialog then asks for one.
            Globals.EventSelected = Utils.GetEvent(int.Parse(ConfigurationManager.AppSettings["EventSelected"]));
            if (Globals.EventSelected != null)
            {
                Globals.EventsSelected.Add(Globals.EventSelected);
            }

            Application.EnableVisualStyles();
            Application.Run(new FormGenHeadshots());
            // Set only after the dialog has closed and Run returns.
            Globals.IsClosing = true;
        }
    }
}
