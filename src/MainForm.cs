/*
 * Runs a firmware upgrade of a device on a serial port through AT commands, from a WinForms
 * window. StartProcess checks and loads the chosen file, opens the port and sets pStep to
 * STEP_WAKEUP. A .srec file is read as text lines; any other file is read as 256-byte blocks, and
 * fileopenble records which. Serial data arrives on a worker thread in spCom_DataReceived, is cut
 * into sentences by myParser, and is handed through Invoke to ParseOneLine or ParseOneLineBle,
 * which send the next command and advance pStep. sendTimer_Tick drives retries and step timeouts,
 * TimeOUT is a 30 s watchdog, and WndProc handles the port vanishing and returning while the
 * device reboots. All of these share pStep, curLine, the retry counters and the bOk/bMcuv flags,
 * which StopProcess resets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

using WinProtocol.Utils;
using WinProtocol.Protocols;
using WinProtocol.Hardware.Base;
using CalveMex.Utils;

namespace CalveMex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created once with the form and kept across port reopens. spCom_DataReceived writes every
        /// received chunk into it and then drains whole sentences, so a line split across two
        /// serial events is still handled as one sentence.
        /// </summary>
        private MyParser myParser = new MyParser();
        /// <summary>
        /// Optional log window opened by double-clicking the COM label. It is set back to null when
        /// disposed, and the send and receive paths check for null before writing to it.
        /// </summary>
        private LogForm logForm;
        /// <summary>
        /// Text lines of a .srec file, each sent as one AT+MCUBIN=1 command. lines.Length is the
        /// count announced by AT+MCUBIN=0, the progress bar maximum and the number the final
        /// "Updated Line" report is matched against.
        /// </summary>
        private string[] lines;               //读取文件内容解析的行
        /// <summary>
        /// Blocks of a binary file, produced by SplitArray with size 256. Each block is sent
        /// hex-encoded with a CRC8 suffix through AT+BLEBIN=1, and the block count plays the role
        /// that lines.Length plays for .srec files.
        /// </summary>
        private List<byte[]> linesBLE;               //读取文件内容解析的行 for BLE
        private string strMcuv = "";          //Mcu版本号
        /// <summary>
        /// Reason shown when a run fails. Parser branches set it together with STEP_ERROR, and the
        /// next sendTimer tick passes it to StopProcess if it is not empty. StartProcess and both
        /// StopProcess overloads clear it.
        /// </summary>
        private string errStr = "";           //异常原因
        /// <summary>
        /// Firmware identity taken from the AT+CSUB or ATI reply. When the reply contains
        /// "SubEdition" only the text after the first colon is kept. STEP_CHECKFILE compares it
        /// with the file name before any data is sent.
        /// </summary>
        private string fmVer = "";
        /// <summary>
        /// Last version line reported by the device. STEP_CHECKFILE compares its text up to the
        /// first underscore with the file name's model prefix.
        /// </summary>
        private string mcuVer = string.Empty; //BLE版本号

        /// <summary>
        /// True when the loaded file is not a .srec. It selects ParseOneLineBle over ParseOneLine,
        /// BLEBIN and BLUENRG commands over MCUBIN and MCUCMD, and linesBLE over lines. FileLoad
        /// sets it, so it must run before OpenSerialPort binds dataReceived.
        /// </summary>
        private bool fileopenble;         //固件类型判断
        private string project = "";       //工程名
        /// <summary>
        /// Whether the selected port was last seen present. It starts true, DetectComPortUnplug
        /// clears it, and DetectComPortPlugin only reacts to an arrival while it is false, then
        /// sets it again.
        /// </summary>
        private bool PlugIn = true;

        /// <summary>
        /// True while DisposeSerialPort is closing the port. It makes spCom_DataReceived return at
        /// once, makes spCom_SendData refuse writes, and keeps a nested DisposeSerialPort call made
        /// during DoEvents from closing the port twice.
        /// </summary>
        private bool ComDisposing;
        /// <summary>
        /// True while spCom_DataReceived runs on the serial worker thread. DisposeSerialPort waits
        /// for it to drop before it unhooks and closes the port.
        /// </summary>
        private bool ComListening;

        /// <summary>
        /// Signature used to marshal one cleaned sentence from the serial thread to the UI thread
        /// through Invoke.
        /// </summary>
        private delegate void DataReceived(String str);
        /// <summary>
        /// The open port, or null when none is open. OpenSerialPort replaces it and
        /// DisposeSerialPort nulls it.
        /// </summary>
        private ExSerialPort spCom;
        /// <summary>
        /// Bound by OpenSerialPort to the parser that matches fileopenble and cleared by
        /// DisposeSerialPort. Every sentence the device sends goes through it.
        /// </summary>
        private DataReceived dataReceived;
        /// <summary>
        /// Current step of the upgrade. The parsers move it forward on device replies, and
        /// sendTimer_Tick acts on it when a wait runs out. StopProcess puts it back to STEP_INIT.
        /// </summary>
        private ProcessStep pStep;
        /// <summary>
        /// Number of AT+ESLP=0 wake-up commands sent in STEP_WAKEUP. The post-increment test allows
        /// 100 sends; the next tick fails the run.
        /// </summary>
        private int wakeupCnt;
        /// <summary>
        /// Number of times the start announcement has been re-sent in STEP_START. Four re-sends are
        /// allowed before the run stops with "Send timeout".
        /// </summary>
        private int sendCnt;
        /// <summary>
        /// Zero-based index of the next line or block to send. Commands and acks use curLine + 1 as
        /// the one-based line number, and the index only moves forward when a matching ack arrives.
        /// </summary>
        private int curLine;
        /// <summary>
        /// Resends made after "Error" replies, counted over the whole transfer and not per line.
        /// The 51st Error ends the run with "Send Fail".
        /// </summary>
        private int reSendCnt;

        /// <summary>
        /// Set when a version line has been seen. Together with bOk it decides when a version query
        /// is complete, since the version line and the closing OK can come in either order.
        /// </summary>
        private bool bMcuv;
        /// <summary>
        /// Set when the closing OK has been seen. It is paired with bMcuv in STEP_WAIT_READVER and
        /// STEP_CONFIRM, and both flags are cleared when a step moves on.
        /// </summary>
        private bool bOk;
        /// <summary>
        /// Set when a reply in STEP_READSUBEDITIONVER is taken as the firmware identity. Cleared
        /// when an OK comes first and ATI is sent instead.
        /// </summary>
        private bool bSubEdition;
        /// <summary>
        /// Number of AT+MCUCMD=98 status polls sent in STEP_WAIT_STATUS_READY. The limit is 100,
        /// matching the wake-up limit.
        /// </summary>
        private int wsRdyCnt;
        /// <summary>
        /// Builds the designer controls, then hooks Load and FormClosed. Closing the form therefore
        /// always closes the serial port.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
        }
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            DisposeSerialPort();
        }
        /// <summary>
        /// Puts the build version in the title and keeps Start disabled until a file is chosen. It
        /// fills the port and baud lists, and makes a double-click on the COM label open the log
        /// window.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            this.Text = "Torvanor MCU Firmware Upgrade Tool_V" + Program.BuildVer;
            this.ShowMessage("Please check the config", Color.Red);
            this.btnStart.Enabled = false;
            this.UpdateComInfo();
            this.lbCom.DoubleClick +=  new System.EventHandler(this.lbCom_DoubleClick);
        }

        /// <summary>
        /// Runs a WMI query on the class named by hardType, whose enum name is used as the class
        /// name, and reads propKey from each object. It keeps values that contain "COM" and none of
        /// the listed descriptions, and returns the text inside their last parentheses, so "Some
        /// Device (COM5)" gives "COM5". Any exception returns null.
        /// </summary>
        private static string[] MulGetHardwareInfo(HardwareEnum hardType, string propKey)
        {
            List<string> strs = new List<string>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from " + hardType))
                {
                    var hardInfos = searcher.Get();
                    foreach (var hardInfo in hardInfos)
                    {
                        if (hardInfo.Properties[propKey].Value != null)
                        {
                            String str = hardInfo.Properties[propKey].Value.ToString();

                            // The descriptions listed here are left out of the result. Because
                            // GetATPortNames removes the returned names from the port list, the
                            // ports behind these descriptions are the ones that stay selectable.
                            if (str.Contains("COM")
                                && !str.Contains("Prolific USB-to-Serial Comm Port")
                                && !str.Contains("USB Port")
                                && !str.Contains("USB Modem Port")
                                && !str.Contains("ASR Modem Device")
                                && !str.Contains("Quectel Download Port")
                                && !str.Contains("Marvell Serial Port")
                                && !str.Contains("ASR Serial Port")
                                && !str.Contains("Torvanor Serial Port")
                                && !str.Contains("Torvanor Modem Device")
                                && !str.Contains("USB-SERIAL CH340"))
                            {
                                int ix1 = str.LastIndexOf('(');
                                int ix2 = str.LastIndexOf(')');
                                // A value without both parentheses adds nothing.
                                if (ix1 != -1 && ix2 != -1)
                                {
                                    strs.Add(str.Substring(ix1 + 1, ix2 - ix1 - 1));
                                }
                            }
                        }
                    }
                    searcher.Dispose();
                }

                return strs.ToArray();
            }
            catch
            {
                // Returning null tells GetATPortNames to skip filtering and return every port.
                return null;
            }
            finally
            {
                strs = null;
            }
        }
        /// <summary>
        /// Starts from a copy of AllPorts and removes each name that MulGetHardwareInfo returned,
        /// except COM1. For example, ports {COM1, COM3, COM7} with a WMI result of {COM1, COM3}
        /// give {COM1, COM7}. A null or empty WMI result returns AllPorts itself.
        /// </summary>
        public static string[] GetATPortNames(string[] AllPorts)
        {
            List<string> list = new List<string>();

            string[] BPStr = MulGetHardwareInfo(HardwareEnum.Win32_PnPEntity, "Name");
            foreach (string sPort in AllPorts)
            {
                list.Add(sPort);
            }
            if (BPStr == null || BPStr.Length == 0)
            {
                return AllPorts;
            }
            foreach (string str in BPStr)
            {
                foreach (string str2 in AllPorts)
                {
                    // Exact, case-sensitive comparison, so "COM3" does not remove "COM30".
                    if ((str == str2) && (str2 != "COM1"))
                    {
                        list.Remove(str2);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Replaces the drop-down contents and selects the first entry if there is one, so
        /// StartProcess reads a selected port.
        /// </summary>
        private void UpdateComList(string[] items)
        {
            cbComList.Items.Clear();

            foreach (string item in items)
            {
                cbComList.Items.Add(item);
            }
            if (cbComList.Items.Count > 0)
            {
                cbComList.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Closes any open port before rebuilding the lists, because a new list can drop the port
        /// in use. Baud index 1 is the second designer entry, 115200.
        /// </summary>
        private void UpdateComInfo()
        {
            DisposeSerialPort();

            // 端口列表
            string[] portNames = SerialPort.GetPortNames();

            // 筛选AT端口
            string[] atPortNames = GetATPortNames(portNames);

            // When filtering leaves no ports, the combo keeps whatever items it already had
            // instead of being cleared.
            if (atPortNames.Length > 0)
            {
                UpdateComList(atPortNames);
                cbComList.SelectedIndex = 0;
            }

            // 波特率默认
            cbBaudrate.SelectedIndex = 1; // 115200
        }

        /// <summary>
        /// Only records the path and enables Start. The file is read later, in StartProcess through
        /// FileLoad, so the file can change between choosing it and starting.
        /// </summary>
        private void btnLoadImage_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // The dialog offers .srec, .gbl and .bin files. Only .srec takes the text path in
            // FileLoad; the other two are handled as binary blocks.
            ofd.Filter = "MCU升级文件|*.srec;*.gbl;*.bin";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.tbFilePath.Text = ofd.FileName;
                this.btnStart.Enabled = true;
                this.ShowMessage("Please click Start", Color.Red);
            }
        }

        /// <summary>
        /// Guards StartProcess against a path that no longer exists, showing the reason in the
        /// status label.
        /// </summary>
        private bool FileCheck()
        {
            if (!File.Exists(this.tbFilePath.Text))
            {
                ShowMessage("No Such File", Color.Red);

                return false;
            }

            return true;
        }

        /// <summary>
        /// GetExtension includes the dot and the test is case-sensitive, so "a.srec" takes the text
        /// path and "a.SREC" takes the binary path. Each path fills lines or linesBLE and sets
        /// fileopenble. StartProcess, OpenSerialPort and both parsers depend on these values.
        /// </summary>
        private bool FileLoad()
        {
            try
            {
                if(System.IO.Path.GetExtension(this.tbFilePath.Text).Contains(".srec"))
                {
                    this.ShowMessage("Begin", Color.Red);
                    this.AddProcessInfo("Load Firmware", "Doing", "Begin to read file");
                    lines = File.ReadAllLines(this.tbFilePath.Text);
                    this.AddProcessInfo("Load Firmware", "Done", String.Format("Total {0} lines", lines.Length));
                    fileopenble = false;
                }
                else
                {
                    this.ShowMessage("Begin", Color.Red);
                    this.AddProcessInfo("Load Firmware", "Doing", "Begin to read file");
                    byte[] bfile = File.ReadAllBytes(this.tbFilePath.Text);
                    // A 600-byte file gives blocks of 256, 256 and 88 bytes, so the log shows
                    // "Total 3 lines".
                    linesBLE = SplitArray<byte>(bfile, 256);
                    this.AddProcessInfo("Load Firmware", "Done", String.Format("Total {0} lines", linesBLE.Count));
                    fileopenble = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any read error is logged and reported, and returning false makes StartProcess
                // stop before the port is opened.
                Console.WriteLine(ex.ToString());
                this.ShowMessage("Read File Failed!", Color.Red);
                this.AddProcessInfo("Load Firmware", "Error", "Read File Failed");
                return false;

            }
        }

        /// <summary>
        /// Always closes the previous port first, then opens the named one at 8 data bits, no
        /// parity and one stop bit. NewLine "\r\n" makes every WriteLine end its AT command with CR
        /// LF. The port and baud combos stay disabled while the port is open; DisposeSerialPort
        /// enables them again. It returns false on an empty name, a zero baud rate or any open
        /// failure.
        /// </summary>
        private bool OpenSerialPort(string portName, int baudRate)
        {
            DisposeSerialPort();

            // StartProcess passes Convert.ToString of the selected item, which is "" when nothing
            // is selected, so a missing port ends here.
            if ((portName == "" || baudRate == 0))
            {
                return false;
            }
            cbComList.Enabled = false;
            cbBaudrate.Enabled = false;

            spCom = new ExSerialPort(portName, baudRate, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            spCom.Encoding = Encoding.ASCII;
            spCom.NewLine = "\r\n";
            spCom.RtsEnable = true;
            spCom.DtrEnable = true;
            spCom.DiscardNull = true;
            spCom.DataReceived += spCom_DataReceived;
            //绑定数据
            if(fileopenble)
            {
                this.dataReceived = delegate(String str)
                {
                    ParseOneLineBle(str);
                };
            }
            else
            {
                this.dataReceived = delegate(String str)
                {
                    ParseOneLine(str);
                };
            }
            try
            {
                spCom.Open();
                if (!spCom.IsOpen)
                {
                    // Closing the port also re-enables the combos and clears dataReceived, as with
                    // any failed open.
                    DisposeSerialPort();
                    return false;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                DisposeSerialPort();
                Console.WriteLine(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Sets ComDisposing so new serial events return early, then waits for a running handler to
        /// finish. DoEvents keeps the UI thread pumping during the wait, because the handler blocks
        /// in Invoke until the UI thread runs the parser; a plain blocking wait would never end.
        /// Events are unhooked before Close, and buffers are only discarded while the port is open.
        /// </summary>
        private void DisposeSerialPort()
        {
            if (spCom != null && !ComDisposing)
            {
                ComDisposing = true;
                while (ComListening)
                {
                    Application.DoEvents();
                }

                try
                {
                    if (spCom != null)
                    {
                        spCom.DataReceived -= spCom_DataReceived;

                        if (spCom.IsOpen)
                        {
                            spCom.DiscardInBuffer(); //清空接收数据缓存区
                            spCom.DiscardOutBuffer(); //清空发送数据缓存区
                        }
                        spCom.Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                finally
                {
                    // Runs even when Close throws, so the next OpenSerialPort always starts from a
                    // null port and a cleared flag.
                    spCom = null;
                    ComDisposing = false;
                }
            }

            // Runs on every call, even without a port, so the combos are enabled again and stale
            // parser bindings are dropped.
            cbComList.Enabled = true;
            cbBaudrate.Enabled = true;
            dataReceived = null;
        }

        /// <summary>
        /// Writes one AT command followed by "\r\n" and logs it with a timestamp. It returns false
        /// when there is no open port, the string is empty, a close is in progress or the write
        /// throws. Callers turn false into STEP_ERROR or a stop.
        /// </summary>
        private bool spCom_SendData(string str)
        {
            if (spCom == null || (str == "") || (!spCom.IsOpen) || ComDisposing)
            {
                return false;
            }
            try
            {
                spCom.WriteLine(str);

                string strLog = string.Format("{0}\tWrite: {1}", DateTime.Now, str);
                Console.WriteLine(strLog);
                if (this.logForm != null)
                {
                    this.logForm.ShowLog(strLog + "\r\n");
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// True when com is missing from the current port names. The comparison is exact, so "COM3"
        /// does not count as present because of "COM30".
        /// </summary>
        private bool isComDisconnect(string com)
        {
            string[] portList = System.IO.Ports.SerialPort.GetPortNames();

            foreach (string port in portList)
            {
                if(port == com)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the SerialPort worker thread. Only character events are read. Each complete
        /// sentence is stripped of CR, LF and surrounding spaces, and lines containing "SENSOR ID"
        /// or "BAT_CTRL_ON:" are dropped. The rest are passed one by one to the UI-thread parser.
        /// ComListening stays true until every sentence from this chunk has been parsed.
        /// </summary>
        private void spCom_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (ComDisposing) return;

            ComListening = true;

            try
            {
                string dataRecv = "";

                // Events of type Eof leave dataRecv empty, and nothing is parsed.
                if (e.EventType == System.IO.Ports.SerialData.Chars)
                {
                    try
                    {
                        dataRecv = spCom.ReadExisting();
                        myParser.Write(dataRecv);

                        Sentence sentence = null;
                        while ((sentence = myParser.NextSentence()) != null)
                        {
                            string sn = sentence.ToString();
                            sn = sn.Replace("\r", "");
                            sn = sn.Replace("\n", "");
                            sn = sn.Trim();
                            Console.WriteLine(sn);

                            if (!sn.Contains("SENSOR ID") && !sn.Contains("BAT_CTRL_ON:"))
                            {
                                // Invoke is synchronous, so the parser has finished with this
                                // sentence before the next one is taken. An exception thrown by
                                // the parser comes back here and is logged by the inner catch.
                                Invoke(dataReceived, sn);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            finally
            {
                ComListening = false;
                GC.Collect();
            }

        }

        /// <summary>
        /// State machine for .srec files, run on the UI thread once per received sentence. A
        /// sentence is only tested against the branch of the current pStep, and text that matches
        /// nothing is ignored. The path runs wake, echo on, optional status wait, version,
        /// sub-edition, file check, announce, line transfer, flashing, reboot, confirm and finish.
        /// Waits that have no case in sendTimer_Tick end the run through its default branch when
        /// the timer fires.
        /// </summary>
        private void ParseOneLine(string dataRecv)
        {
            dataRecv = dataRecv.Trim();

            string strLog = string.Format("{0}\tRecv: {1}", DateTime.Now, dataRecv);
            Console.WriteLine(strLog);
            if (this.logForm != null)
            {
                this.logForm.ShowLog(strLog + "\r\n");
            }

            string atStr1;
            switch (pStep)
            {
                case ProcessStep.STEP_WAKEUP:
                    // The first OK is the answer to the AT+ESLP=0 that sendTimer_Tick repeats in
                    // this step, so the device is awake. ATE1 turns on command echo, which
                    // STEP_READVER relies on when it waits for the echoed command line.
                    if (dataRecv.StartsWith("OK"))
                    {
                        pStep = ProcessStep.STEP_WAIT_WAKEUP;
                        this.AddProcessInfo("Wake up device", "Done", "Wake up success");

                        atStr1 = "ATE1";
                        if (spCom_SendData(atStr1))
                        {
                            // Stop followed by Start restarts the countdown at the 1000 ms set by
                            // StartProcess. sendTimer_Tick has no case for STEP_WAIT_WAKEUP, so if
                            // no OK arrives within that time the default branch stops the run.
                            sendTimer.Stop();
                            sendTimer.Start();
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    break;
                case ProcessStep.STEP_WAIT_WAKEUP:
                    if (dataRecv.Contains("OK"))
                    {
                        this.AddProcessInfo("Wake up device", "Done", "Wake up success");

						        //显示软件版本
						        string str = System.IO.Path.GetFileName(this.tbFilePath.Text);
                        string atStr = "AT+MCUCMD=1";
                        string strDesc = "MCU Version";
						
						// A file name containing this fixed tag sends the run to status polling.
						// No command is sent here; the timer keeps running, and each
						// STEP_WAIT_STATUS_READY tick sends AT+MCUCMD=98 until "MUPD READY"
						// arrives.
						if(str.Contains("GB100MGL"))
						{
							pStep = ProcessStep.STEP_WAIT_STATUS_READY;
						}	
						else
						{
							//退出睡眠无需等待
							pStep = ProcessStep.STEP_READVER;
						
							// Other files skip the status wait and ask for the version at once.
							// STEP_READVER then waits for the command's echo.
							if (spCom_SendData(atStr))
							{
								sendTimer.Stop();

								this.AddProcessInfo(strDesc, "Doing", "Read Version");
								sendTimer.Start();

							}
							else
							{
								pStep = ProcessStep.STEP_ERROR;
							} 						
						}
                    }
                    break;
				case ProcessStep.STEP_WAIT_STATUS_READY:
					// "MUPD READY" ends the polling that sendTimer_Tick does in this step, and the
					// version query begins exactly as it does for other files.
					if(dataRecv.Contains("MUPD READY"))
					{
						pStep = ProcessStep.STEP_READVER;
						this.AddProcessInfo("Check Device Status", "Done", "Device status ready");	

												
						//显示软件版本
						string atStr = "AT+MCUCMD=1";
						if (spCom_SendData(atStr))
						{
							sendTimer.Stop();

							this.AddProcessInfo("MCU Version", "Doing", "Read Version");
							sendTimer.Start();

						}
						else
						{
							pStep = ProcessStep.STEP_ERROR;
						}

					}

					break;	
                case ProcessStep.STEP_READVER:
                    // With echo on, the device first repeats the command. The version reply is
                    // only looked for after that echo, and the version box is cleared so an old
                    // version is not shown.
                    if (dataRecv.StartsWith("AT+MCUCMD=1"))
                    {
                        pStep = ProcessStep.STEP_WAIT_READVER;

                        tbMcuVer.Text = "";
                    }
                    break;

                case ProcessStep.STEP_WAIT_READVER:
				    // A version line is recognised by any of these four markers. It is stored in
				    // the box and in mcuVer, and bMcuv records that it arrived, so the OK that
				    // follows can move on.
				    if((dataRecv.IndexOf("Mcuv") >= 0) || (dataRecv.IndexOf("Mcub") >= 0) || (dataRecv.IndexOf("MCUR") >= 0) || (dataRecv.IndexOf("McuR") >= 0) )

                    {
                        this.AddProcessInfo("MCU Version", "Done", dataRecv);

                        this.tbMcuVer.Text = dataRecv;
                        mcuVer = tbMcuVer.Text.Trim(); // +MCUCMD=1:062316_H01A03R05_UBI_GL520M_01.40.00.003_00
                        bMcuv = true;
                    }
                    else if (dataRecv.StartsWith("OK"))
                    {
                        // Both branches move to STEP_READSUBEDITIONVER with AT+CSUB and clear both
                        // flags. They differ only in how long the timer waits: 200 ms after a
                        // version was seen, 2000 ms without one. There is no tick case for the
                        // next step, so that wait is the time the AT+CSUB reply has to arrive.
                        bOk = true;
                        if(bOk && bMcuv )
                        {
                            bOk = false;
						    bMcuv = false;
                            pStep = ProcessStep.STEP_READSUBEDITIONVER;
                            atStr1 = "AT+CSUB";//读取版本号
                            this.AddProcessInfo("Firmware Version", "Doing", "");
                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();
                                sendTimer.Interval = 200;
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }
                        else
                        {  
                            bOk = false;
                            bMcuv = false;
                            pStep = ProcessStep.STEP_READSUBEDITIONVER;
                            atStr1 = "AT+CSUB";//读取版本号
                            this.AddProcessInfo("Firmware Version", "Doing", "");
                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();
                                sendTimer.Interval = 2000;
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }                           
                        }
                        
                    }
                    break;
                case ProcessStep.STEP_READSUBEDITIONVER:
                    // A version line arriving late, after AT+CSUB was sent, still updates the
                    // stored version.
                    if ((dataRecv.IndexOf("Mcuv") >= 0) || (dataRecv.IndexOf("Mcub") >= 0) || (dataRecv.IndexOf("MCUR") >= 0) || (dataRecv.IndexOf("McuR") >= 0))
                    {
                        this.AddProcessInfo("MCU Version", "Done", dataRecv);
                        this.tbMcuVer.Text = dataRecv; 
                        mcuVer = tbMcuVer.Text.Trim();
                    }
                    else if (dataRecv.IndexOf("R", StringComparison.OrdinalIgnoreCase) >= 0)//判断此固件是否是定制版本，防止部分模块出现空格字符串中含"R"
                    {
                        bSubEdition = true;
                        this.AddProcessInfo("Firmware Version", "Done", dataRecv);
						if(dataRecv.IndexOf("SubEdition", StringComparison.OrdinalIgnoreCase) >= 0)
						{
                        	fmVer = dataRecv.Split(':')[1];
						}
						else 
						{
							fmVer = dataRecv;
						}
						
                        pStep = ProcessStep.STEP_CHECKFILE;
					}
                    else if (dataRecv.StartsWith("OK"))
                    {
                        atStr1 = "ATI";//读取版本号
                        bSubEdition = false;
                        if (spCom_SendData(atStr1))
                        {
                            sendTimer.Stop();
                            sendTimer.Interval = 200;
                            sendTimer.Start();
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    break;
                // Acts on the OK that closes the identity reply. By then fmVer and mcuVer both
                // hold what the device reported.
                case ProcessStep.STEP_CHECKFILE:
                    if (dataRecv.StartsWith("OK"))
                    {
                        string fileName = System.IO.Path.GetFileName(this.tbFilePath.Text);
                        // The model is the file name up to its first underscore, so
                        // "ABC123_V1.srec" gives "ABC123". str2 is the version line up to its
                        // first underscore. With the sample noted where mcuVer is set, that is
                        // "+MCUCMD=1:062316", so str2 only equals str when the file name begins
                        // with that whole field.
                        string str = fileName.Split('_')[0].Trim();
                        string str2 = mcuVer.Split('_')[0].Trim();
                        // An empty identity, or one containing "CL10P", is rejected here, before
                        // the wider acceptance test below. That test accepts anything containing
                        // "CL10", which "CL10P" also contains.
                        if (fmVer.Length <= 0 || fmVer.Contains("CL10P"))
                        {
                            pStep = ProcessStep.STEP_ERROR;
                            errStr = "Upgrade file not support";
                            break;
                        }
                        // The file is accepted when fmVer contains the file's model prefix, when
                        // the version prefix equals it, or when one of several fixed identifier
                        // pairings written out here holds. The final group reads as (underscore
                        // tag in the firmware with a matching file prefix) or a fixed firmware
                        // identifier on its own.
                        if (fmVer.Contains(str) || fmVer.Contains("GV300CEU") || fmVer.Contains("CL10") 
                            || str2.Equals(str) || ((fmVer.IndexOf("GL530", StringComparison.OrdinalIgnoreCase) >= 0 || fmVer.IndexOf("TRA-520", StringComparison.OrdinalIgnoreCase) >= 0)
                                && (str.IndexOf("GL520", StringComparison.OrdinalIgnoreCase) >= 0)) || ((fmVer.IndexOf("_UBI", StringComparison.OrdinalIgnoreCase) >= 0 && str.IndexOf("GL50B", StringComparison.OrdinalIgnoreCase) >= 0)
                            || (fmVer.IndexOf("GL300W", StringComparison.OrdinalIgnoreCase) >= 0)))
                        {
                            pStep = ProcessStep.STEP_START;
                            // Announces the line count and moves to STEP_START. The 200 ms ticks
                            // in that step re-send this announcement up to four times while
                            // waiting for "Ready OK".
                            atStr1 = String.Format("AT+MCUBIN=0,{0}", lines.Length);
                            if (spCom_SendData(atStr1))
                            {
                                ShowMessage("Send firmware to device", Color.Red);

                                sendTimer.Stop();
                                sendTimer.Interval = 200;

                                this.AddProcessInfo("Notice to begin", "Doing", String.Format("Data:{0}", lines.Length));
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                            errStr = "Upgrade file not support";
                        }
                    }
                    break;
                case ProcessStep.STEP_START:
                    // "Ready OK" starts the transfer. curLine is 0 here after StartProcess, so the
                    // first command is "AT+MCUBIN=1,1," followed by the first .srec line. The 3000
                    // ms interval becomes the ack timeout for every line, because later restarts
                    // do not change it.
                    if (dataRecv.IndexOf("Ready OK", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        this.AddProcessInfo("Notice to begin", "Done", dataRecv);
                        pStep = ProcessStep.STEP_SENDING;

                        //发送数据
                        if (curLine < lines.Length)
                        {
                            atStr1 = String.Format("AT+MCUBIN=1,{0},{1}", curLine + 1, lines[curLine]);
                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();
                                sendTimer.Interval = 3000;
                                this.AddProcessInfo("Send data", "Doing", String.Format("Line: {0}", curLine + 1));
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }
                    }
                    else if (dataRecv.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // An ERROR reply to the announcement means the device rejects AT+MCUBIN,
                        // so the run fails with that reason.
                        pStep = ProcessStep.STEP_ERROR;
                        errStr = "AT+MCUBIN Not Support";
                    }
                    break;
                case ProcessStep.STEP_SENDING:
                    {
                        // The ack expected for the line just sent. With curLine 4 the fifth line
                        // is outstanding, so the expected text is "+MCUBIN:Line5 OK", matched as a
                        // case-insensitive substring.
                        string sCompareLine = String.Format("+MCUBIN:Line{0} OK", curLine + 1);
                        if (dataRecv.IndexOf(sCompareLine, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            curLine++;
                            //send next data
                            if (curLine < lines.Length)
                            {
                                atStr1 = String.Format("AT+MCUBIN=1,{0},{1}", curLine + 1, lines[curLine]);
                                if (spCom_SendData(atStr1))
                                {
                                    sendTimer.Stop();
                                    this.AddProcessInfo("Send data", "Doing", String.Format("Line: {0}", curLine + 1));
                                    // The bar counts acked lines against a maximum of
                                    // lines.Length, so after the last ack it reaches that maximum.
                                    pbProcess.Value = curLine;

                                    sendTimer.Start();
                                    // Any acked line cancels the 30 s watchdog started by a resend.
                                    TimeOUT.Stop();
                                }
                                else
                                {
                                    pStep = ProcessStep.STEP_ERROR;
                                    errStr = "Send Fail";
                                }
                                break;
                            }
                            else
                            {
                                // Every line is acked, so nothing is sent. The timer restarts its
                                // 3000 ms so the STEP_SENDING tick stops the run if "Download OK"
                                // does not follow.
                                sendTimer.Stop();
                                sendTimer.Start();
                            }
                        }
                        else if (dataRecv.IndexOf("Download OK", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            this.AddProcessInfo("Send data", "Done", dataRecv);

                            pStep = ProcessStep.STEP_UPGRADE;

                            btnStart.Enabled = false;

                            atStr1 = "AT+MCUBIN=2";
                            if (spCom_SendData(atStr1))
                            {
                                ShowMessage("Upgrading", Color.Red);

                                // sendTimer is left stopped in STEP_UPGRADE. sendTimer_Tick has no
                                // case for this step, so a tick here would end the run through the
                                // default branch. Flashing is guarded by TimeOUT, started here and
                                // restarted by each progress report.
                                sendTimer.Stop();
                                TimeOUT.Stop();
                                TimeOUT.Interval = 30000;
                                TimeOUT.Start();
                                this.AddProcessInfo("Upgrading", "Doing", "Start Upgrade");
                                pbProcess.Value = 0;

                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                                errStr = "Send Fail";
                            }
                        }
                        else if (dataRecv.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // An Error after every line was acked has no line left to resend, so
                            // it is ignored.
                            if (curLine >= lines.Length)
                            {
                                break;
                            }
                            atStr1 = String.Format("AT+MCUBIN=1,{0},{1}", curLine + 1, lines[curLine]);
                            // The count is checked before sending. Once 50 resends have been used,
                            // the send is skipped and the run fails. The resend also starts the 30
                            // s watchdog, which the next acked line cancels.
                            if ((reSendCnt < 50) && spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();

                                string strResend = String.Format("Resend data {0} times", ++reSendCnt);
                                this.AddProcessInfo("Send data", "Doing", String.Format("Line: {0} {1}", curLine + 1, strResend));
                                pbProcess.Value = curLine;

                                sendTimer.Start();
                                TimeOUT.Stop();
                                TimeOUT.Interval = 30000;
                                TimeOUT.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                                errStr = "Send Fail";
                            }
                        }
                        else if (dataRecv.IndexOf("Failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            errStr = "Upgrade file error!";
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    break;
                case ProcessStep.STEP_UPGRADE:
                    {
                        // The last progress report, "Updated Line" with the line count, only marks
                        // the row done. It does not restart the watchdog, and the step stays in
                        // STEP_UPGRADE until "Update OK".
                        string sCompareLine = String.Format("+MCUBIN:Updated Line{0}", lines.Length);
                        if ((dataRecv.IndexOf(sCompareLine, StringComparison.OrdinalIgnoreCase) >= 0) &&
                            (dataRecv.IndexOf("OK", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            this.AddProcessInfo("Upgrading", "Done", dataRecv);
                            //Over
                            break;
                        }
                        else if (dataRecv.IndexOf("+MCUBIN:Update OK", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Flashing is complete. The 1000 ms tick in STEP_REBOOT reopens the
                            // port and queries the version, and the 30 s watchdog bounds the whole
                            // reboot and confirmation. Start is enabled again while its text still
                            // reads "Stop".
                            pStep = ProcessStep.STEP_REBOOT;
                            this.btnStart.Enabled = true;
                            sendTimer.Stop();
                            sendTimer.Interval = 1000;
                            sendTimer.Start();

                            TimeOUT.Stop();
                            TimeOUT.Interval = 30000;
                            TimeOUT.Start();
                        }
                        else if (dataRecv.IndexOf("+MCUBIN:Updated Line", StringComparison.OrdinalIgnoreCase) >= 0 &&
                        (dataRecv.IndexOf("OK", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            this.AddProcessInfo("Upgrading", "Doing", dataRecv);
                            // The first 20 characters are exactly "+MCUBIN:Updated Line".
                            // "+MCUBIN:Updated Line37 OK" becomes "37 OK", so words[0] is "37" and
                            // the bar shows 37. A value the bar cannot take is logged by the
                            // catch.
                            dataRecv = dataRecv.Remove(0, 20);
                            string[] words = dataRecv.Split(' ');
                            TimeOUT.Stop();
                            TimeOUT.Interval = 30000;
                            TimeOUT.Start();

                            try
                            {
                                pbProcess.Value = int.Parse(words[0]);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        else if (dataRecv.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            dataRecv.IndexOf("+MCUBIN:Update Failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // The 500 ms tick in STEP_ERROR ends the run and shows "Upgrade Fail".
                            errStr = "Upgrade Fail";
                            pStep = ProcessStep.STEP_ERROR;

                            sendTimer.Stop();
                            sendTimer.Interval = 500;
                            sendTimer.Start();
                        }
                    }
                    break;
                // Any sentence that arrives before the reboot tick moves the run straight to
                // STEP_CONFIRM. The 500 ms tick there then reopens the port and sends the version
                // query.
                case ProcessStep.STEP_REBOOT:
                    sendTimer.Stop();
                    sendTimer.Interval = 500;
                    pStep = ProcessStep.STEP_CONFIRM;
                    sendTimer.Start();

                    break;
                case ProcessStep.STEP_CONFIRM:
                    // The version line and the closing OK may come in either order. Whichever
                    // arrives second moves the run to STEP_RDY. The version line alone already
                    // stops the watchdog and marks the upgrade successful.
                    if ((dataRecv.IndexOf("Mcuv") >= 0) || (dataRecv.IndexOf("Mcub") >= 0) || (dataRecv.IndexOf("MCUR") >= 0) || (dataRecv.IndexOf("McuR") >= 0))
                    {
                        this.AddProcessInfo("Upgraded", "Done", "Upgrade successful");
                        TimeOUT.Stop();
                        bMcuv = true;
                        this.tbMcuVer.Text = dataRecv;

                        if (bMcuv && bOk)
                        {
                            bMcuv = false;
                            bOk = false;
                            pStep = ProcessStep.STEP_RDY;

                        }
                    }

                    else if (dataRecv.StartsWith("OK"))
                    {
                        bOk = true;
                        if (bMcuv && bOk)
                        {
                            bMcuv = false;
                            bOk = false;
                            this.AddProcessInfo("Upgraded", "Done", "Upgrade successful");
                            pStep = ProcessStep.STEP_RDY;

                        }
                    }
                    else if(!bOk && dataRecv.IndexOf("RDY", StringComparison.OrdinalIgnoreCase) >=0)
                    {
                        sendTimer.Stop();
                        sendTimer.Interval = 2000;
                        this.AddProcessInfo("Wait for boot", "Done", "Boot up");
                        sendTimer.Start(); 
                        break;
                    }
                    break;
                // Any sentence received here sends the final command and moves to STEP_OVER. The
                // STEP_RDY tick does the same, so whichever comes first finishes the run. The
                // following STEP_OVER tick reports success.
                case ProcessStep.STEP_RDY:
                    {
                        atStr1 = "AT+MCUCMD=14"; //等待模块关机充电灯闪        
                        spCom_SendData(atStr1);
                        pStep = ProcessStep.STEP_OVER;
                        break;
                   }

                case ProcessStep.STEP_OVER:
			        // do nothing...
			        break;

                // Steps with no case here, such as STEP_INIT and STEP_ERROR, become STEP_ERROR.
                // The next tick then stops the run.
                default:
                    pStep = ProcessStep.STEP_ERROR;
                    break;

            }
        }	
        /// <summary>
        /// Same state machine as ParseOneLine, used for binary files. Versions come from AT+BLUENRG
        /// with "ble"-style markers, and the file name is checked against the version. Data goes
        /// through AT+BLEBIN as hex blocks with a CRC8 suffix, and flashing progress comes as
        /// "Transmitted" lines. The timer handling and the bOk/bMcuv pairing match the .srec path.
        /// </summary>
        private void ParseOneLineBle(string dataRecv)
        {
            dataRecv = dataRecv.Trim();

            string strLog = string.Format("{0}\tRecv: {1}", DateTime.Now, dataRecv);
            Console.WriteLine(strLog);
            if (this.logForm != null)
            {
                this.logForm.ShowLog(strLog + "\r\n");
            }

            string atStr1;
            switch (pStep)
            {
                case ProcessStep.STEP_WAKEUP:
                    if (dataRecv.StartsWith("OK"))
                    {
                        pStep = ProcessStep.STEP_WAIT_WAKEUP;
                        this.AddProcessInfo("Wake up device", "Done", "Wake up success");

                        atStr1 = "ATE1";
                        if (spCom_SendData(atStr1))
                        {
                            sendTimer.Stop();
                            sendTimer.Start();
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    break;
                case ProcessStep.STEP_WAIT_WAKEUP:
                    if (dataRecv.Contains("OK"))
                    {
                        this.AddProcessInfo("Wake up device", "Done", "Wake up success");

					    //显示软件版本
					    string str = System.IO.Path.GetFileName(this.tbFilePath.Text);
                        string atStr = "AT+BLUENRG=1";
                        string strDesc = "BLE Version";
						if(str.Contains("GB100MGL"))
						{
							pStep = ProcessStep.STEP_WAIT_STATUS_READY;
						}
						else
						{
						
							//退出睡眠无需等待
							if (spCom_SendData(atStr))
							{
								// Sends AT+BLUENRG=1 and blocks the UI thread for a second whether
								// or not the send worked. Sentences arriving meanwhile wait in
								// Invoke. The run continues to AT+BLUENRG=16 even if this first
								// send fails.
								Thread.Sleep(1000);
							}
							pStep = ProcessStep.STEP_READVER;						
							//显示BLE版本
							atStr = "AT+BLUENRG=16";
							strDesc = "BLE Version";
						
							if (spCom_SendData(atStr))
							{
								sendTimer.Stop();

								this.AddProcessInfo(strDesc, "Doing", "Read Version");
								sendTimer.Start();

							}
							else
							{
								pStep = ProcessStep.STEP_ERROR;
							}	
						}
                    }
                    break;
				case ProcessStep.STEP_WAIT_STATUS_READY:
					if(dataRecv.Contains("MUPD READY"))
					{
						pStep = ProcessStep.STEP_READVER;
						this.AddProcessInfo("Check Device Status", "Done", "Device status ready");	

						//显示BLE版本
						string atStr = "AT+BLUENRG=16";
						string strDesc = "BLE Version";
						
						if (spCom_SendData(atStr))
						{
							sendTimer.Stop();

							this.AddProcessInfo(strDesc, "Doing", "Read Version");
							sendTimer.Start();

						}
						else
						{
							pStep = ProcessStep.STEP_ERROR;
						}
					}							
					break;

                case ProcessStep.STEP_READVER:
                    // Waits for the echo of the version command before looking for the reply, as
                    // in the .srec path.
                    if (dataRecv.StartsWith("AT+BLUENRG=16"))
                    {
                        pStep = ProcessStep.STEP_WAIT_READVER;

                        tbMcuVer.Text = "";
                    }
                    break;

                case ProcessStep.STEP_WAIT_READVER:
                    // Any of four spellings marks the version line. It is stored as mcuVer and
                    // bMcuv is set for the following OK.
                    if ((dataRecv.IndexOf("ble") >= 0) || (dataRecv.IndexOf("BLE") >= 0) || (dataRecv.IndexOf("BLe") >= 0) || (dataRecv.IndexOf("Ble") >= 0))
                    {
                        this.AddProcessInfo("BLE Version", "Done", dataRecv);

                        this.tbMcuVer.Text = dataRecv;

                        mcuVer = tbMcuVer.Text.Trim(); // +MCUCMD=1:062316_H01A03R05_UBI_GL520M_01.40.00.003_00
                        bMcuv = true;

                        string str = System.IO.Path.GetFileName(this.tbFilePath.Text);
                        // Four characters from the file name, starting eight from the end, must
                        // appear in the version line. For "X_ABCD1234.bin" that is "1234", the
                        // last four characters before ".bin". A mismatch fails the run before any
                        // data is sent.
                        if(!dataRecv.Contains(str.Substring(str.Length-8,4)))
                        {
                            pStep = ProcessStep.STEP_ERROR;
                            errStr = "Upgrade file not support";
                            break;
                        }				
                    }
                    else if (dataRecv.StartsWith("OK"))
                    {
                        bOk = true;
                        if (bOk && bMcuv)
                        {
                            bOk = false;
                            bMcuv = false;
                            pStep = ProcessStep.STEP_READSUBEDITIONVER;
                            atStr1 = "AT+CSUB";//读取版本号
                            this.AddProcessInfo("Firmware Version", "Doing", "");
                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();
                                sendTimer.Interval = 200;
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }
                        else
                        {
                            bOk = false;
                            bMcuv = false;
                            pStep = ProcessStep.STEP_READSUBEDITIONVER;
                            atStr1 = "AT+CSUB";//读取版本号
                            this.AddProcessInfo("Firmware Version", "Doing", "");
                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();
                                sendTimer.Interval = 2000;
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }

                    }
                    break;
                case ProcessStep.STEP_READSUBEDITIONVER:
                    // A late version line still updates the box. This check accepts five
                    // spellings, one more than STEP_WAIT_READVER.
                    if ((dataRecv.IndexOf("ble") >= 0) || (dataRecv.IndexOf("BLE") >= 0) || (dataRecv.IndexOf("BlE") >= 0) || (dataRecv.IndexOf("BLe") >= 0) || (dataRecv.IndexOf("Ble") >= 0))
                    {
                        this.AddProcessInfo("VERSION:", "Done", dataRecv);
                        this.tbMcuVer.Text = dataRecv;
                        mcuVer = tbMcuVer.Text.Trim();
                    }
                    else if (dataRecv.IndexOf("R", StringComparison.OrdinalIgnoreCase) >= 0)//判断此固件是否是定制版本，防止部分模块出现空格字符串中含"R"
                    {
                        bSubEdition = true;
                        this.AddProcessInfo("Firmware Version", "Done", dataRecv);
						if(dataRecv.IndexOf("SubEdition", StringComparison.OrdinalIgnoreCase) >= 0)
						{
                        	fmVer = dataRecv.Split(':')[1];
						}
						else 
						{
							fmVer = dataRecv;
						}
						
                        pStep = ProcessStep.STEP_CHECKFILE;
					} 					
                    else if (dataRecv.StartsWith("OK"))
                    {
                        atStr1 = "ATI";//读取版本号
                        bSubEdition = false;
                        if (spCom_SendData(atStr1))
                        {
                            sendTimer.Stop();
                            sendTimer.Interval = 200;
                            sendTimer.Start();
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    break;
                case ProcessStep.STEP_CHECKFILE:
                    // Same check as the .srec path, on the identity and the file's model prefix.
                    // The acceptance condition below adds more fixed identifiers, and its
                    // underscore-tag pairing also needs one more identifier in fmVer.
                    if (dataRecv.StartsWith("OK"))
                    {
                        string fileName = System.IO.Path.GetFileName(this.tbFilePath.Text);
                        string str = fileName.Split('_')[0].Trim();
                        string str2 = mcuVer.Split('_')[0].Trim(); 
                        // As in the .srec path, an empty identity or "CL10P" is rejected before
                        // the broader "CL10" match.
                        if (fmVer.Length <= 0 || fmVer.Contains("CL10P"))
                        {
                            pStep = ProcessStep.STEP_ERROR;
                            errStr = "Upgrade file not support";
                            break;
                        }
                        if ( fmVer.Contains(str) || fmVer.Contains("GV300CEU") || fmVer.Contains("GV310LAU") || fmVer.Contains("GV350CEU") || fmVer.Contains("CL10")
                            || str2.Equals(str) || ((fmVer.IndexOf("GL530", StringComparison.OrdinalIgnoreCase) >= 0 || fmVer.IndexOf("TRA-520", StringComparison.OrdinalIgnoreCase) >= 0)
                                && (str.IndexOf("GL520", StringComparison.OrdinalIgnoreCase) >= 0))
						   	|| ((fmVer.IndexOf("GL50R", StringComparison.OrdinalIgnoreCase) >= 0 && fmVer.IndexOf("_UBI", StringComparison.OrdinalIgnoreCase) >= 0
                                                                                                      && str.IndexOf("GL50B", StringComparison.OrdinalIgnoreCase) >= 0) || 
							   	(fmVer.IndexOf("GL300W", StringComparison.OrdinalIgnoreCase) >= 0)))
                        {
                            pStep = ProcessStep.STEP_START;
                            // The announced count is the number of blocks, for example 3 for a
                            // 600-byte file.
                            atStr1 = String.Format("AT+BLEBIN=0,{0}", linesBLE.Count);
                            if (spCom_SendData(atStr1))
                            {
                                ShowMessage("Send firmware to device", Color.Red);

                                sendTimer.Stop();
                                sendTimer.Interval = 200;

                                this.AddProcessInfo("Notice to begin", "Doing", String.Format("Data:{0}", linesBLE.Count));
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                            errStr = "Upgrade file not support";
                        }
                    }
                    break;
                case ProcessStep.STEP_START:
                    // Same "Ready OK" start as the .srec path, and the 3000 ms interval again
                    // becomes the per-block ack timeout.
                    if (dataRecv.IndexOf("Ready OK", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        this.AddProcessInfo("Notice to begin", "Done", dataRecv);
                        pStep = ProcessStep.STEP_SENDING;

                        //发送数据
                        if (curLine < linesBLE.Count)
                        {
                            // Payload is every byte of the block as two uppercase hex digits,
                            // followed by its CRC8 as two more digits. Block {0x01, 0x02} gives
                            // "0102" followed by the CRC, making "01021B". A full 256-byte block
                            // becomes 514 characters.
                            StringBuilder loaddata = new StringBuilder();
                            for (int i = 0; i < linesBLE[curLine].Length; i++)
                            {
                                loaddata.Append(linesBLE[curLine][i].ToString("X2"));
                            }
                            loaddata.Append(CRC8(linesBLE[curLine]).ToString("X2"));
                            atStr1 = String.Format("AT+BLEBIN=1,{0},{1}",curLine + 1, loaddata); 

                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();
                                sendTimer.Interval = 3000;
                                this.AddProcessInfo("Send data", "Doing", String.Format("Line: {0}", curLine + 1));
                                sendTimer.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                            }
                        }
                    }
                    else if (dataRecv.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // An ERROR reply to the announcement means the device rejects AT+BLEBIN.
                        pStep = ProcessStep.STEP_ERROR;
                        errStr = "AT+BLEBIN Not Support";
                    }
                    break;
                case ProcessStep.STEP_SENDING:
                    {
                        // Expected ack for the outstanding block, such as "+BLEBIN:Line1 OK" while
                        // curLine is 0.
                        string sCompareLine = String.Format("+BLEBIN:Line{0} OK", curLine + 1);
                        if (dataRecv.IndexOf(sCompareLine, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            curLine++;

                            //send next data
                            if (curLine < linesBLE.Count)
                            {
                                StringBuilder loaddata = new StringBuilder();
                                for (int i = 0; i < linesBLE[curLine].Length; i++)
                                {
                                    loaddata.Append(linesBLE[curLine][i].ToString("X2"));
                                }
                                loaddata.Append(CRC8(linesBLE[curLine]).ToString("X2"));
                                atStr1 = String.Format("AT+BLEBIN=1,{0},{1}", curLine + 1, loaddata);

                                // Pauses 100 ms before each following block, on the UI thread, so
                                // incoming sentences wait in Invoke for that time.
                                Thread.Sleep(100);

                                if (spCom_SendData(atStr1))
                                {
                                    sendTimer.Stop();
                                    this.AddProcessInfo("Send data", "Doing", String.Format("Line: {0}", curLine + 1));
                                    pbProcess.Value = curLine;
                                    sendTimer.Start();
                                    TimeOUT.Stop(); 
                                }
                                else
                                {
                                    pStep = ProcessStep.STEP_ERROR;
                                    errStr = "Send Fail";
                                }
                                break;
                            }
                            else
                            {
                                // After the last block's ack only "Download OK" is expected,
                                // within the restarted 3000 ms.
                                sendTimer.Stop();
                                sendTimer.Start();
                            }
                        }
                        else if (dataRecv.IndexOf("Download OK", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            this.AddProcessInfo("Send data", "Done", dataRecv);

                            pStep = ProcessStep.STEP_UPGRADE;

                            btnStart.Enabled = false;

                            atStr1 = "AT+BLEBIN=2";
                            if (spCom_SendData(atStr1))
                            {
                                ShowMessage("Upgrading", Color.Red);

                                sendTimer.Stop();
                                TimeOUT.Stop();
                                TimeOUT.Interval = 30000;
                                TimeOUT.Start();
                                this.AddProcessInfo("Upgrading", "Doing", "Start Upgrade");
                                pbProcess.Value = 0;

                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                                errStr = "Send Fail";
                            }
                        }
                        else if (dataRecv.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // An Error after every block was acked is ignored.
                            if (curLine >= linesBLE.Count)
                            {
                                break;
                            }
                            StringBuilder loaddata = new StringBuilder();
                            for (int i = 0; i < linesBLE[curLine].Length; i++)
                            {
                                loaddata.Append(linesBLE[curLine][i].ToString("X2"));
                            }
                            loaddata.Append(CRC8(linesBLE[curLine]).ToString("X2"));
                            atStr1 = String.Format("AT+BLEBIN=1,{0},{1}", curLine + 1, loaddata);
                            // Rebuilds the same payload for the outstanding block. It shares the
                            // 50-resend limit over the whole transfer and arms the 30 s watchdog
                            // as in the .srec path.
                            if ((reSendCnt < 50) && spCom_SendData(atStr1))
                            {
                                sendTimer.Stop();

                                string strResend = String.Format("Resend data {0} times", ++reSendCnt);
                                this.AddProcessInfo("Send data", "Doing", String.Format("Line: {0} {1}", curLine + 1, strResend));
                                pbProcess.Value = curLine;

                                sendTimer.Start();
                                TimeOUT.Stop();
                                TimeOUT.Interval = 30000;
                                TimeOUT.Start();
                            }
                            else
                            {
                                pStep = ProcessStep.STEP_ERROR;
                                errStr = "Send Fail";
                            }
                        }
                        else if (dataRecv.IndexOf("Failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            errStr = "Upgrade file error!";
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    break;
                case ProcessStep.STEP_UPGRADE:
                    {
                        // The final report names the block count. As in the .srec path it only
                        // marks the row done and leaves the step unchanged.
                        string sCompareLine = String.Format("+BLEBIN:Updated Line{0}", linesBLE.Count);
                        if ((dataRecv.IndexOf(sCompareLine, StringComparison.OrdinalIgnoreCase) >= 0) &&
                            (dataRecv.IndexOf("OK", StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            this.AddProcessInfo("Upgrading", "Done", dataRecv);
                            //Over
                            break;
                        }

                        else if (dataRecv.IndexOf("+BLEBIN:Update OK", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Flashing is complete. The reboot tick and the 30 s watchdog take
                            // over, as in the .srec path.
                            pStep = ProcessStep.STEP_REBOOT;
                            this.btnStart.Enabled = true;
                            sendTimer.Stop();
                            sendTimer.Interval = 1000;
                            sendTimer.Start();

                            TimeOUT.Stop();
                            TimeOUT.Interval = 30000;
                            TimeOUT.Start();
                        }

                        else if(dataRecv.IndexOf("Transmitted") >= 0)
                        {
                            this.AddProcessInfo("Upgrading", "Doing", dataRecv);
						    string[] words = dataRecv.Split(',');
						    string sentCount = System.Text.RegularExpressions.Regex.Replace(words[0], "[^0-9]+", "");
						    string totalCount = System.Text.RegularExpressions.Regex.Replace(words[1], "[^0-9]+", "");
						    // Integer percentage of the first number over the second. Fields whose
						    // digits are 45 and 120 give 45 * 100 / 120 = 37. The bar value
						    // assigned below is that share of pbProcess.Maximum, which StartProcess
						    // set to the block count. The catch absorbs values out of range.
						    int percent = int.Parse(sentCount) * 100 / int.Parse(totalCount);
						    TimeOUT.Stop();
						    TimeOUT.Interval = 30000;
						    TimeOUT.Start();
						    try
						    {
							    pbProcess.Value = percent * pbProcess.Maximum / 100;
						    }
						    catch (Exception ex)
						    {
							    Console.WriteLine(ex.ToString());
						    }
							break;
                        }
                        else if (dataRecv.IndexOf("Error", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            dataRecv.IndexOf("+BLEBIN:Update Failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // The 500 ms tick in STEP_ERROR ends the run and shows "Upgrade Fail".
                            errStr = "Upgrade Fail";
                            pStep = ProcessStep.STEP_ERROR;

                            sendTimer.Stop();
                            sendTimer.Interval = 500;
                            sendTimer.Start();
                        }
                    }
                    break;
                // Any sentence before the reboot tick moves the run to STEP_CONFIRM with a 500 ms
                // tick.
                case ProcessStep.STEP_REBOOT:
                    sendTimer.Stop();
                    sendTimer.Interval = 500;
                    pStep = ProcessStep.STEP_CONFIRM;
                    sendTimer.Start();

                    break;
                case ProcessStep.STEP_CONFIRM:
                    // Confirmation uses its own set of four spellings. As in the .srec path, the
                    // version line and the OK together move the run to STEP_RDY.
                    if (dataRecv.IndexOf("BLE")>=0 || dataRecv.IndexOf("Ble")>=0 || dataRecv.IndexOf("blE")>=0 || dataRecv.IndexOf("BLe")>=0)
                    {
                        this.AddProcessInfo("Upgraded", "Done", "Upgrade successful");
                        TimeOUT.Stop();
                        bMcuv = true;
                        this.tbMcuVer.Text = dataRecv;

                        if (bMcuv && bOk)
                        {
                            bMcuv = false;
                            bOk = false;
                            pStep = ProcessStep.STEP_RDY;

                        }
                    }
                    else if (dataRecv.StartsWith("OK"))
                    {
                        bOk = true;
                        if (bMcuv && bOk)
                        {
                            bMcuv = false;
                            bOk = false;
                            this.AddProcessInfo("Upgraded", "Done", "Upgrade successful");
                            pStep = ProcessStep.STEP_RDY;

                        }
                    }
                    else if (!bOk && dataRecv.IndexOf("RDY", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        sendTimer.Stop();
                        sendTimer.Interval = 2000;
                        this.AddProcessInfo("Wait for boot", "Done", "Boot up");
                        sendTimer.Start(); 
                        break;
                    }
                    break;
                // The final command is the same MCUCMD one as in the .srec path. Sending it moves
                // to STEP_OVER for the success tick.
                case ProcessStep.STEP_RDY:
                    {
                        atStr1 = "AT+MCUCMD=14"; //等待模块关机充电灯闪        
                        spCom_SendData(atStr1);
                        pStep = ProcessStep.STEP_OVER;
                        break;
                   }

                case ProcessStep.STEP_OVER:
			        // do nothing...
			        break;

                // Steps without a case become STEP_ERROR, which the next tick turns into a stop.
                default:
                    pStep = ProcessStep.STEP_ERROR;
                    break;

            }
        }


		
		
		/// <summary>
		/// Picks the parser by fileopenble. This is the same choice OpenSerialPort stores in
		/// dataReceived.
		/// </summary>
		private void ParseRecvData(string dataRecv)
		{
            if (fileopenble)
            {
                this.ParseOneLineBle(dataRecv);
            }
            else
            {
                this.ParseOneLine(dataRecv);
            }

		}
        /// <summary>
        /// One button does both jobs, chosen by its text. StartProcess changes the text to "Stop"
        /// only after the port opens, and both StopProcess overloads set it back to "Start".
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (this.btnStart.Text == "Start")
            {
                StartProcess();
            }
            else
            {
                StopProcess(false);
            }
        }

        /// <summary>
        /// Order matters: the file is checked and loaded first, because the progress maximum and
        /// the parser binding in OpenSerialPort depend on lines, linesBLE and fileopenble. After
        /// the port opens, counters and errStr are reset and pStep becomes STEP_WAKEUP. A 1000 ms
        /// timer is started whose ticks send AT+ESLP=0 until the first OK.
        /// </summary>
        private void StartProcess()
        {
            //文件确认
            if (!FileCheck())
            {
                return;
            }
            // Clearing the list here also makes the first AddProcessInfo of the run add a new row
            // instead of updating the last row of a previous run.
            lvProcessInfo.Items.Clear();
            //文件打开
            //文件内容解析并加载到内存
            if (!FileLoad())
            {
                return;
            }

            if(fileopenble)
            {
                pbProcess.Maximum = linesBLE.Count;
                pbProcess.Value = 0;
            }
            else
            {
                pbProcess.Maximum = lines.Length;
                pbProcess.Value = 0;
            }
            

            // Convert.ToString gives "" when no port is selected, which OpenSerialPort rejects.
            // The baud text comes from a fixed list, so int.Parse reads 9600 or 115200.
            if (OpenSerialPort(Convert.ToString(cbComList.SelectedItem), int.Parse(cbBaudrate.SelectedItem.ToString())))
            {
                //wake up the device
                pStep = ProcessStep.STEP_WAKEUP;

                this.AddProcessInfo("Wake up device", "Doing", "Begin");

                wakeupCnt = 0;
                sendCnt = 0;
                reSendCnt = 0;
                errStr = "";
                curLine = 0;
                wsRdyCnt = 0;
                // The designer creates sendTimer, so this only rebuilds it if it has been set to
                // null.
                if (sendTimer == null)
                {
                    sendTimer = new System.Windows.Forms.Timer();
                    this.sendTimer.Tick += new System.EventHandler(this.sendTimer_Tick);
                }
                sendTimer.Stop();
                sendTimer.Interval = 1000;
                sendTimer.Start();

            }
            else
            {
                ShowMessage("Open UART Failed!", Color.Red);
                return;

            }

            this.btnStart.Text = "Stop";


        }

        /// <summary>
        /// Ends a run: closes the port, stops the watchdog, zeroes the counters and returns to
        /// STEP_INIT. Success shows "Success" in green and anything else "Stopped" in red. The tick
        /// handler has already stopped sendTimer when it calls this.
        /// </summary>
        private void StopProcess(bool over)
        {
            DisposeSerialPort();
            TimeOUT.Stop();

            wakeupCnt = 0;
            sendCnt = 0;
            reSendCnt = 0;
            curLine = 0;
            wsRdyCnt = 0;
            pStep = ProcessStep.STEP_INIT;
            errStr = "";
            
            if (over)
            {
                this.ShowMessage("Success", Color.Green);
            }
            else
            {
                this.ShowMessage("Stopped", Color.Red);
            }
            this.btnStart.Text = "Start";
            this.btnStart.Enabled = true;
        }
        /// <summary>
        /// Same reset as the other overload, plus stopping sendTimer with its interval set to 500.
        /// The given text is shown in green on success and in red otherwise. Timer ticks, the
        /// watchdog and the unplug handler use it to report why a run ended.
        /// </summary>
        private void StopProcess(bool over,string str)
        {
            DisposeSerialPort();
            TimeOUT.Stop();

            wakeupCnt = 0;
            sendCnt = 0;
            reSendCnt = 0;
            wsRdyCnt = 0;
            if (sendTimer != null)
            {
                sendTimer.Stop();
                sendTimer.Interval = 500;
            }
            pStep = ProcessStep.STEP_INIT;
            curLine = 0;
            errStr = "";
            if (over)
            {
                this.ShowMessage(str, Color.Green);
            }
            else
            {
                this.ShowMessage(str, Color.Red);
            }
            this.btnStart.Text = "Start";
            this.btnStart.Enabled = true;
        }

        /// <summary>
        /// Stops the timer first. Each case restarts it only when another tick is wanted, so a case
        /// that does not restart it ends the timing for that step. Steps with no case here time out
        /// through the default branch.
        /// </summary>
        private void sendTimer_Tick(object sender, EventArgs e)
        {
            sendTimer.Stop();

            switch (pStep)
            {
                case ProcessStep.STEP_WAKEUP:
                    // Post-increment lets counts 0 through 99 send, which is 100 wake-up attempts
                    // at the 1000 ms interval set by StartProcess, about 100 s. The 101st tick
                    // ends the run with "Wakeup fail".
                    if (wakeupCnt++ < 100)
                    {
                        string atStr1 = "AT+ESLP=0";//防止睡眠退不出来
                        if (spCom_SendData(atStr1))
                        {
                            this.AddProcessInfo("Wake up device", "Doing", String.Format("Send {0} times", wakeupCnt));
                            sendTimer.Start();
                        }
                        else
                        {
                            StopProcess(false, "Wakeup fail");
                        }
                    }
                    else
                    {
                        StopProcess(false, "Wakeup fail");
                    }
                    break;

				case ProcessStep.STEP_WAIT_STATUS_READY:
					{
						string atStr = "AT+MCUCMD=98";

						// Polls with AT+MCUCMD=98 at the inherited 1000 ms interval, 100 times at
						// most, until the parser sees "MUPD READY" and leaves this step.
						if (wsRdyCnt++ < 100)
						{
							if (spCom_SendData(atStr))
							{
								this.AddProcessInfo("Check Device Status", "Doing", String.Format("Send {0} times", wsRdyCnt));
								sendTimer.Start();
							}
							else
							{
								StopProcess(false, "Send timeout");
							}		
						}
						else
						{
							StopProcess(false, "Send timeout");
						}			
						break;
					}
                case ProcessStep.STEP_START:
                    {
                        //send wait
                        string atStr1 = "";
                        // The announcement is rebuilt from fileopenble so the resend matches the
                        // one the parser sent first.
                        if (fileopenble)
                        {
                            atStr1 = String.Format("AT+BLEBIN=0,{0}", linesBLE.Count);
                        }
                        else
                        {
                            atStr1 = String.Format("AT+MCUBIN=0,{0}", lines.Length);
                        }
                        // Counts 0 through 3 allow four resends at 200 ms. The fifth tick without
                        // "Ready OK" ends the run, about a second after the first announcement.
                        if (sendCnt++ < 4)
                        {
                            if (spCom_SendData(atStr1))
                            {
                                sendTimer.Start();
                            }
                            else
                            {
                                StopProcess(false, "Send timeout");
                            }
                        }
                        else
                        {
                            StopProcess(false, "Send timeout");
                        }
                        break;
                    }
                // Reached when no ack or "Download OK" came within the 3000 ms set when the
                // transfer started.
                case ProcessStep.STEP_SENDING:
                    StopProcess(false, "Send timeout");
                    break;

                // The common exit for parser failures: the reason in errStr is shown if one was
                // set.
                case ProcessStep.STEP_ERROR:
                    if (errStr.Length > 0) 
					{
                        StopProcess(false, errStr);
					}
                    else 
					{
                        StopProcess(false);
					}
                    break;

                   
                // Fires 1000 ms after the update finished, while the device reboots. It moves to
                // STEP_CONFIRM and reopens the port with the same settings, since OpenSerialPort
                // first closes the old one. It sends the version query for the current file type,
                // then ticks again after 200 ms.
                case ProcessStep.STEP_REBOOT:
                    pStep = ProcessStep.STEP_CONFIRM;
                    if (OpenSerialPort(cbComList.SelectedItem.ToString(), int.Parse(cbBaudrate.SelectedItem.ToString())))
                    {
                        string atStr = "";
                        if (fileopenble)
						{
                            atStr ="AT+BLUENRG=17";
                        }
                        else
						{
                            atStr = "AT+MCUCMD=1";
                        }
                        sendTimer.Stop();
                        if (spCom_SendData(atStr))
                        {
                            this.AddProcessInfo("Upgraded", "Doing", "Upgrade");
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    else
                    {
                        pStep = ProcessStep.STEP_ERROR;
                        errStr = "Reopen UART Error";
                    }
                    sendTimer.Interval = 200;
                    sendTimer.Start();

                    break;
                // Runs every 1000 ms while confirmation is pending. It reopens the port and sends
                // the version query again each time, until the parser reaches STEP_RDY or the 30 s
                // watchdog set at "Update OK" ends the run.
                case ProcessStep.STEP_CONFIRM:
                    //查询版本号
                    sendTimer.Stop();
                    //open 
                    if (OpenSerialPort(cbComList.SelectedItem.ToString(), int.Parse(cbBaudrate.SelectedItem.ToString())))
                    {
                        sendTimer.Stop();
                        string atStr = "";
                        if (fileopenble)
						{
                            atStr = "AT+BLUENRG=17";
                        }
						else
						{
                            atStr = "AT+MCUCMD=1";
                        }
						
                        if (spCom_SendData(atStr))
                        {
                            this.AddProcessInfo("Upgraded", "Doing", "Upgrade");
                        }
                        else
                        {
                            pStep = ProcessStep.STEP_ERROR;
                        }
                    }
                    else
                    {
                        pStep = ProcessStep.STEP_ERROR;
                        errStr = "Reopen UART Error";
                    }

                    sendTimer.Interval = 1000;
                    sendTimer.Start();

                    break;
                // Sends the final command if the parser has not already done so, then the
                // STEP_OVER tick 500 ms later reports success.
                case ProcessStep.STEP_RDY:
                    {
                        sendTimer.Stop();
                        string atStr = "AT+MCUCMD=14"; //等待模块关机充电灯闪        
                        spCom_SendData(atStr);
                        pStep = ProcessStep.STEP_OVER;
                        sendTimer.Interval = 500;
                        sendTimer.Start();
                        break;
                   }

                // The only place a run ends with the green "Success" message.
                case ProcessStep.STEP_OVER:
                    StopProcess(true);
                    break;

                // Covers STEP_INIT and every waiting step with no case of its own, such as
                // STEP_WAIT_WAKEUP, STEP_READVER, STEP_READSUBEDITIONVER and STEP_CHECKFILE. A
                // reply that does not arrive within the current interval ends the run as
                // "Stopped".
                default:
                    StopProcess(false);
                    break;


            }
        }

        protected override void WndProc(ref Message m)
        {
            int data = m.Msg;
            // WM_DEVICECHANGE: DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE
            if (data == 0x0219 && m.WParam.ToInt32() == 0x8000)
            {
                // Arrival of a device. Only the selected port matters, and only while PlugIn is
                // false.
                DetectComPortPlugin();
            }
            else if (data == 0x0219 && m.WParam.ToInt32() == 0x8004)
            {
                DetectComPortUnplug();
            }
            // Every message, device change or not, still goes to the base window procedure.
            base.WndProc(ref m);
        }

        /// <summary>
        /// When the selected port shows up again after an unplug, PlugIn is set true. During
        /// STEP_REBOOT the port is closed and the run jumps to STEP_CONFIRM with a 2000 ms tick,
        /// giving the port time to become ready before the reopen. With no port selected, ToString
        /// on null throws and the catch ignores the event.
        /// </summary>
        private void DetectComPortPlugin()
        {
            try
            {
                string[] al = System.IO.Ports.SerialPort.GetPortNames();
                bool bCurrentPortPlugIn = false; // We need to check if the current port is there again
                foreach (String s in al)
                {
                    if (s.Contains(cbComList.SelectedItem.ToString()))
                    {
                        if (!PlugIn)
                        {
                            bCurrentPortPlugIn = true;
                            break;
                        }
                    }
                }
                Console.WriteLine("bCurrentPortPlugIn {0}, pStep {1}", bCurrentPortPlugIn, pStep);
                if (bCurrentPortPlugIn)
                {
                    PlugIn = true;
                    if (pStep == ProcessStep.STEP_REBOOT)
					{
                        DisposeSerialPort();
                        sendTimer.Stop();
                        pStep = ProcessStep.STEP_CONFIRM;
                        sendTimer.Interval = 2000;
                        sendTimer.Start();
					}
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Treats the selected port as gone when it is missing from the port names, or when PlugIn
        /// is already false. It then clears PlugIn and ends the run with "Device Unplug", unless
        /// the step is one where the port is expected to disappear for the reboot, or the run has
        /// already ended. This also happens in STEP_INIT, where only the message changes.
        /// </summary>
        private void DetectComPortUnplug()
        {
            try
            {
                string[] al = System.IO.Ports.SerialPort.GetPortNames();
                bool bCurrentPortUnplugged = true; // We need to check if the current port is still there
                foreach (String s in al)
                {
                    if (s.Contains(cbComList.SelectedItem.ToString()))
                    {
                        // With PlugIn already false, a present port does not clear the flag, so
                        // the port still counts as unplugged until DetectComPortPlugin sets PlugIn
                        // again.
                        if (PlugIn)
                        {
                            bCurrentPortUnplugged = false;
                            break;
                        }
                    }
                }
                if (bCurrentPortUnplugged)
                {
                    PlugIn = false;
                    Console.WriteLine(pStep);
                    if (pStep != ProcessStep.STEP_REBOOT && pStep != ProcessStep.STEP_OVER && pStep != ProcessStep.STEP_ERROR && pStep != ProcessStep.STEP_CONFIRM)
                    {
                        StopProcess(false, "Device Unplug");
                    }
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The large status label under the version box. Both StopProcess overloads and the parsers
        /// use it for the outcome.
        /// </summary>
        private void ShowMessage(string msg, Color color)
        {
            this.lbInfo.Text = msg;
            this.lbInfo.ForeColor = color;
        }

        /// <summary>
        /// Consecutive calls with the same task update the last row instead of adding one. Each
        /// "Send data" call therefore rewrites one row, for example "Line: 5" and then "Line: 6",
        /// while a new task name starts a new row. SubItems[0] is the row's own text.
        /// </summary>
        private void AddProcessInfo(string task, string status, string process)
        {
            if (lvProcessInfo.Items.Count > 0)
            {
                ListViewItem last = lvProcessInfo.Items[lvProcessInfo.Items.Count - 1];
                if (last.Text != task)
                {
                    ListViewItem info = new ListViewItem(task);
                    info.SubItems.Add(status);
                    info.SubItems.Add(process);
                    lvProcessInfo.Items.Add(info);
                }
                else
                {
                    last.SubItems[0].Text = task;
                    last.SubItems[1].Text = status;
                    last.SubItems[2].Text = process;
                }
            }
            else
            {
                ListViewItem info = new ListViewItem(task);
                info.SubItems.Add(status);
                info.SubItems.Add(process);
                lvProcessInfo.Items.Add(info);

            }
        }

        /// <summary>
        /// Only one log window exists at a time. Its Disposed handler clears the field, so a later
        /// double-click opens a new one.
        /// </summary>
        private void lbCom_DoubleClick(object sender, EventArgs e)
        {
            if (this.logForm == null)
            {
                this.logForm = new LogForm();
                this.logForm.Show();
                this.logForm.Disposed += new System.EventHandler(this.logForm_Disposed);
            }
        }

        private void logForm_Disposed(object sender, EventArgs e)
        {
            this.logForm = null;

        }
        /// <summary>
        /// The 30 s watchdog. It is armed by a resend, by the start of flashing, by each flashing
        /// progress report and by "Update OK". It is cancelled by an acked line, by the confirming
        /// version line or by StopProcess. If it fires, the run ends with "Timeout".
        /// </summary>
        private void TimeOUT_Tick(object sender, EventArgs e)
        {

        TimeOUT.Stop(); 
        
        StopProcess(false, "Timeout");

        }
        /// <summary>
        /// Returns data.Length / size full chunks followed by one shorter chunk for any remainder.
        /// With size 256, 600 bytes give 256, 256 and 88, while 512 bytes give exactly two chunks.
        /// An empty array gives an empty list. Each chunk is a new array, copied with Array.Copy.
        /// </summary>
        private static List<T[]> SplitArray<T>(T[] data, Int32 size)
        {
            List<T[]> list = new List<T[]>();
            for (int i = 0; i < data.Length / size; i++)
            {
                T[] subData = new T[size];
                Array.Copy(data, i * size, subData, 0, size);
                list.Add(subData);
            }
            if (data.Length % size != 0)
            {
                T[] subData = new T[data.Length % size];
                Array.Copy(data, data.Length - data.Length % size, subData, 0, data.Length % size);
                list.Add(subData);
            }
            return list;
        }
		/// <summary>
		/// CRC-8 with polynomial 0x07, processed most significant bit first, starting from 0 and
		/// with no final XOR. Byte 0x01 gives 0x07, and {0x01, 0x02} gives 0x1B. An empty buffer
		/// returns 0. The shift on a byte drops the carried-out top bit before the XOR.
		/// </summary>
		public byte CRC8(byte[] buffer)
        {
            byte poly = 0x07; //g(x)=x^8+x^2+x+1

            byte CRC = 0;

            for (int i = 0; i < buffer.Length; i++)
            {
                CRC ^= buffer[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 0x80) == 0x80) //首位为1
                    {
                        CRC <<= 1;
                        CRC ^= poly;
                    }
                    else
                    {
                        CRC <<= 1;
                    }
                }
            }
            return CRC;

        }

    }



}
