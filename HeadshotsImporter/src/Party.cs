/*
 * Holds one party's result figures: identifiers, order and main flags, leading, elected and vote
 * counts, vote percentage, and lists of earlier elected, vote and percentage values. The copy
 * constructor copies each value and builds new lists from the source's lists, so changing a copy's
 * lists leaves the original unchanged.
 */
using System.Collections.Generic;

using BLSoft;


namespace HeadshotsImporter
{
    public class Party
    {
        /// <summary>
        /// Starts at -1; the default constructor leaves it there.
        /// </summary>
        public int ID = -1;
        public string party = "";
        public string partyLong = "";
        public int partyOrder;
        public int partyMain;
        public int leading;
        public int elected;
        public int votes;
        public double votePercentage;      
        
        public List<int> electedPrev = new List<int>();
        public List<int> votesPrev = new List<int>();
        public List<double> votePercentagePrev = new List<double>();



        public Party()
        {

        }

        /// <summary>
        /// object copy constructor
        /// </summary>
        /// <param name="objParty">Party object to copy</param>
        public Party(Party objParty)
        {
            // objParty and its three lists must not be null, or this constructor throws.
            ID = objParty.ID;
            party = objParty.party;
            partyLong = objParty.partyLong;
            partyOrder = objParty.partyOrder;
            partyMain = objParty.partyMain;
            leading = objParty.leading;
            elected = objParty.elected;
            votes = objParty.votes;
            votePercentage = objParty.votePercentage;
            electedPrev = new List<int>(objParty.electedPrev);
            votesPrev = new List<int>(objParty.votesPrev);
            votePercentagePrev = new List<double>(objParty.votePercentagePrev);
        }

    }
}
