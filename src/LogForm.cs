using System.Windows.Forms;

namespace CalveMex
{
    public partial class LogForm : Form
    {
        public LogForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends str to the log and keeps its end in view.
        /// </summary>
        public void ShowLog(string str)
        {
            this.tbLog.AppendText(str);
        }
    }
}
