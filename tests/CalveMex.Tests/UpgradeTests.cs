/*
 * Drives whole upgrade runs of the main window against device.Link as its port and checks the
 * outcome in lbInfo and in the task rows of lvProcessInfo. Images are either samples from the
 * stubs folder or copies written under a new name, because the tool takes the model and BLE tag
 * from the file name. Some tests compare the final status text returned for a run; others start a
 * run and step in mid-run by clicking Stop, shortening the TimeOUT watchdog or sending a
 * device-removal message. The watchdog is read by reflection to see when it is armed and to bring
 * its deadline forward.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CalveMex.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// Builds the path of a sample image in the stubs folder under DeviceStandIn.Root.
        /// </summary>
        private static string Sample(string name)
        {
            return Path.Combine(DeviceStandIn.Root, "stubs", name);
        }

        /// <summary>
        /// Writes an image under its own name in a folder of its own; the tool reads the model
        /// and BLE tag from the name.
        /// </summary>
        private static string Image(string name, byte[] content)
        {
            // A new GUID-named folder per call lets images share a file name without clashing and
            // keeps renamed copies apart from the samples.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), content);
            return Path.Combine(dir, name);
        }

        private static string[] Tasks(MainForm form)
        {
            // Flattens each task row to its cells joined by " | ", so a row reads as "Send data |
            // Doing | Line: 4" and tests can match whole rows.
            return Ui.Find<ListView>(form, "lvProcessInfo").Items.Cast<ListViewItem>()
                .Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))
                .ToArray();
        }

        /// <summary>
        /// The 30 s watchdog (TimeOUT) that resends and flashing run under.
        /// </summary>
        private static Timer Watchdog(MainForm form)
        {
            // If the field is renamed, GetField returns null and GetValue throws a
            // NullReferenceException.
            return (Timer)typeof(MainForm).GetField("TimeOUT", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void McuImageUpgradesToSuccess()
        {
            using (DeviceStandIn device = new DeviceStandIn())
            using (MainForm form = Ui.Open())
            {
                // After success the version box must contain the image's base name.
                Assert.Equal("Success", Ui.Run(form, device.Link, Sample("TV100_MCU_V2.srec")));
                Assert.Contains("TV100_MCU_V2", Ui.Find<TextBox>(form, "tbMcuVer").Text);
            }
        }

        [Fact]
        public void BleImageUpgradesToSuccess()
        {
            using (DeviceStandIn device = new DeviceStandIn())
            using (MainForm form = Ui.Open())
            {
                Assert.Equal("Success", Ui.Run(form, device.Link, Sample("TV100_BLE_0102.bin")));
                byte[] image = File.ReadAllBytes(Sample("TV100_BLE_0102.bin"));
                // A BLE image is reported by size and CRC-8; for a 4096-byte image with CRC 0x3A
                // the box would hold "4096 bytes CRC 3A".
                Assert.Contains(string.Format("{0} bytes CRC {1:X2}", image.Length, form.CRC8(image)),
                    Ui.Find<TextBox>(form, "tbMcuVer").Text);
            }
        }

        [Fact]
        public void Gb100mglImageWaitsForMupdReady()
        {
            // The MCU sample's bytes are reused under a GB100MGL name, so only the file name and
            // the --model option differ from the TV100 case.
            string path = Image("GB100MGL_MCU_V2.srec", File.ReadAllBytes(Sample("TV100_MCU_V2.srec")));
            using (DeviceStandIn device = new DeviceStandIn("--model GB100MGL"))
            using (MainForm form = Ui.Open())
            {
                Assert.Equal("Success", Ui.Run(form, device.Link, path));
                // For this model the run must pass a device-status check that ends in ready before
                // it succeeds.
                Assert.Contains("Check Device Status | Done | Device status ready", Tasks(form));
            }
        }

        [Theory]
        [InlineData("", "XX200_MCU_V2.srec")]              // file model not the device's
        [InlineData("--model CL10P", "CL10P_MCU_V2.srec")] // device model holding CL10P
        [InlineData("", "TV100_BLE_0999.bin")]             // BLE tag not the file's
        public void ImageNotForDeviceIsRefused(string options, string name)
        {
            // Content is a sample of the matching kind, .bin for BLE names and .srec otherwise, so
            // only the name and options decide the refusal.
            string path = Image(name, File.ReadAllBytes(Sample(name.EndsWith(".bin") ? "TV100_BLE_0102.bin" : "TV100_MCU_V2.srec")));
            using (DeviceStandIn device = new DeviceStandIn(options))
            using (MainForm form = Ui.Open())
            {
                Assert.Equal("Upgrade file not support", Ui.Run(form, device.Link, path));
                // A refused image must be stopped before any data is sent.
                Assert.DoesNotContain(Tasks(form), t => t.StartsWith("Send data"));
            }
        }

        [Fact]
        public void LineWithBadChecksumIsResentThenFails()
        {
            string[] lines = File.ReadAllLines(Sample("TV100_MCU_V2.srec"));
            // Replaces the last two hex digits of the third record, its checksum, with 00; that
            // record is the one reported as Line: 3 below.
            lines[2] = lines[2].Substring(0, lines[2].Length - 2) + "00";
            string path = Image("TV100_MCU_V3.srec", System.Text.Encoding.ASCII.GetBytes(string.Join("\n", lines)));
            using (DeviceStandIn device = new DeviceStandIn())
            using (MainForm form = Ui.Open())
            {
                Assert.Equal("Send Fail", Ui.Run(form, device.Link, path));
                Assert.Contains("Send data | Doing | Line: 3 Resend data 50 times", Tasks(form));
                // The resends' watchdog ends with the run, so it cannot cut the next one short.
                Assert.False(Watchdog(form).Enabled);
            }
        }

        [Fact]
        public void LineRefusedOnceIsResentAndTransferGoesOn()
        {
            using (DeviceStandIn device = new DeviceStandIn("--refuse 2 --delay 0.2"))
            using (MainForm form = Ui.Open())
            {
                Button start = Ui.Start(form, device.Link, Sample("TV100_MCU_V2.srec"));
                // Reaching Line: 4 within 20 s shows the transfer went on past the resend.
                Assert.True(Ui.PumpUntil(() => Tasks(form).Contains("Send data | Doing | Line: 4"), 20));
                // Acked lines stop the resend's watchdog, so a long transfer is not cut short.
                Assert.False(Watchdog(form).Enabled);
                // Start's caption returning to Start marks the end of the run; up to 60 s are
                // allowed.
                Ui.PumpUntil(() => start.Text == "Start", 60);
                Assert.Equal("Success", Ui.Find<Label>(form, "lbInfo").Text);
            }
        }

        [Theory]
        [InlineData("TV100_MCU_V2.srec")]
        [InlineData("TV100_BLE_0102.bin")]
        public void DeviceSilentWhileFlashingEndsRunAsTimeout(string name)
        {
            using (DeviceStandIn device = new DeviceStandIn("--silent-flash"))
            using (MainForm form = Ui.Open())
            {
                Button start = Ui.Start(form, device.Link, Sample(name));
                // Both must hold: the flashing step has begun and its watchdog is armed, so the
                // shortened interval below applies to the flashing wait.
                Assert.True(Ui.PumpUntil(() => Tasks(form).Contains("Upgrading | Doing | Start Upgrade") && Watchdog(form).Enabled, 20));
                // Start stays disabled while the device is flashing and is enabled again once the
                // timeout ends the run.
                Assert.False(start.Enabled);
                // Brings the 30 s deadline forward.
                Watchdog(form).Interval = 100;
                // With a 100 ms interval the timeout fires well within the 5 s allowed.
                Assert.True(Ui.PumpUntil(() => start.Text == "Start", 5));
                Assert.Equal("Timeout", Ui.Find<Label>(form, "lbInfo").Text);
                Assert.True(start.Enabled);
            }
        }

        [Fact]
        public void StopEndsRunAsStopped()
        {
            using (DeviceStandIn device = new DeviceStandIn())
            using (MainForm form = Ui.Open())
            {
                Button start = Ui.Start(form, device.Link, Sample("TV100_MCU_V2.srec"));
                Assert.Equal("Stop", start.Text);
                // Clicking the button while its caption is Stop ends the run at once; the caption
                // is back to Start without pumping messages.
                start.PerformClick();
                Assert.Equal("Start", start.Text);
                // Nothing more is sent once the run has stopped.
                Ui.PumpUntil(() => false, 2);
                Assert.Equal("Stopped", Ui.Find<Label>(form, "lbInfo").Text);
                Assert.DoesNotContain(Tasks(form), t => t.Contains("Send 1 times"));
            }
        }

        [Fact]
        public void MissingFileAndMissingPortAreRefused()
        {
            using (MainForm form = Ui.Open())
            {
                // Both the file and the port are missing and the file message is reported, so the
                // file is checked before the port is opened.
                Assert.Equal("No Such File", Ui.Run(form, "/dev/ttyUSB89", "/nonexistent/TV100_MCU_V2.srec"));
                // A real file with a port path that does not exist gives the port error.
                Assert.Equal("Open UART Failed!", Ui.Run(form, "/dev/ttyUSB89", Sample("TV100_MCU_V2.srec")));
            }
        }

        [Fact]
        public void LogWindowShowsLinesWrittenAndReceived()
        {
            using (DeviceStandIn device = new DeviceStandIn())
            using (MainForm form = Ui.Open())
            {
                // A double-click on the "COM:" label opens the log window.
                typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(Ui.Find<Label>(form, "lbCom"), new object[] { EventArgs.Empty });
                // The log window must be the only LogForm open; the using block disposes it before
                // the main form.
                using (LogForm log = Application.OpenForms.OfType<LogForm>().Single())
                {
                    TextBox text = Ui.Find<TextBox>(log, "tbLog");
                    Button start = Ui.Start(form, device.Link, Sample("TV100_MCU_V2.srec"));
                    // Incoming lines are logged with a tab and "Recv: " in front, so a received OK
                    // shows as "\tRecv: OK".
                    Assert.True(Ui.PumpUntil(() => text.Text.Contains("\tRecv: OK"), 10));
                    start.PerformClick();
                    // After the stop the log must hold the AT+ESLP=0 command as a Write line.
                    Assert.Contains("\tWrite: AT+ESLP=0", text.Text);
                }
            }
        }

        [Fact]
        public void UnplugDuringRunEndsIt()
        {
            using (DeviceStandIn device = new DeviceStandIn())
            using (MainForm form = Ui.Open())
            {
                Button start = Ui.Start(form, device.Link, Sample("TV100_MCU_V2.srec"));
                // Deleting the link first makes the port vanish, as it would when unplugged,
                // before the removal message arrives.
                File.Delete(device.Link);
                // WM_DEVICECHANGE with DBT_DEVICEREMOVECOMPLETE, as Windows sends it.
                Message m = Message.Create(form.Handle, 0x0219, new IntPtr(0x8004), IntPtr.Zero);
                object[] args = { m };
                // WndProc is protected, so it is called by reflection with the message passed in
                // an object array.
                typeof(MainForm).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(form, args);
                Assert.Equal("Device Unplug", Ui.Find<Label>(form, "lbInfo").Text);
                Assert.Equal("Start", start.Text);
            }
        }
    }
}
