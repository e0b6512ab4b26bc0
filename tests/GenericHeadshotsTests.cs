/*
 * Drives the generic headshot dialog end to end against the test database. Each test empties the
 * tables and writes a blank 80 by 120 PNG to the temp folder, then shows the form modally and
 * clicks Assign from its Shown handler. A 50 ms timer keeps polling while the run goes on and lets
 * a test act on the form. When a second visible form appears, the timer copies its caption and
 * both status strip texts into shared fields and closes it, which lets ShowDialog return. The last
 * test calls DBSupport directly, without the form.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HeadshotsImporter;
using Xunit;

namespace Tests
{
    public class GenericHeadshotsTests
    {
        /// <summary>
        /// The path is fixed, so every test overwrites the same file; its base name and extension
        /// are what the assertions look for in media.name and media.ext.
        /// </summary>
        private readonly string imageFile = Path.Combine(Path.GetTempPath(), "generic_headshot.png");

        public GenericHeadshotsTests()
        {
            TestDb.Reset();
            // The 80 by 120 size is what the width and height columns are later checked against.
            using (Bitmap bmp = new Bitmap(80, 120))
            {
                bmp.Save(imageFile, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Controls.Find searches nested controls by name, but status strip items are not controls,
        /// so a miss falls back to the Items of the form's only StatusStrip; Single throws if there
        /// is none or more than one, and the cast throws if the object is not a T.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : class
        {
            object found = form.Controls.Find(name, true).FirstOrDefault();
            if (found == null)
            {
                found = form.Controls.OfType<StatusStrip>().Single().Items[name];
            }
            return (T)found;
        }

        /// <summary>
        /// Written by the timer tick when the closing message is seen; xUnit makes a new instance
        /// per test, but within one test they keep the last run's values across Assign calls.
        /// </summary>
        private string messageCaption, status, files;

        /// <summary> Shows the dialog, runs beforeAssign, clicks Assign, hands the form to whileRunning on each tick and closes the message box that ends the run. </summary>
        private DialogResult Assign(Action<FormGenHeadshots> beforeAssign, Action<FormGenHeadshots> whileRunning = null)
        {
            using (FormGenHeadshots form = new FormGenHeadshots())
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // whileRunning runs before the message check, so a click such as Cancel
                    // happens on the same tick that might otherwise have found the message.
                    whileRunning?.Invoke(form);
                    // Any visible open form other than the dialog is taken as the message that
                    // ends the run, and the status texts are read at that moment, so they show the
                    // state the run finished in.
                    Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (message != null)
                    {
                        messageCaption = message.Text;
                        status = Find<ToolStripItem>(form, "StatusText").Text;
                        files = Find<ToolStripItem>(form, "StatusFiles").Text;
                        message.Close();
                    }
                };
                form.Shown += (s, e) =>
                {
                    beforeAssign(form);
                    Find<Button>(form, "BtnAssign").PerformClick();
                    // The timer starts only after the click, so whileRunning never sees the form
                    // before Assign has been pressed.
                    timer.Start();
                };
                // ShowDialog blocks until something closes the form; its DialogResult (OK, Cancel
                // or Abort) is what the tests assert.
                return form.ShowDialog();
            }
        }

        [Fact]
        public void AssignGivesEveryCandidateOfTheEventWithoutHeadshotTheImage()
        {
            int eventID = TestDb.Event("2024-11-05", "General");
            int otherEventID = TestDb.Event("2022-11-08", "Midterm");
            // Two contests in the selected event and one in another event, so candidates can be
            // linked to the selected event twice, once or not at all.
            int contest1 = TestDb.Contest(eventID), contest2 = TestDb.Contest(eventID), otherContest = TestDb.Contest(otherEventID);
            int mediaID = TestDb.Exec("INSERT INTO media (name, ext) VALUES ('own', 'jpg')");
            int twoContests = TestDb.Candidate("Ann", "Lee", null, null, contest1, contest2);
            int single = TestDb.Candidate("Bob", "Ray", null, null, contest2);
            int withHeadshot = TestDb.Candidate("Cy", "Doe", null, mediaID, contest1);
            int otherEvent = TestDb.Candidate("Di", "Fox", null, null, otherContest);
            TestDb.SelectEvent(eventID);
            Globals.GenHSFile = imageFile;
            Globals.DbInstMgr = new DbInstMgr(1);

            // The check in beforeAssign shows that the form fills its file box from
            // Globals.GenHSFile.
            DialogResult result = Assign(form => Assert.Equal(imageFile, Find<TextBox>(form, "TbxGenHSFile").Text));

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("Generic Headshots", messageCaption);
            Assert.Equal("Inserting Headshots: 100% done", status);
            // The count is 2: only twoContests and single lack a headshot in the selected event,
            // and twoContests counts once despite its two choices.
            Assert.Equal("Candidates: 2", files);
            // Each candidate gets its own media row named after the file without its extension and
            // carrying the image's pixel size, so two rows, not one shared row.
            Assert.Equal(2, TestDb.Column("SELECT ID FROM media WHERE name = 'generic_headshot' AND ext = 'png' AND width = 80 AND height = 120").Count);
            Assert.Equal(new object[] { twoContests, single }, TestDb.Column("SELECT c.ID FROM elc_candidate c JOIN media m ON m.ID = c.headshotMediaID WHERE m.name = 'generic_headshot' ORDER BY c.ID"));
            Assert.Equal(mediaID, TestDb.Column("SELECT headshotMediaID FROM elc_candidate WHERE ID = @p0", withHeadshot)[0]);
            Assert.Null(TestDb.Column("SELECT headshotMediaID FROM elc_candidate WHERE ID = @p0", otherEvent)[0]);
        }

        [Fact]
        public void CancelStopsTheInsertsAndFailuresAreNotReportedAsCompleted()
        {
            int contest = TestDb.Contest(TestDb.Event("2024-11-05", "General"));
            // 200 candidates give the run enough work that Cancel lands well before it finishes,
            // which the check for fewer than 100 inserts relies on.
            for (int i = 0; i < 200; i++)
            {
                TestDb.Candidate("First" + i, "Last" + i, null, null, contest);
            }
            TestDb.SelectEvent(1);
            Globals.GenHSFile = imageFile;
            Globals.DbInstMgr = new DbInstMgr(1);

            Assert.Equal(DialogResult.Cancel, Assign(form => { }, form =>
            {
                if (Find<ToolStripItem>(form, "StatusText").Text.StartsWith("Inserting"))
                {
                    Find<Button>(form, "BtnCancel").PerformClick();
                }
            }));
            // Inserts can still land after the dialog closes, so the count is sampled until it
            // stays the same across a 500 ms sleep.
            int inserted;
            do
            {
                inserted = TestDb.Column("SELECT ID FROM media").Count;
                System.Threading.Thread.Sleep(500);
            } while (TestDb.Column("SELECT ID FROM media").Count != inserted);
            Assert.True(inserted < 100);

            // Without elc_choice the candidate query fails, and the run must end with Abort; the
            // finally block restores the table even if the assertion throws, because later runs
            // need it.
            TestDb.Exec("RENAME TABLE elc_choice TO elc_choice_gone");
            try
            {
                Assert.Equal(DialogResult.Abort, Assign(form => { }));
            }
            finally
            {
                TestDb.Exec("RENAME TABLE elc_choice_gone TO elc_choice");
            }
            // The image is deleted before the click, so reading it fails and the run also ends
            // with Abort.
            Assert.Equal(DialogResult.Abort, Assign(form => File.Delete(imageFile)));
            // Neither failed run may add media rows beyond those left by the cancelled one.
            Assert.Equal(inserted, TestDb.Column("SELECT ID FROM media").Count);
        }

        [Theory]
        [InlineData(true, "", "Generic Headshot File is not specified")]
        [InlineData(true, "missing.png", "Generic Headshot File doesn't exists")]
        [InlineData(false, null, "Please select an Election Event in the main UI first.")]
        public void AssignStaysOffWithoutFileOrEvent(bool selectEvent, string file, string message)
        {
            if (selectEvent)
            {
                TestDb.SelectEvent(TestDb.Event("2024-11-05", "General"));
            }
            // A null file stands for the valid temp image, so that case tests only the missing
            // event.
            Globals.GenHSFile = file ?? imageFile;

            using (FormGenHeadshots form = new FormGenHeadshots())
            {
                // A modeless Show runs the form's load checks; right after it, Assign must be
                // disabled and the status text must give the reason.
                form.Show();
                Assert.False(Find<Button>(form, "BtnAssign").Enabled);
                Assert.Equal(message, Find<ToolStripItem>(form, "StatusText").Text);
                form.Close();
            }
        }

        [Fact]
        public void InsertGenericHeadshotFailsWithReasonAndCandidateSearchTellsNoneFromFailed()
        {
            DBSupport db = new DBSupport();
            string reason = "";
            db.Init(ref reason);
            // An empty list means the query ran and found no candidates, while null (checked next)
            // means it failed, here because nothing listens on port 1.
            Assert.Empty(db.GetCandidatesWithoutHeadshots(true));
            Globals.MySQLPort = 1;
            DBSupport down = new DBSupport();
            // Only this second instance gets the bad port; the test relies on db keeping the
            // settings it was set up with, since it is used again below.
            down.Init(ref reason);
            Assert.Null(down.GetCandidatesWithoutHeadshots(true));

            int candidateID = TestDb.Candidate("Ann", "Lee");
            // Shrinking ext to two characters makes the ".jpeg" extension too long, so the insert
            // fails and the reason names the column; the assertions then check that the
            // candidate's MediaID, the media table and headshotMediaID are all left untouched.
            TestDb.Exec("ALTER TABLE media MODIFY ext VARCHAR(2) NOT NULL");
            try
            {
                CandidateHS candidate = new CandidateHS { ID = candidateID };
                Assert.False(db.InsertGenericHeadshot(candidate, ".jpeg", File.ReadAllBytes(imageFile), ref reason, true));
                Assert.Contains("ext", reason);
                Assert.Equal(0, candidate.MediaID);
                Assert.Empty(TestDb.Column("SELECT ID FROM media"));
                Assert.Null(TestDb.Column("SELECT headshotMediaID FROM elc_candidate")[0]);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the narrow column for
                // later tests.
                TestDb.Exec("ALTER TABLE media MODIFY ext VARCHAR(16) NOT NULL");
            }
        }
    }
}
