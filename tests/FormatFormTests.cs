/*
 * Shows FormatForm twice on the shared window thread with the mount points "E:\" and "F:\". In
 * each form the answer callback picks "F:\" and exFAT, then presses OK on the first and Cancel on
 * the second. The first must hand back the letter "F" and exFAT, and the second must give Cancel.
 */
using System.Windows.Forms;
using Xunit;

namespace FendaLix.Tests
{
    public class FormatFormTests
    {
        [Fact]
        public void OkHandsBackTheChosenDriveLetterAndFileSystemAndCancelGivesCancel()
        {
            var form = new FormatForm[2];
            var result = new DialogResult[2];
            TestMachine.Show(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    form[i] = new FormatForm { driveLetter = new[] { @"E:\", @"F:\" } };
                    result[i] = form[i].ShowDialog();
                }
            }, answer =>
            {
                ((ComboBox)answer.Controls["comboBoxDrive"]).SelectedItem = @"F:\";
                ((ComboBox)answer.Controls["comboBoxType"]).SelectedItem = "exFAT";
                ((Button)answer.Controls[answer == form[0] ? "buttonOK" : "buttonCancel"]).PerformClick();
            });

            Assert.Equal(DialogResult.OK, result[0]);
            Assert.Equal("F", form[0].drive);
            Assert.Equal("exFAT", form[0].type);
            Assert.Equal(DialogResult.Cancel, result[1]);
        }
    }
}
