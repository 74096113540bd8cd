using System;
using System.Windows.Forms;

namespace ImportData
{
    /// <summary>
    /// The "please wait" dialog shown on its own thread while an import runs. The import sets
    /// IsWorkDone from the UI thread; the dialog's timer sees it and closes the dialog, trying at
    /// every tick, since a message box the import shows meanwhile can hold the close back. Its
    /// caption says "please wait" and it draws no text itself: under Mono, text drawn on two
    /// threads at once corrupts the font library's memory.
    /// </summary>
    public partial class FormProgress : Form
    {
        public static volatile bool IsWorkDone;

        public FormProgress()
        {
            InitializeComponent();
        }

        private void tmrWorkDone_Tick(object sender, EventArgs e)
        {
            if (IsWorkDone)
            {
                Close();
            }
        }
    }
}
