/*
 * Exercises the DBSupport calls that fill the hub, event and bin lists in Globals, and CreateBin.
 * Each test starts from empty tables and checks the contents and order of the lists and which
 * entry becomes selected.
 */
using System.Linq;
using HeadshotsImporter;
using Xunit;

namespace Tests
{
    /// <summary> Hubs, events and bins for selection, and CreateBin. </summary>
    public class SelectionTests
    {
        private readonly DBSupport db = new DBSupport();

        public SelectionTests()
        {
            TestDb.Reset();
            string error = "";
            db.Init(ref error);
        }

        [Fact]
        public void HubsStartWithGlobalAndSelectTheNamedHub()
        {
            TestDb.Exec("INSERT INTO sr_users_hub (hub_name) VALUES ('West'), ('East')");
            Globals.HubSelectedName = "West";
            db.GetContentGroups();
            // "<Global>" comes first, then hubs by name, so East precedes West although West was
            // inserted first.
            Assert.Equal(new[] { "<Global>", "East", "West" }, Globals.LstHubs.Select(h => h.Name));
            Assert.Equal("West", Globals.HubSelected.Name);

            // With no selected hub and no name, the selection falls back to "<Global>".
            Globals.HubSelected = null;
            Globals.HubSelectedName = "";
            db.GetContentGroups();
            Assert.Equal("<Global>", Globals.HubSelected.Name);
        }

        [Fact]
        public void EventsAreFilteredByHubNewestFirst()
        {
            int hubID = TestDb.Exec("INSERT INTO sr_users_hub (hub_name) VALUES ('West')");
            TestDb.Event("2020-11-03", "Old", hubID);
            TestDb.Event("2024-11-05", "New", hubID);
            // hubID + 1 has no hub row and only tags an event that the filter must leave out.
            TestDb.Event("2022-11-08", "Other hub", hubID + 1);

            db.GetEvents(new HubInfo { ID = hubID }, true);
            // With true a leading "<All Events>" entry with ID 0 is added and shown by its
            // Description; real events follow newest date first.
            Assert.Equal(new[] { "<All Events>", "[2024-11-05] - New", "[2020-11-03] - Old" }, Globals.LstEvents.Select(e => e.ID == 0 ? e.Description : EventInfo.MakeDisplayName(e)));

            db.GetEvents(new HubInfo { ID = 0 });
            // Hub ID 0 returns the events of every hub, and without true there is no leading
            // entry, so the count is 3.
            Assert.Equal(3, Globals.LstEvents.Count);

            db.GetEvents(new HubInfo { ID = 99 }, true);
            // An unknown hub with true gives an empty list, so the "<All Events>" entry is not
            // added when nothing matches.
            Assert.Empty(Globals.LstEvents);
        }

        [Fact]
        public void CreateBinStoresGlobalAsNullAndGeneralBinNeedsItsSetting()
        {
            string error = "";
            BinInfo general = new BinInfo { Name = "General" };
            // Hub ID 0 is stored as a NULL hubID, and CreateBin writes the new row's ID back into
            // the BinInfo.
            Assert.True(db.CreateBin(new HubInfo { ID = 0 }, general, ref error));
            Assert.Equal(1, general.ID);
            BinInfo west = new BinInfo { Name = "West", BroadcastName = "W" };
            Assert.True(db.CreateBin(new HubInfo { ID = 5 }, west, ref error));
            Assert.Equal(new object[] { null, 5 }, TestDb.Column("SELECT hubID FROM media_bin ORDER BY ID"));

            // While AllowGeneralBin is false the General bin is left out, and true adds "<None>"
            // in front.
            db.GetBins(null, true);
            Assert.Equal(new[] { "<None>", "West" }, Globals.LstBins.Select(b => b.Name));
            Globals.AllowGeneralBin = true;
            db.GetBins(new HubInfo { ID = 5 });
            Assert.Equal(new[] { "W" }, Globals.LstBins.Select(b => b.BroadcastName));
            // With AllowGeneralBin set and no hub, both bins come back and, without true, no
            // "<None>" entry.
            db.GetBins(null);
            Assert.Equal(new[] { "General", "West" }, Globals.LstBins.Select(b => b.Name));
        }
    }
}
