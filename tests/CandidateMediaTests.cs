/*
 * Tests DBSupport.InsertCandidateMedia with a 100×50 JPEG written to the temp folder. A first call
 * adds a media row and links it to the candidate; a second call, once the match carries that media
 * ID, rewrites the same row.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using HeadshotsImporter;
using Xunit;

namespace Tests
{
    public class CandidateMediaTests
    {
        private readonly DBSupport db = new DBSupport();
        /// <summary>
        /// The space and upper-case extension are expected back as name "Lee Ann" and ext "jpg".
        /// </summary>
        private readonly string imageFile = Path.Combine(Path.GetTempPath(), "Lee Ann.JPG");

        public CandidateMediaTests()
        {
            TestDb.Reset();
            string error = "";
            db.Init(ref error);
            using (Bitmap bmp = new Bitmap(100, 50))
            {
                bmp.Save(imageFile, ImageFormat.Jpeg);
            }
        }

        [Fact]
        public void NewHeadshotIsInsertedAndLinkedThenUpdatedInPlace()
        {
            int candidateID = TestDb.Candidate("Ann", "Lee");
            CandidateHS file = new CandidateHS(imageFile, "Ann", "Lee", "", true);
            // The match carries only the candidate ID, which the insert copies into file.ID.
            CandidateHS match = new CandidateHS { ID = candidateID };
            Globals.BinSelected = new BinInfo { ID = 3 };

            Assert.True(db.InsertCandidateMedia(file, match));
            Assert.Equal(candidateID, file.ID);
            Assert.Equal(new object[] { file.MediaID }, TestDb.Column("SELECT headshotMediaID FROM elc_candidate"));
            Assert.Equal(new object[] { "Lee Ann|jpg|100|50|3|1" }, TestDb.Column("SELECT CONCAT_WS('|', name, ext, width, height, binID, media IS NOT NULL) FROM media"));
            using (Image thumbnail = Image.FromStream(new MemoryStream((byte[])TestDb.Column("SELECT thumbnail FROM media")[0])))
            {
                // The 2:1 aspect ratio of the 100×50 source is kept.
                Assert.Equal(new[] { 40, 20 }, new[] { thumbnail.Width, thumbnail.Height });
            }

            // Spoiled values show that the second call rewrites the row; the single result row
            // shows no new row was added.
            TestDb.Exec("UPDATE media SET savedPath = 'old', width = 1");
            match.MediaID = file.MediaID;
            Globals.BinSelected = null;
            Assert.True(db.InsertCandidateMedia(new CandidateHS(imageFile, "Ann", "Lee", "", true), match));
            // With BinSelected null, binID is NULL, and savedPath is NULL as well, so CONCAT_WS
            // drops both and four fields remain.
            Assert.Equal(new object[] { "Lee Ann|jpg|100|50" }, TestDb.Column("SELECT CONCAT_WS('|', name, ext, width, height, binID, savedPath) FROM media"));
        }
    }
}
