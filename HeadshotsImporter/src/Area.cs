using System.Drawing;
using System.Linq;

using BLSoft;

namespace HeadshotsImporter
{
    public class Area
    {
        // from veg_area
        public int ID;
        public string AreaNum = "";
        public string name = ""; // "County of Queens
        public string nameShort = ""; // Queens
        public string notes = "";
        public string broadcastName = "";
        public string lineName1 = "";
        public string lineName2 = "";

        // from veg_result:areas
        public int totalPolls;
        public int pollsReported;
        public int totalVotes;
        public Region region;
        public Party electedParty;
        


        // not stored in the DB
        public bool hasExtraNameInfo; // when there is no exact DB match, but matches ignoring the name, set to true

        /// <summary>
        /// Make the area name with the short nickname
        /// </summary>
        /// <param name="objArea">The area object</param>
        public static string MakeDisplayName(Area objArea)
        {
            string strValue = "";
            // A null area gives an empty string. A short name is appended in brackets, e.g.
            // "County of Queens[Queens]".
            if (objArea != null)
            {
                strValue = objArea.name;
                if (!string.IsNullOrEmpty(objArea.nameShort))
                {
                    strValue += "[" + objArea.nameShort + "]";
                }
            }
            return strValue;
        }
    }
}
