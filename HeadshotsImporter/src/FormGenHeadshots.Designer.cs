using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace HeadshotsImporter
{
    public partial class FormGenHeadshots
    {
        private void InitializeComponent()
        {
            this.components = new Container();
            this.radLabel1 = new RadLabel();
            this.GrpGenHeadshot = new RadGroupBox();
            this.radLabel2 = new RadLabel();
            this.TbxGenHSFile = new RadTextBox();
            this.BtnBrowseHSFile = new RadButton();
            this.BtnAssign = new RadButton();
            this.BtnCancel = new RadButton();
            this.FileDlg = new RadOpenFileDialog();
            this.BgwrkrUICmd = new BackgroundWorker();
            this.StatusStripMain = new RadStatusStrip();
            this.StatusText = new RadLabelElement();
            this.StatusFiles = new RadLabelElement();
            this.StatusProgressBar = new RadProgressBarElement();
            this.GrpGenHeadshot.SuspendLayout();
            this.StatusStripMain.SuspendLayout();
            this.SuspendLayout();

            this.radLabel1.Name = "radLabel1";
            this.radLabel1.Location = new Point(12, 12);
            this.radLabel1.Size = new Size(496, 34);
            this.radLabel1.Text = "Assigns the image below as the headshot of every candidate of the selected election event that has no headshot yet.";

            this.radLabel2.Name = "radLabel2";
            this.radLabel2.Location = new Point(10, 27);
            this.radLabel2.Size = new Size(70, 20);
            this.radLabel2.Text = "Image file:";

            this.TbxGenHSFile.Name = "TbxGenHSFile";
            this.TbxGenHSFile.Location = new Point(80, 24);
            this.TbxGenHSFile.Size = new Size(370, 20);
            this.TbxGenHSFile.ReadOnly = true;

            this.BtnBrowseHSFile.Name = "BtnBrowseHSFile";
            this.BtnBrowseHSFile.Location = new Point(456, 22);
            this.BtnBrowseHSFile.Size = new Size(30, 24);
            this.BtnBrowseHSFile.Text = "...";
            this.BtnBrowseHSFile.Click += new System.EventHandler(this.BtnBrowseHSFile_Click);

            this.GrpGenHeadshot.Name = "GrpGenHeadshot";
            this.GrpGenHeadshot.Controls.Add(this.radLabel2);
            this.GrpGenHeadshot.Controls.Add(this.TbxGenHSFile);
            this.GrpGenHeadshot.Controls.Add(this.BtnBrowseHSFile);
            this.GrpGenHeadshot.Location = new Point(12, 52);
            this.GrpGenHeadshot.Size = new Size(496, 62);
            this.GrpGenHeadshot.Text = "Generic Headshot";

            this.BtnAssign.Name = "BtnAssign";
            this.BtnAssign.Location = new Point(332, 124);
            this.BtnAssign.Size = new Size(85, 26);
            this.BtnAssign.Text = "Assign";
            this.BtnAssign.Enabled = false;
            this.BtnAssign.Click += new System.EventHandler(this.BtnAssign_Click);

            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Location = new Point(423, 124);
            this.BtnCancel.Size = new Size(85, 26);
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);

            this.BgwrkrUICmd.WorkerReportsProgress = true;
            this.BgwrkrUICmd.WorkerSupportsCancellation = true;
            this.BgwrkrUICmd.DoWork += new DoWorkEventHandler(this.BgwrkrUICmd_DoWork);
            this.BgwrkrUICmd.ProgressChanged += new ProgressChangedEventHandler(this.BgwrkrUICmd_ProgressChanged);
            this.BgwrkrUICmd.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BgwrkrUICmd_RunWorkerCompleted);

            this.StatusText.Name = "StatusText";
            this.StatusText.Spring = true;
            this.StatusText.TextAlign = ContentAlignment.MiddleLeft;
            this.StatusFiles.Name = "StatusFiles";
            this.StatusProgressBar.Name = "StatusProgressBar";
            this.StatusProgressBar.Size = new Size(120, 16);
            this.StatusProgressBar.Visibility = ElementVisibility.Hidden;
            this.StatusStripMain.Name = "StatusStripMain";
            this.StatusStripMain.Items.AddRange(new ToolStripItem[] { this.StatusText, this.StatusFiles, this.StatusProgressBar });

            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(520, 186);
            this.Controls.Add(this.radLabel1);
            this.Controls.Add(this.GrpGenHeadshot);
            this.Controls.Add(this.BtnAssign);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.StatusStripMain);
            this.CancelButton = this.BtnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Generic Headshots";
            this.Load += new System.EventHandler(this.FormGenHeadshots_Load);

            this.GrpGenHeadshot.ResumeLayout(false);
            this.StatusStripMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
