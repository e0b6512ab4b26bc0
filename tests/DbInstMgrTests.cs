/*
 * Checks that DbInstMgr hands back freed instances, stops at ten busy ones, and gives null when no
 * connection works.
 */
using System.Collections.Generic;
using System.Linq;
using HeadshotsImporter;
using Xunit;

namespace Tests
{
    public class DbInstMgrTests
    {
        public DbInstMgrTests()
        {
            TestDb.Reset();
        }

        [Fact]
        public void PoolReusesFreedInstancesAndGrowsToTen()
        {
            DbInstMgr mgr = new DbInstMgr(1);
            DbPoolInst first = mgr.GetDbInst(false);
            mgr.FreeDbInst(first);
            // A freed instance is handed out again instead of a new one.
            Assert.Same(first, mgr.GetDbInst(false));

            List<DbPoolInst> busy = new List<DbPoolInst> { first };
            for (int n = 1; n < 10; n++)
            {
                busy.Add(mgr.GetDbInst(false));
            }
            Assert.Equal(10, busy.Where(x => x != null).Select(x => x.InstNum).Distinct().Count());
            // An eleventh request while ten are busy gives null.
            Assert.Null(mgr.GetDbInst(false));

            mgr.FreeDbInst(busy[7]);
            // Freeing the same instance twice still lets it be handed out only once.
            mgr.FreeDbInst(busy[7]);
            Assert.Same(busy[7], mgr.GetDbInst(false));
            Assert.Null(mgr.GetDbInst(false));
        }

        [Fact]
        public void NoWorkingConnectionGivesNull()
        {
            // With a refused login the manager reports Inited false and gives no instance.
            Globals.MySQLPassword = "wrong";
            DbInstMgr mgr = new DbInstMgr(1);
            Assert.False(mgr.Inited);
            Assert.Null(mgr.GetDbInst(true));
        }
    }
}
