using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace CalveMex.Tests
{
    static class Ui
    {
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Picks the port, sets the image path and enables Start as the Load button does, and
        /// clicks Start.
        /// </summary>
        public static Button Start(MainForm form, string port, string path)
        {
            ComboBox com = Find<ComboBox>(form, "cbComList");
            if (!com.Items.Contains(port))
            {
                com.Items.Add(port);
            }
            com.SelectedItem = port;
            Find<TextBox>(form, "tbFilePath").Text = path;
            Button start = Find<Button>(form, "btnStart");
            start.Enabled = true;
            start.PerformClick();
            return start;
        }

        /// <summary>
        /// Starts a run and pumps until the button reads Start again; returns the message shown.
        /// </summary>
        public static string Run(MainForm form, string port, string path)
        {
            Button start = Start(form, port, path);
            PumpUntil(() => start.Text == "Start", 60);
            return Find<Label>(form, "lbInfo").Text;
        }

        /// <summary>
        /// Pumps the message loop until done() holds or seconds run out; returns done().
        /// </summary>
        public static bool PumpUntil(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
            return done();
        }
    }
}
