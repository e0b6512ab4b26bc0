/*
 * Checks each DBSupport matching query against five fixed candidates: four in a contest of the
 * selected event and one namesake in an older event, with two parties. Each query gets a
 * CandidateHS made from a first name, last name and party text. The tests compare the sorted IDs
 * it returns, where null means no match. Clearing Globals.EventsSelected widens the search to
 * every event, which is the only way the older candidate is found.
 */
using System.Collections.Generic;
using System.Linq;
using HeadshotsImporter;
using Xunit;

namespace Tests
{
    /// <summary> Matching a file candidate against the database, with the party and event filters. </summary>
    public class MatchTests
    {
        private readonly DBSupport db = new DBSupport();
        private readonly int maryAnn, jose, jean, mary, tom;

        public MatchTests()
        {
            TestDb.Reset();
            string error = "";
            db.Init(ref error);
            int general = TestDb.Event("2024-11-05", "General"), midterm = TestDb.Event("2022-11-08", "Midterm");
            int contest = TestDb.Contest(general), oldContest = TestDb.Contest(midterm);
            int dem = TestDb.Party("Dem", "d"), rep = TestDb.Party("Rep", "r");
            maryAnn = TestDb.Candidate("Mary Ann", "Smith", dem, null, contest);
            jose = TestDb.Candidate("José", "García", rep, null, contest);
            jean = TestDb.Candidate("Jean-Pierre", "Dubois", dem, null, contest);
            mary = TestDb.Candidate("Mary", "Smith", dem, null, oldContest);
            tom = TestDb.Candidate("Tom", "O'Neil", null, null, contest);
            // Only the general event is selected, so mary's contest stays outside the filter until
            // EventsSelected is cleared.
            TestDb.SelectEvent(general);
        }

        private static CandidateHS File(string first, string last, string party = "") => new CandidateHS("x.jpg", first, last, party, true);

        /// <summary>
        /// The null-conditional keeps a null result null for Assert.Null, and sorting makes the
        /// order the query returns rows in irrelevant.
        /// </summary>
        private static int[] Ids(List<CandidateHS> matches) => matches?.Select(c => c.ID).OrderBy(id => id).ToArray();

        [Fact]
        public void FirstLastFiltersByEventAndParty()
        {
            Assert.Equal(new[] { maryAnn }, Ids(db.GetMatchCandsFirstLast(File("Mary", "Smith", "Dem"))));
            // The party can be given either by its short name or by its datafeed character.
            Assert.Equal(new[] { maryAnn }, Ids(db.GetMatchCandsFirstLast(File("Mary", "Smith", "d"))));
            Assert.Null(db.GetMatchCandsFirstLast(File("Mary", "Smith", "Rep")));
            // An empty party text matches a candidate with no party, and the apostrophe in the
            // last name is matched as written.
            Assert.Equal(new[] { tom }, Ids(db.GetMatchCandsFirstLast(File("Tom", "O'Neil"))));
            // A tab between first-name words still matches, and the hit records which query found
            // it.
            Assert.Equal("MatchCandsFirstLast", db.GetMatchCandsFirstLast(File("Mary\tAnn", "Smith", "Dem")).Single().MatchFunction);

            Globals.EventsSelected.Clear();
            Assert.Equal(new[] { maryAnn, mary }, Ids(db.GetMatchCandsFirstLast(File("Mary", "Smith", "Dem"))));
        }

        [Fact]
        public void SpecialCharsAndMultiNames()
        {
            Assert.Equal(new[] { jose }, Ids(db.GetMatchCandsFirstLastNoSpecialChars(File("José", "García", "Rep"))));
            // Through this query, plain letters in the file name do not find the accented names
            // stored for jose.
            Assert.Null(db.GetMatchCandsFirstLastNoSpecialChars(File("Jose", "Garcia", "Rep")));

            // A shared hyphenated part of the first name is enough to find jean, while the Jo-Ann
            // case finds nobody.
            Assert.Equal(new[] { jean }, Ids(db.GetMatchCandsMultiNames(File("Pierre-Louis", "Dubois", "Dem"))));
            Assert.Null(db.GetMatchCandsMultiNames(File("Jo-Ann", "Smith", "Dem")));

            // A leading quote and a trailing dot around the first-name letter still match maryAnn.
            Assert.Equal(new[] { maryAnn }, Ids(db.GetMatchCandsLastNameAndFirstNameChar(File("'M.", "Smith", "Dem"))));
        }

        [Fact]
        public void FullNamesWithAndWithoutParty()
        {
            // The order of first-name words does not matter; a wrong party gives null here, while
            // the NoParty variant ignores the party.
            Assert.Equal(new[] { maryAnn }, Ids(db.GetMatchCandsNames(File("Ann Mary", "Smith", "Dem"))));
            Assert.Null(db.GetMatchCandsNames(File("Ann Mary", "Smith", "Rep")));
            Assert.Equal(new[] { maryAnn }, Ids(db.GetMatchCandsNamesNoParty(File("Ann Mary", "Smith", "Rep"))));

            Assert.Equal(new[] { maryAnn, jean }, Ids(db.GetMatchCandsAsLastNames(File("Dubo", "Smith"))));
            // Passing true as the second argument narrows the same search from two hits to maryAnn
            // alone.
            Assert.Equal(new[] { maryAnn }, Ids(db.GetMatchCandsAsLastNames(File("Dubo", "Smith"), true)));
        }

        [Fact]
        public void NamesWithoutVowels()
        {
            Assert.Equal(new[] { jose }, Ids(db.GetMatchCandsFirstLastNoVowels(File("Josè", "Garcia", "Rep"))));
            // With a wrong party this gives null, and passing false as the second argument lets
            // the same names find jose anyway.
            Assert.Null(db.GetMatchCandsFirstLastNoVowels(File("Jose", "Garcia", "Dem")));
            Assert.Equal(new[] { jose }, Ids(db.GetMatchCandsFirstLastNoVowels(File("Jose", "Garcia", "Dem"), false)));
            // Blank names return null rather than every candidate.
            Assert.Null(db.GetMatchCandsFirstLastNoVowels(File(" ", "")));

            // A one-vowel difference in the last name still finds tom, even with a party he does
            // not have.
            Assert.Equal(new[] { tom }, Ids(db.GetMatchCandsLastNameNoParty(File("", "O'Neal", "Dem"))));
            Assert.Null(db.GetMatchCandsFirstNameNoParty(File("Mery", "", "Rep")));
            Globals.EventsSelected.Clear();
            Assert.Equal(new[] { mary }, Ids(db.GetMatchCandsFirstNameNoParty(File("Mery", "", "Rep"))));
        }
    }
}
