using System;
using System.Windows.Forms;

namespace ImportData
{
    /// <summary>
    /// Shows the import log: how many records of each kind were added and which could not be.
    /// </summary>
    public partial class FormErrorMessage : Form
    {
        public FormErrorMessage(string logText)
        {
            InitializeComponent();
            txtLog.Text = logText;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
