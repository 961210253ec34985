using System;
using System.Windows.Forms;

namespace FendaLix
{
    public partial class FormatForm : Form
    {
        /// <summary>
        /// Mount points of the disk to recover, such as "E:\"; filled before ShowDialog.
        /// </summary>
        public string[] driveLetter;
        /// <summary>
        /// The chosen drive letter and file system, set when OK is pressed.
        /// </summary>
        public string drive;
        public string type;

        public FormatForm()
        {
            InitializeComponent();
        }

        private void FormatForm_Load(object sender, EventArgs e)
        {
            if (driveLetter != null && driveLetter.Length > 0)
            {
                comboBoxDrive.Items.AddRange(driveLetter);
                comboBoxDrive.SelectedIndex = 0;
            }
            comboBoxType.SelectedIndex = 0;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // A mount point such as "E:\" gives the letter "E".
            drive = comboBoxDrive.Text.Length > 0 ? comboBoxDrive.Text.Substring(0, 1) : "";
            type = comboBoxType.Text;
        }
    }
}
