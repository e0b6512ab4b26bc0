/*
 * Represents one headshot candidate, created from an image file name (optionally with name and
 * party) and filled in through its public fields. It also carries match results: MatchPercent,
 * LevensteinDist, MatchScore, LstMatches, LstBestMatches and SelectedCandidate. The two match
 * lists exist only when a constructor is called with bFromFile true. The display properties format
 * the same fields for logs, combo boxes, the match window, sort keys and file names. The combo-box
 * texts go through ContestInfo.MakeDisplayName, which may load event, office and area data. An ID
 * of 0 with last name "<Skip>" is a placeholder that several formats show as that text alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using BLSoft;

namespace HeadshotsImporter
{
    public class CandidateHS
    {
        public int Number;
        public int ID;
        public int MediaID;
        public string MediaName;
        public string ImageFile = "";
        public string FirstName = "";
        public string LastName = "";
        public string Party = "";
        public string PartyDF = ""; // df_candidate.party ('i', 'r', 'd', etc.)
        public string AreaName = "";
        public string AreaCode = "";
        public int ChoiceID;
        public int ContestID;
        public ContestInfo Contest;
        public List<int> LstContestIDs;
        public List<ContestInfo> LstContests;
        public double MatchPercent;
        /// <summary>
        /// Starts at 1000 until a distance is stored; DisplayScore shows it next to MatchScore and
        /// MatchPercent.
        /// </summary>
        public int LevensteinDist = 1000;
        public double MatchScore; // weighted index 
        /// <summary>
        /// Allocated only by a constructor called with bFromFile true, otherwise null, and the same
        /// holds for LstBestMatches.
        /// </summary>
        public List<CandidateHS> LstMatches;
        public string MatchFunction = "";
        public List<CandidateHS> LstBestMatches;
  
        public bool IsValid;
        public string InvalidReason = ""; // if IsValid is false
  	    
        // available when not from file
        public Image Image;

        // transient variables
        public CandidateHS SelectedCandidate;

        /// <summary>
        /// Every constructor sets IsValid from bIsValid and allocates LstMatches and LstBestMatches
        /// only when bFromFile is true. With it false both stay null, so code that adds matches
        /// must check for null first.
        /// </summary>
        public CandidateHS(bool bFromFile = false, bool bIsValid = true)
        {
            IsValid = bIsValid;
            if (bFromFile)
            {
                LstMatches = new List<CandidateHS>();
                LstBestMatches = new List<CandidateHS>();
            }
        }

        public CandidateHS(string strImgFile, bool bFromFile = false, bool bIsValid = true)
        {
            ImageFile = strImgFile;
            IsValid = bIsValid;
            if (bFromFile)
            {
                LstMatches = new List<CandidateHS>();
                LstBestMatches = new List<CandidateHS>();
            }
        }

        public CandidateHS(string strImgFile, string strFirst, string strLast, string strParty, bool bFromFile = false, bool bIsValid = true)
        {
            IsValid = bIsValid;
            ImageFile = strImgFile;
            FirstName = strFirst;
            LastName = strLast;
            Party = strParty;
            if (bFromFile)
            {
                LstMatches = new List<CandidateHS>();
                LstBestMatches = new List<CandidateHS>();
            }
        }

        /// <summary>
        /// The display name of the candidate object
        /// </summary>
        public string DisplayName
        {
            get
            {
                // ID 0 with last name "<Skip>" in any case is the placeholder entry and shows only
                // that text. The same check opens DisplayComboBoxName, DisplayComboBoxNameOrg and
                // DisplayNameWithID.
                if ((ID == 0) && (LastName.Equals("<Skip>", StringComparison.OrdinalIgnoreCase)))
                {
                    return LastName;
                }
                else
                {
                    // Example: Ann Smith, party "Dem", PartyDF "d", AreaCode "12" gives Name='Ann
                    // Smith' Party='Dem' PartyDF='d' Areacode=12.
                    string strValue = "Name='" + FirstName + " " + LastName + "' Party='" + Party + "'";

                    if (!string.IsNullOrWhiteSpace(PartyDF))
                    {
                        strValue += " PartyDF='" + PartyDF + "'";
                    }

                    // AreaCode takes priority, and AreaName is shown only when there is no code.
                    // DisplayMatchName, DisplayNameShort and DisplayNameFile follow the same rule.
                    if (!string.IsNullOrEmpty(AreaCode))
                    {
                        strValue += " Areacode=" + AreaCode;
                    }
                    else if (!string.IsNullOrEmpty(AreaName))
                    {
                        strValue += " Areaname='" + AreaName + "'";
                    }

                    return strValue;
                }
            }
        }

        /// <summary>
        /// The display name of the candidate object in the combo-box
        /// </summary>
        public string DisplayComboBoxName
        {
            get
            {
                if ((ID == 0) && (LastName.Equals("<Skip>", StringComparison.OrdinalIgnoreCase)))
                {
                    return LastName;
                }
                else
                {
                    // The single Contest comes first and the list entries follow it, joined by " ;
                    // ".
                    string strValue = (Contest != null) ? ContestInfo.MakeDisplayName(Contest) : "";

                    if ((LstContests != null) && (LstContests.Count > 0))
                    {
                        // At most two list contests are named; with five contests the text ends in
                        // " & 3 more...".
                        int nNumInToolTip = 2;

                        for (int n = 0; n < LstContests.Count; n++)
                        {
                            if (n >= nNumInToolTip)
                            {
                                break;
                            }
                            // The separator is added only when text already precedes, so with no
                            // Contest the first list entry starts the string.
                            if (strValue.Length > 0)
                            {
                                strValue += " ; ";
                            }
                            strValue += ContestInfo.MakeDisplayName(LstContests[n]);
                        }

                        if (LstContests.Count > nNumInToolTip)
                        {
                            strValue += string.Format(" & {0} more...", (LstContests.Count - nNumInToolTip));
                        }
                    }

                    // The result is DisplayMatchName followed by contest, headshot and score
                    // lines, so the text spans several lines.
                    return (this.DisplayMatchName + String.Format("\nContests='{0}'\nHasHeadshot='{1}'\nScore={2}", strValue, HasMedia, this.MatchScore));
                }
            }
        }


        /// <summary>
        /// The display name of the candidate object in the combo-box
        /// </summary>
        public string DisplayComboBoxNameOrg
        {
            get
            {
                if ((ID == 0) && (LastName.Equals("<Skip>", StringComparison.OrdinalIgnoreCase)))
                {
                    return LastName;
                }
                else
                {
                    string strValue = (Contest != null) ? ContestInfo.MakeDisplayName(Contest) : "";
                    // Single-line format that names only Contest, without PartyDF, area or the
                    // LstContests entries.
                    return String.Format("Name='{0} {1}' Party='{2}' Contest='{3}' HasHeadshot='{4}' Score={5}", FirstName, LastName, Party, strValue, HasMedia, MatchScore);
                }
            }
        }


        /// <summary>
        /// The display name of the CandidateHS object used for the match window
        /// </summary>
        public string DisplayMatchName
        {
            get
            {
                string strValue = "First: " + FirstName + "\nLast: " + LastName + "\nParty: " + Party;

                // PartyDF is appended in brackets on the Party line, e.g. "Party: Dem [DF: d]".
                if (!string.IsNullOrWhiteSpace(PartyDF))
                {
                    strValue += " [DF: " + PartyDF + "]";
                }

                if (!string.IsNullOrEmpty(AreaCode))
                {
                    strValue += "\nAreacode: " + AreaCode;
                }
                else if (!string.IsNullOrEmpty(AreaName))
                {
                    strValue += "\nAreaname: " + AreaName;
                }

                return strValue;
            }
        }

        /// <summary>
        /// The display name of the candidate object
        /// </summary>
        public string DisplayNameWithID
        {
            get
            {
                if ((ID == 0) && (LastName.Equals("<Skip>", StringComparison.OrdinalIgnoreCase)))
                {
                    return LastName;
                }
                else
                {
                    string strValue = string.Format("ID={0} Name='{1} {2}' Party='{3}'", ID, FirstName, LastName, Party);

                    if (!string.IsNullOrWhiteSpace(PartyDF))
                    {
                        strValue += " PartyDF='" + PartyDF + "'";
                    }

                    return strValue;
                }
            }
        }

        /// <summary>
        /// The display name of the candidate object for sorting and key
        /// </summary>
        public string DisplayKey
        {
            get
            {
                // Example: ID 7, Ann, Smith, party "dem" gives "7:SMITH:Ann:DEM"; last name and
                // party are upper-cased, the first name is not.
                return string.Format("{0}:", ID) + LastName.ToUpper() + ":" + FirstName + ":" + Party.ToUpper();
            }
        }

        /// <summary>
        /// The display name of the candidate object
        /// </summary>
        public string DisplayNameShort
        {
            get
            {
                // Example: "Ann Smith - Dem - 12"; this string is the first test in IsSame.
                string strValue = FirstName + " " + LastName + " - " + Party;
                if (!string.IsNullOrEmpty(AreaCode))
                {
                    strValue += " - " + AreaCode;
                }
                else if (!string.IsNullOrEmpty(AreaName))
                {
                    strValue += " - " + AreaName;
                }
                return strValue;
            }
        }

        /// <summary>
        /// The display name of the candidate object that can be written to file
        /// </summary>
        public string DisplayNameFile
        {
            get
            {
                // Example: Ann Smith, party "Dem", AreaCode "12" gives "SMITH_Ann_Dem_12"; without
                // area fields the suffix is left off.
                string strValue = LastName.ToUpper() + "_" + FirstName + "_" + Party;
                if (!string.IsNullOrEmpty(AreaCode))
                {
                    strValue += "_" + AreaCode;
                }
                else if (!string.IsNullOrEmpty(AreaName))
                {
                    strValue += "_" + AreaName;
                }

                return strValue;
            }
        }

        /// <summary>
        /// The display name of the candidate object
        /// </summary>
        public string Name
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        /// <summary>
        /// The display score
        /// </summary>
        public string DisplayScore
        {
            get
            {
                return string.Format("Score={0} [Lvn={1} Pct={2}]", MatchScore, LevensteinDist, MatchPercent);                
            }
        }

        
        /// <summary>
        /// To compare two CandidateHS objects
        /// </summary>
        /// <param name="objCand">Candidate to compare with</param>

        public bool IsSame(CandidateHS objCand)
        {
            // A case-insensitive match of DisplayNameShort, which includes the area, settles it at
            // once. Otherwise first name, last name and party must each match ignoring case, and
            // the area is not compared. So "Ann Smith - Dem - 12" and "ann smith - DEM - 14" count
            // as the same.
            if (objCand.DisplayNameShort.Equals(DisplayNameShort, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (!objCand.FirstName.Equals(FirstName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!objCand.LastName.Equals(LastName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!objCand.Party.Equals(Party, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Whether matched media 
        /// </summary>
        public bool HasMedia
        {
            get
            {
                // Needs both a positive MediaID and a non-null MediaName; an empty MediaName still
                // counts.
                return ((MediaID > 0) && (MediaName != null));
            }
        }
    }
}
