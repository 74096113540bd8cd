using System;
using System.Threading;
using System.Windows.Forms;

namespace ImportData
{
    /// <summary>
    /// The "please wait" dialog shown on its own thread while an import runs. The import sets
    /// IsWorkDone from the UI thread; the dialog's timer sees it and closes the dialog. Setting it
    /// to true returns only once the dialog's window is gone, so that no message box of the import
    /// opens while the dialog is still closing on its thread. Its caption says "please wait" and it
    /// draws no text itself: under Mono, text drawn on two threads at once corrupts the font
    /// library's memory.
    /// </summary>
    public partial class FormProgress : Form
    {
        private static volatile bool isWorkDone;
        private static readonly ManualResetEvent windowGone = new ManualResetEvent(true);

        /// <summary>
        /// False marks the dialog as open; the forms set it before they start the dialog's thread.
        /// True waits until that dialog's handle has been destroyed.
        /// </summary>
        public static bool IsWorkDone
        {
            get { return isWorkDone; }
            set
            {
                isWorkDone = value;
                if (value)
                {
                    windowGone.WaitOne();
                }
                else
                {
                    windowGone.Reset();
                }
            }
        }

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

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            if (!RecreatingHandle)
            {
                windowGone.Set();
            }
        }
    }
}
