// Stand-in for Telerik UI for WinForms, which no registry serves: the types and members that
// FormGenHeadshots uses, each built on the plain System.Windows.Forms control it stands for.
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>
    /// Telerik's ElementVisibility also has Collapsed; this stub offers only Visible and Hidden.
    /// </summary>
    public enum ElementVisibility { Visible, Hidden }

    public static class RadMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            // Shows a plain Windows Forms message box, where Telerik shows its own themed dialog.
            return MessageBox.Show(text, caption);
        }
    }
}

namespace Telerik.WinControls.UI
{
    public class RadForm : Form { }
    public class RadButton : Button { }
    public class RadGroupBox : GroupBox { }
    public class RadTextBox : TextBox { }
    public class RadLabel : Label { }
    public class RadStatusStrip : StatusStrip { }
    public class RadLabelElement : ToolStripStatusLabel { }

    public class RadProgressBarElement : ToolStripProgressBar
    {
        public int Value1
        {
            get { return Value; }
            set { Value = value; }
        }

        public ElementVisibility Visibility
        {
            get { return Available ? ElementVisibility.Visible : ElementVisibility.Hidden; }
            set { Visible = (value == ElementVisibility.Visible); }
        }
    }

    public class RadOpenFileDialog : System.ComponentModel.Component
    {
        private readonly OpenFileDialog m_dlg = new OpenFileDialog();

        public string FileName
        {
            get { return m_dlg.FileName; }
            set { m_dlg.FileName = value; }
        }

        public string InitialDirectory
        {
            get { return m_dlg.InitialDirectory; }
            set { m_dlg.InitialDirectory = value; }
        }

        public DialogResult ShowDialog()
        {
            return m_dlg.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { m_dlg.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
