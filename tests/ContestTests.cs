/*
 * Builds two events, two offices, two areas, three contests, three parties and four candidates. It
 * then checks DBSupport's lookups of contests, offices, areas and parties, and the text of
 * ContestInfo.MakeDisplayName. Each field holds the ID that TestDb returns for its insert. A
 * contest's area number is taken from its contest: datafeedChar when set, otherwise datafeedID,
 * otherwise the area ID.
 */
using System.Collections.Generic;
using System.Linq;
using HeadshotsImporter;
using Xunit;

namespace Tests
{
    /// <summary> Contests, offices, areas and parties, and a contest's display name. </summary>
    public class ContestTests
    {
        private readonly DBSupport db = new DBSupport();
        private readonly int general, midterm, governor, senate, queens, kings, c1, c2, c3, dem, rep, green;

        public ContestTests()
        {
            TestDb.Reset();
            string error = "";
            db.Init(ref error);
            general = TestDb.Event("2024-11-05", "General");
            midterm = TestDb.Event("2022-11-08", "Midterm");
            governor = TestDb.Exec("INSERT INTO elc_office (name) VALUES ('Governor')");
            senate = TestDb.Exec("INSERT INTO elc_office (name) VALUES ('Senate')");
            queens = TestDb.Exec("INSERT INTO elc_area (name, nameShort, notes) VALUES ('County of Queens', 'Queens', 'NYC')");
            kings = TestDb.Exec("INSERT INTO elc_area (name) VALUES ('Kings')");
            // c1 has both a datafeedChar and poll counts, c2 only a datafeedID, and c3 neither, so
            // each area-number case is covered.
            c1 = TestDb.Exec("INSERT INTO elc_contest (eventID, officeID, areaID, datafeedChar, pollsTotal, pollsReported) VALUES (@p0, @p1, @p2, 'Q1', 10, 4)", general, governor, queens);
            c2 = TestDb.Exec("INSERT INTO elc_contest (eventID, officeID, areaID, datafeedID) VALUES (@p0, @p1, @p2, 7)", general, senate, kings);
            c3 = TestDb.Exec("INSERT INTO elc_contest (eventID, officeID, areaID) VALUES (@p0, @p1, @p2)", midterm, governor, kings);
            dem = TestDb.Party("Dem", "d", true, 1);
            rep = TestDb.Party("Rep", "r", true, 2);
            green = TestDb.Exec("INSERT INTO elc_party (nameShort, name, main) VALUES ('Grn', 'Green', 0)");
            // Candidates tie parties to contests, which is how GetParties finds the parties of an
            // event.
            TestDb.Candidate("Gia", "Green", green, null, c1);
            TestDb.Candidate("Ann", "Lee", rep, null, c1);
            TestDb.Candidate("Bob", "Ray", dem, null, c2);
            TestDb.Candidate("Cy", "Doe", dem, null, c3);
        }

        [Fact]
        public void ContestsByEventAndByIDs()
        {
            List<ContestInfo> contests = db.GetContests(new EventInfo { ID = general });
            Assert.Equal(new[] { c1, c2 }, contests.Select(c => c.ID));
            Assert.Equal(new uint[] { 10, 4 }, new[] { contests[0].pollsTotal, contests[0].pollsReported });
            // Event ID 0 gives the contests of every event, here all three.
            Assert.Equal(3, db.GetContests(new EventInfo { ID = 0 }).Count);

            contests = db.GetContests(new List<int> { c1, c2, c3 });
            // Worked example: c1 gives "Q1", c2 gives "7", and c3 falls back to the Kings area ID.
            Assert.Equal(new[] { "Q1", "7", kings.ToString() }, contests.Select(c => c.Area.AreaNum));
            // Kings was inserted without nameShort and comes back as "", not null.
            Assert.Equal(new[] { "Queens", "", "" }, contests.Select(c => c.Area.nameShort));
            Assert.Equal(new[] { "Governor", "Senate", "Governor" }, contests.Select(c => c.Office.name));
            // An empty ID list gives null rather than an empty list.
            Assert.Null(db.GetContests(new List<int>()));
        }

