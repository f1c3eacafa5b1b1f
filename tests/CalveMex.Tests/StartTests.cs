/*
 * Checks the main window right after opening: the title carries the assembly version, Start stays
 * disabled until an image is loaded, and the port list, baud rate and red prompt show their
 * defaults.
 */
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalveMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsAskingForConfig()
        {
            using (MainForm form = Ui.Open())
            {
                Assert.EndsWith("Upgrade Tool_V" + typeof(MainForm).Assembly.GetName().Version, form.Text);
                Assert.False(Ui.Find<Button>(form, "btnStart").Enabled);
                // The port list must match the system's ports in the same order.
                Assert.Equal(SerialPort.GetPortNames(), Ui.Find<ComboBox>(form, "cbComList").Items.Cast<string>());
                Assert.Equal("115200", Ui.Find<ComboBox>(form, "cbBaudrate").SelectedItem);
                Label info = Ui.Find<Label>(form, "lbInfo");
                Assert.Equal("Please check the config", info.Text);
                Assert.Equal(Color.Red, info.ForeColor);
            }
        }
    }
}
