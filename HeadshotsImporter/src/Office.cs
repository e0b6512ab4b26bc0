/*
 * Holds an office's name and ID. Constructors set none, the name alone, or both, and LstAreas
 * stays null until assigned.
 */
using System.Collections.Generic;

using BLSoft;

namespace HeadshotsImporter
{
    public class Office
    {
        public int ID;
        public string name = "";

        public List<Area> LstAreas;

        public Office()
        {
        }

        public Office(string strName)
        {
            name = strName;
        }

        public Office(string strName, int nID)
        {
            name = strName;
            ID = nID;
        }

    }
}
