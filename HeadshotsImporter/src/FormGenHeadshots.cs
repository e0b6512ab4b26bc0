/*
 * Lets the user pick one image file and stores it in the database as the headshot of every
 * candidate that has none. On load and after browsing, the Assign button is enabled only when an
 * election event with a date is selected and the file exists. Assign starts a background worker
 * that reads the file once, takes one pooled DB instance and inserts the image candidate by
 * candidate, reporting progress to the UI thread. Cancel sets a flag that the worker loop and both
 * worker event handlers check. When the work ends without a cancel, a message box reports the
 * result and the form closes with OK or Abort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Telerik.WinControls;
using Telerik.WinControls.UI;

using BLSoft;

namespace HeadshotsImporter
{
    public partial class FormGenHeadshots : RadForm
    {
        /// <summary>
        /// Written on the UI thread by Cancel and read by the worker thread before the work starts
        /// and before each insert; once true, the progress and completed handlers do nothing.
        /// </summary>
        private bool m_bCancelled;

        // ----- start generic handling code
        private IContainer components = null;

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }
        // ----- end generic handling code

        private RadButton BtnCancel;
        private RadButton BtnAssign;
        private RadGroupBox GrpGenHeadshot;
        private RadButton BtnBrowseHSFile;
        private RadTextBox TbxGenHSFile;
        private RadLabel radLabel2;
        private RadOpenFileDialog FileDlg;
        private BackgroundWorker BgwrkrUICmd;
        private RadStatusStrip StatusStripMain;
        private RadLabelElement StatusText;
        private RadLabelElement StatusFiles;
        private RadProgressBarElement StatusProgressBar;
        private RadLabel radLabel1;

        public FormGenHeadshots()
        {
            InitializeComponent();
        }

        private void FormGenHeadshots_Load(object sender, EventArgs e)
        {
            // Starts from the path kept in Globals, so the last chosen file reappears each time
            // the form opens.
            TbxGenHSFile.Text = Globals.GenHSFile;

            checkGenHSFileAndEvent();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending, so an insert already running finishes;
            // the loop stops before the next one.
            if (BgwrkrUICmd.IsBusy) { BgwrkrUICmd.CancelAsync(); }

            // Set even when the worker is idle, so a late RunWorkerCompleted shows no message on a
            // form that is already closing.
            m_bCancelled = true;

            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void BtnAssign_Click(object sender, EventArgs e)
        {
            // Disabling both buttons stops a second RunWorkerAsync while the worker is busy, which
            // would throw, and stops the file path changing mid-run; Refresh repaints them at
            // once.
            BtnAssign.Enabled = false;
            BtnBrowseHSFile.Enabled = false;
            BtnAssign.Refresh();
            BtnBrowseHSFile.Refresh();

            BgwrkrUICmd.RunWorkerAsync();
        }

        private void BtnBrowseHSFile_Click(object sender, EventArgs e)
        {
            // Pre-selects the current path; a path with no directory part gives an empty
            // InitialDirectory.
            FileDlg.FileName = TbxGenHSFile.Text;
            if (!String.IsNullOrWhiteSpace(TbxGenHSFile.Text))
            {
                FileDlg.InitialDirectory = Path.GetDirectoryName(TbxGenHSFile.Text);
            }
            if (FileDlg.ShowDialog() == DialogResult.OK)
            {
                // The chained assignment updates the global path and the text box together.
                Globals.GenHSFile = TbxGenHSFile.Text = FileDlg.FileName;

                checkGenHSFileAndEvent();
            }
        }

        private void checkGenHSFileAndEvent()
        {
            // An event counts as selected only if it is non-null and its Date is non-blank.
            bool bEventSelected = (Globals.EventSelected != null) && (!String.IsNullOrWhiteSpace(Globals.EventSelected.Date));
            bool bFileSpecified = !String.IsNullOrWhiteSpace(Globals.GenHSFile);
            this.BtnAssign.Enabled = bEventSelected && bFileSpecified && File.Exists(Globals.GenHSFile);

            // Only the first failing condition is reported; for example, with an event selected
            // and a path set to a missing file, the message is "doesn't exists".
            if (!BtnAssign.Enabled)
            {
                if (!bEventSelected)
                {
                    statusMsg("Please select an Election Event in the main UI first.");
                }
                else
                {
                    statusMsg(bFileSpecified ? "Generic Headshot File doesn't exists" : "Generic Headshot File is not specified");
                }
            }
        }

        #region UI functions
        private void statusMsg(string strMsg)
        {
            // Calls from the worker thread are re-posted to the UI thread without waiting, and the
            // return stops controls being touched off that thread.
            if (this.InvokeRequired) { this.BeginInvoke((MethodInvoker)(() => { statusMsg(strMsg); })); return; }

            StatusText.Text = strMsg;
            StatusStripMain.Refresh();
        }

        private void statusFiles(string strMsg)
        {
            if (this.InvokeRequired) { this.BeginInvoke((MethodInvoker)(() => { statusFiles(strMsg); })); return; }

            StatusFiles.Text = strMsg;
            StatusStripMain.Refresh();
        }
        #endregion UI functions

        #region Headshot UI cmd functions
        /// <summary> false when the image, a DB instance or the candidates could not be had; the reason is in the error log </summary>
        private bool cmdInsertGenericHeadshots()
        {
            byte[] arrFileBytes = null;
            try
            {
                // The whole file is read once and the same array is passed to every insert.
                arrFileBytes = File.ReadAllBytes(Globals.GenHSFile);
            }
            catch (Exception excp)
            {
                ErrorLog.LogError("Unable to insert generic headshots caused by exception on loading the image from '" + Globals.GenHSFile + "'. Reason: " + excp.Message);
                return false;
            }

            string strFileExt = Path.GetExtension(Globals.GenHSFile);
            // The extension keeps its leading dot, for example ".png", and is empty when the file
            // name has none.
            if (strFileExt == null) { strFileExt = ""; }

            // One DB instance serves the whole loop and is passed to each insert, so
            // insertGenericHeadshot does not acquire its own. The early returns happen before
            // anything needs freeing, and the finally below frees it whatever happens in the loop.
            DbPoolInst objDbInst = Globals.DbInstMgr.GetDbInst(true, "InsertGenericHeadshots");
            if (objDbInst == null)
            {
                ErrorLog.LogError("Unable to insert generic headshots. Reason: Db Instance not available.");
                return false;
            }

            try
            {
                // list of all candidates we currently have in each race with no headshots recorded in the db
                List<CandidateHS> colCandidatesWithoutHS = objDbInst.Db.GetCandidatesWithoutHeadshots(true);
                // A null list counts as failure; the finally block still frees the DB instance.
                if (colCandidatesWithoutHS == null) { return false; }

                int iTotalHS = colCandidatesWithoutHS.Count;

                statusFiles("Candidates: " + iTotalHS.ToString());

                if (iTotalHS > 0)
                {
                    int iCurrent = 0;
                    int iPercent = 0;
                    // Reports about every 1% of candidates but never more often than every 10:
                    // 2500 candidates give an interval of 25, while 300 give 3, raised to 10.
                    int iMsgInterval = iTotalHS / 100;
                    if (iMsgInterval < 10) { iMsgInterval = 10; }

                    // Code 3 makes ProgressChanged show the "Inserting Headshots" text; UserState
                    // carries the percentage.
                    BgwrkrUICmd.ReportProgress(3, 0);

                    for (int i = 0; i < iTotalHS; i++)
                    {
                        // Cancel or shutdown stops the loop; the candidates done so far keep the image.
                        if (BgwrkrUICmd.CancellationPending || Globals.IsClosing || m_bCancelled) { break; }

                        CandidateHS objCand = colCandidatesWithoutHS[i];

                        if (insertGenericHeadshot(objCand, strFileExt, arrFileBytes, objDbInst))
                        {
                            iCurrent++;
                        }

                        // The test uses successful inserts only, so while inserts fail the count
                        // stays put and the same percentage is reported again on each pass,
                        // including 0% before the first success.
                        if ((iCurrent % iMsgInterval) == 0)
                        {
                            // Example: 25 of 2500 done gives round(1.0) = 1%.
                            iPercent = (int)Math.Round(((double)iCurrent / iTotalHS) * 100.0);
                            BgwrkrUICmd.ReportProgress(3, iPercent);
                        }
                    }

                    // A value of 100 hides the progress bar in ProgressChanged.
                    BgwrkrUICmd.ReportProgress(3, 100);
                }
            }
            finally
            {
                Globals.DbInstMgr.FreeDbInst(objDbInst);
            }

            // Runs on the worker thread, so it delays the completion message box.
            Thread.Sleep(250);     // brief pause so user can see end results before it closes
            return true;
        }

        /// <summary>
        /// With no DB instance passed in, one is acquired just for this insert and freed right
        /// after it; the bulk loop passes its own to avoid that per candidate.
        /// </summary>
        private bool insertGenericHeadshot(CandidateHS objCand, string strFileExt, byte[] arrGenHSBytes, DbPoolInst objDbInst = null)
        {
            string strReason = "";

            bool bDbInstFreeLocal = false;
            if (objDbInst == null)
            {
                objDbInst = Globals.DbInstMgr.GetDbInst(true, "InsertGenericHeadshot");
                if (objDbInst == null)
                {
                    ErrorLog.LogError("Unable to insert generic headshot image for " + objCand.DisplayName + ". Reason: Db Instance not available.");
                    return false;
                }
                bDbInstFreeLocal = true;
            }

            // strReason is passed by ref for the database layer to fill; it is logged only on
            // failure.
            bool bRetStat = objDbInst.Db.InsertGenericHeadshot(objCand, strFileExt, arrGenHSBytes, ref strReason, true);

            // Freed before logging, so the instance is not held while the log is written.
            if (bDbInstFreeLocal) { Globals.DbInstMgr.FreeDbInst(objDbInst); }

            if (bRetStat)
            {
                ErrorLog.Log("Inserted generic headshot for " + objCand.DisplayName + ".");
                return bRetStat;
            }
            else
            {
                ErrorLog.LogError("Unable to insert generic headshot for " + objCand.DisplayName + ". Reason: " + strReason);
                return bRetStat;
            }
        }
        #endregion Headshot UI cmd function

        #region Background worker for UI actions
        private void BgwrkrUICmd_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // The cancel and closing flags are checked here, before the work starts, and before each insert.
            if (!(worker.CancellationPending || Globals.IsClosing || m_bCancelled)) { e.Result = cmdInsertGenericHeadshots(); }
        }

        private void BgwrkrUICmd_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Ignored after a cancel or shutdown, since the controls may be closing.
            if (Globals.IsClosing || m_bCancelled) { return; }

            // Codes 1 and 3 are handled; this form reports only code 3.
            if ((e.ProgressPercentage == 1) || (e.ProgressPercentage == 3))
            {
                // The unboxing cast requires an int in UserState, which every ReportProgress call
                // here passes.
                int iVal = (int)e.UserState;

                if (iVal < 100)
                {
                    StatusProgressBar.Visibility = ElementVisibility.Visible;
                    StatusProgressBar.Value1 = iVal;
                }
                else
                {
                    StatusProgressBar.Visibility = ElementVisibility.Hidden;
                }

                this.StatusStripMain.Refresh();

                if (e.ProgressPercentage == 1) { statusMsg(String.Format("Acquiring Files: {0}% done", iVal)); }
                else if (e.ProgressPercentage == 3) { statusMsg(String.Format("Inserting Headshots: {0}% done", iVal)); }
            }
        }

        private void BgwrkrUICmd_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // this event is called whether background process completed, was cancelled or aborted due to error

            if (!m_bCancelled)
            {
                // An exception in the worker or a false result is a failure, never reported as completed.
                bool bFailed = (e.Error != null) || false.Equals(e.Result);
                // false.Equals is true only for a boxed false; a null Result, as when DoWork
                // skipped the work, is reported as completed.
                if (e.Error != null) { ErrorLog.LogError("Unable to insert generic headshots. Reason: " + e.Error.Message); }

                RadMessageBox.Show(bFailed ? "Set Generic Headshots failed, see the error log" : "Set Generic Headshots completed", "Generic Headshots");
                // Abort lets the caller tell a failure apart from the Cancel button's Cancel
                // result.
                this.DialogResult = bFailed ? DialogResult.Abort : DialogResult.OK;
                this.Close();
            }
        }
        #endregion Background worker for UI actions
    }
}
