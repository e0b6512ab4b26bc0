/*
 * Checks AgentStatus2 against a test database that is reset before each test, reading the
 * utility_status row back as one pipe-joined string.
 */
using System.Threading.Tasks;
using ReaderUtils;
using Xunit;

namespace Tests
{
    public class AgentStatusTests
    {
        /// <summary>
        /// CONCAT_WS skips NULLs, so the last flag (next run 110 to 120 s ahead, for the 120 s
        /// interval below) disappears when NextRunTime is NULL. That leaves "...|1" instead of
        /// "...|0|1".
        /// </summary>
        private const string Row = "SELECT CONCAT_WS('|', Module, Status, StatusDetail, SystemName, NextRunTime IS NULL, TIMESTAMPDIFF(SECOND, NOW(), NextRunTime) BETWEEN 110 AND 120) FROM utility_status";

        public AgentStatusTests()
        {
            TestDb.Reset();
        }

        private static AgentStatus2 Status(string database = TestDb.Name, string password = TestDb.Password) =>
            new AgentStatus2(new MySqlDbHelper(TestDb.Server, TestDb.Port, database, TestDb.User, password), () => 120, "Tests");

        [Fact]
        public void UpdateStatusInsertsThenUpdatesTheModuleRow()
        {
            AgentStatus2 status = Status();
            // Passing false as the third argument leaves NextRunTime NULL. The default call below
            // sets it about 120 s ahead, and a false status is stored as R instead of G.
            status.UpdateStatus(true, "started", false);
            Assert.Equal(new object[] { "Tests|G|started|" + System.Environment.MachineName + "|1" }, TestDb.Column(Row));

            status.UpdateStatus(false, "failed");
            Assert.False(status.HasError);
            Assert.Equal(new object[] { "Tests|R|failed|" + System.Environment.MachineName + "|0|1" }, TestDb.Column(Row));
        }

        [Fact]
        public async Task UpdateStatusAsyncNeedsTheTableChecked()
        {
            AgentStatus2 status = Status();
            // Until CheckIfSupportedAsync has run, the async update writes no row.
            await status.UpdateStatusAsync(true, "unchecked");
            Assert.Empty(TestDb.Column(Row));

            Assert.True(await status.CheckIfSupportedAsync());
            await status.UpdateStatusAsync(true, "started");
            Assert.Equal(new object[] { "Tests|G|started|" + System.Environment.MachineName + "|0|1" }, TestDb.Column(Row));
            // Unlike the synchronous call, false here still leaves a next-run time 110 to 120 s
            // ahead.
            await status.UpdateStatusAsync(false, "failed", false);
            Assert.False(status.HasError);
            Assert.Equal(new object[] { "Tests|R|failed|" + System.Environment.MachineName + "|0|1" }, TestDb.Column(Row));
        }

        [Fact]
        public async Task MissingTableOrDatabaseErrorLeavesNoRow()
        {
            // information_schema has no utility_status table, so the check fails and an update is
            // skipped without setting HasError.
            AgentStatus2 noTable = Status("information_schema");
            Assert.False(await noTable.CheckIfSupportedAsync());
            noTable.UpdateStatus(true, "no table");
            Assert.False(noTable.HasError);

            // A refused login sets HasError and LastException instead of throwing.
            AgentStatus2 broken = Status(password: "wrong");
            broken.UpdateStatus(true, "no access");
            Assert.True(broken.HasError);
            Assert.NotNull(broken.LastException);
            Assert.Empty(TestDb.Column(Row));
        }
    }
}
