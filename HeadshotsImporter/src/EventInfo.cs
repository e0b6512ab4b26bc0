using System.Collections.Generic;

using BLSoft;

namespace HeadshotsImporter
{
    public class EventInfo
    {
        public int ID = -1;
        public string Date = "";
        public string Description = "";
        
        /// <summary>
        /// Compares two EventInfo objects for equality
        /// </summary>
        /// <param name="objDate1">First object to compare</param>
        /// <param name="objDate2">Second object to compare</param>
        public static bool IsEqual(EventInfo objDate1, EventInfo objDate2)
        {
            // Two null arguments are not equal; only matching IDs on two non-null objects count.
            if ((objDate1 != null) && (objDate2 != null))
            {
                if (objDate1.ID == objDate2.ID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Make the name to display in the combo boxes
        /// </summary>
        /// <param name="objEventInfo">The event object</param>
        public static string MakeDisplayName(EventInfo objEventInfo)
        {
            // Throws on a null event. An empty date gives just the description, e.g. "[2020-11-03]
            // - General" versus "General".
            return (string.IsNullOrEmpty(objEventInfo.Date) ? "" : "[" + objEventInfo.Date + "] - ") + objEventInfo.Description;
        }

        /// <summary>
        /// Find the event from the list
        /// </summary>
        /// <param name="nEventID">ID of the event to search for</param>
        /// <param name="lstEvents">List of events to search through</param>
        public static EventInfo FindEventFromList(int nEventID, List<EventInfo> lstEvents)
        {
            EventInfo objEventInfo = null;

            // Returns null on a null list, an empty list or no matching ID.
            if ((lstEvents != null) && (lstEvents.Count > 0))
            {
                for (int n = 0; n < lstEvents.Count; n++)
                {
                    // The first event with the ID wins if the list holds duplicates.
                    if (lstEvents[n].ID == nEventID)
                    {
                        objEventInfo = lstEvents[n];
                        break;
                    }
                }
            }

            return objEventInfo;
        }

        /// <summary>
        /// The display name of the event object
        /// </summary>
        public string DisplayName
        {
            get
            {
                // ID 0 has no date prefix, so an entry like a placeholder shows only its
                // description.
                if (ID == 0)
                {
                    return Description;
                }
                else
                {
                    return Date + " - " + Description;
                }
            }
        }
    }
}
