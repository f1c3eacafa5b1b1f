using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CalveMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsAskingForConfig()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.EndsWith("Upgrade Tool_V" + typeof(MainForm).Assembly.GetName().Version, form.Text);
                Assert.False(Ui.Find<Button>(form, "btnStart").Enabled);
                Assert.Equal("115200", Ui.Find<ComboBox>(form, "cbBaudrate").SelectedItem);
                Label info = Ui.Find<Label>(form, "lbInfo");
                Assert.Equal("Please check the config", info.Text);
                Assert.Equal(Color.Red, info.ForeColor);
            }
        }
    }
}
