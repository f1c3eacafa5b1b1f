/*
 * Checks that choosing an image through the load dialog fills the path box, enables Start and
 * changes the prompt. The dialog is answered by a timer started beforehand, because the test's
 * click on the load button does not return while the dialog is open.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalveMex.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadDialogPutsImagePathInPlaceAndEnablesStart()
        {
            string path = Path.Combine(DeviceStandIn.Root, "stubs", "TV100_MCU_V2.srec");
            using (MainForm form = Ui.Open())
            using (Timer answer = new Timer())
            {
                // Answers the file dialog as a person would: types the path, clicks Open.
                answer.Interval = 200;
                answer.Tick += delegate
                {
                    // Any open form other than the main window is taken as the dialog; until one
                    // appears, the timer keeps ticking every 200 ms.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (dialog != null)
                    {
                        // Stopping first keeps a later tick from filling in the dialog a second
                        // time.
                        answer.Stop();
                        Control[] all = dialog.Controls.Cast<Control>().ToArray();
                        all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                        all.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                    }
                };
                answer.Start();
                Ui.Find<Button>(form, "btnLoadImage").PerformClick();

                Assert.Equal(path, Ui.Find<TextBox>(form, "tbFilePath").Text);
                Assert.True(Ui.Find<Button>(form, "btnStart").Enabled);
                Assert.Equal("Please click Start", Ui.Find<Label>(form, "lbInfo").Text);
            }
        }
    }
}