        [Fact]
        public void ContestByOfficeAndAreaOrByID()
        {
            ContestInfo contest = db.GetContest(new EventInfo { ID = general }, new Office("Governor", governor), new Area { ID = queens });
            Assert.Equal(new[] { c1, general, governor, queens }, new[] { contest.ID, contest.eventID, contest.officeID, contest.areaID });
            // A null event matches any event, so Governor in Kings finds the midterm contest c3.
            Assert.Equal(c3, db.GetContest(null, new Office("Governor", governor), new Area { ID = kings }).ID);
            // The general event has no Governor contest in Kings, so the result is null.
            Assert.Null(db.GetContest(new EventInfo { ID = general }, new Office("Governor", governor), new Area { ID = kings }));
            // A null office gives null.
            Assert.Null(db.GetContest(null, null, new Area { ID = kings }));

            contest = db.GetContest(c2);
            Assert.Equal(new[] { general, senate, kings, 7 }, new[] { contest.eventID, contest.officeID, contest.areaID, contest.datafeedID });
            Assert.Null(db.GetContest(0));
        }

        [Fact]
        public void OfficesAndAreas()
        {
            Assert.Equal("Senate", db.GetOffice(senate).name);
            Assert.Null(db.GetOffice(99));
            // Offices are listed only where the event has a contest, and a null event gives an
            // empty list.
            Assert.Equal(new[] { "Governor", "Senate" }, db.GetOffices(new EventInfo { ID = general }).Select(o => o.name));
            Assert.Equal(new[] { "Governor" }, db.GetOffices(new EventInfo { ID = midterm }).Select(o => o.name));
            Assert.Empty(db.GetOffices(null));

            Area area = db.GetArea(queens);
            Assert.Equal(new[] { "County of Queens", "Queens", "NYC" }, new[] { area.name, area.nameShort, area.notes });
            // Governor's areas span both events: Queens from c1 gives "Q1", and Kings from c3
            // falls back to its ID.
            List<Area> areas = db.GetAreas(new Office("Governor", governor), null);
            Assert.Equal(new[] { "County of Queens", "Kings" }, areas.Select(a => a.name));
            Assert.Equal(new[] { "Q1", kings.ToString() }, areas.Select(a => a.AreaNum));
            // Limited to the general event, Kings takes its number "7" from c2.
            Assert.Equal(new[] { "7" }, db.GetAreas(null, new EventInfo { ID = general }).Where(a => a.ID == kings).Select(a => a.AreaNum));
        }

        [Fact]
        public void PartiesMainFirst()
        {
            Party party = db.GetParty(green);
            // Green was inserted without an order and comes back with partyOrder 9.
            Assert.Equal(new object[] { "Grn", "Green", 0, 9 }, new object[] { party.party, party.partyLong, party.partyMain, party.partyOrder });
            Assert.Equal(1, db.GetParty(dem).partyMain);
            Assert.Null(db.GetParty(0));

            // Main parties come first, Dem then Rep, then Green. Midterm gives only Dem, the party
            // of its one candidate.
            Assert.Equal(new[] { "Dem", "Rep", "Grn" }, db.GetParties(new EventInfo { ID = general }).Select(p => p.party));
            Assert.Equal(new[] { "Dem" }, db.GetParties(new EventInfo { ID = midterm }).Select(p => p.party));
        }

        [Fact]
        public void DisplayNameFillsEventOfficeAndArea()
        {
            // The selected event and a global pool are set up before MakeDisplayName runs.
            TestDb.SelectEvent(general);
            Globals.DbInstMgr = new DbInstMgr(1);

            // Format "event | office | area number[short name]".
            Assert.Equal("General | Governor | Q1[Queens]", ContestInfo.MakeDisplayName(db.GetContests(new List<int> { c1 })[0]));

            ContestInfo contest = new ContestInfo { eventID = general, officeID = senate, areaID = kings };
            // A contest holding only IDs gets its names filled in; the area part stays empty even
            // though Area is then loaded with Kings.
            Assert.Equal("General | Senate | ", ContestInfo.MakeDisplayName(contest));
            Assert.Equal("Kings", contest.Area.name);
            Assert.Equal("", ContestInfo.MakeDisplayName(new ContestInfo()));
        }
    }
}
