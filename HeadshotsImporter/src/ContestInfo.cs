/*
 * Describes one contest by the IDs of its event, area and office and loads the matching objects on
 * demand for display. MakeDisplayName first calls FillData, which fetches the event through
 * Utils.GetEvent and the area and office from a borrowed pooled database instance. It then joins
 * whichever of the three objects are present.
 */
using System.Linq;

using BLSoft;

namespace HeadshotsImporter
{
    public class ContestInfo
    {
        public int ID = -1;
        public int eventID; // Event ID
        public int areaID; // Area ID
        public int officeID; // Office ID
        public int datafeedID; // matches veg_area.param integer values
        public string datafeedStringID = ""; // matches veg_area.paramString string values - from area.param as string if it starts with a letter
        
        // from veg_result
        public uint pollsTotal;
        public uint pollsReported;
        public int positions;
        
        // Objects
        public Office Office;
        public EventInfo Event;
        public Area Area;

        /// <summary>
        /// Make the contest Display name
        /// </summary>
        public static string MakeDisplayName(ContestInfo objContest)
        {
            string strValue = "";

            if (objContest != null)
            {
                // Loads missing or stale objects first, so building a display name can query the
                // database.
                objContest.FillData();
                
                if (objContest.Event != null)
                {
                    strValue += objContest.Event.Description;
                }

                if (objContest.Office != null)
                {
                    if (strValue.Length > 0)
                    {
                        strValue += " | ";
                    }
                    strValue += objContest.Office.name;
                }

                if (objContest.Area != null)
                {
                    if (strValue.Length > 0)
                    {
                        strValue += " | ";
                    }
                    // Example: event "General Election", office "Mayor", AreaNum "12" and
                    // nameShort "Queens" give "General Election | Mayor | 12[Queens]". A missing
                    // part is skipped together with its separator.
                    strValue += (objContest.Area.AreaNum);
                    if (!string.IsNullOrEmpty(objContest.Area.nameShort))
                    {
                        strValue += "[" + objContest.Area.nameShort + "]";
                    }
                }
            }

            return strValue;
        }

        /// <summary>
        /// fill the objects in the contest
        /// </summary>
        public void FillData()
        {
            // An ID of 0 or less leaves the existing object as it is. A cached object is replaced
            // only when it is null or its ID differs from the stored ID.
            if (eventID > 0)
            {
                if ((Event == null) || (Event.ID != eventID))
                {
                    Event = Utils.GetEvent(eventID);
                }
            }

            bool bGetArea = false;
            if (areaID > 0)
            {
                if ((Area == null) || (Area.ID != areaID))
                {
                    bGetArea = true;
                }
            }

            bool bGetOffice = false;
            if (officeID > 0)
            {
                if ((Office == null) || (Office.ID != officeID))
                {
                    bGetOffice = true;
                }
            }

            if (bGetArea || bGetOffice)
            {
                // Both lookups share one instance, which is freed afterwards. If no instance is
                // available within the pool's wait limit, Area and Office keep their previous
                // values.
                DbPoolInst objDbInst = Globals.DbInstMgr.GetDbInst(true,"ContestInfo:FillData");
                if (objDbInst != null)
                {
                    if (bGetArea)
                    {
                        Area = objDbInst.Db.GetArea(areaID);
                    }
                    if (bGetOffice)
                    {
                        Office = objDbInst.Db.GetOffice(officeID);
                    }
                    Globals.DbInstMgr.FreeDbInst(objDbInst);
                }
            }
        }
    }
}
