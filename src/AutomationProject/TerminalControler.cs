/*
 * Drives a device over one serial line and checks its text output for automated tests. A
 * background thread polls the port and hands each received line to port_DataReceived, which
 * records it in shared static fields: the latest line, a per-test log, a per-command capture, a
 * queue of pulse-count lines and a reboot flag. The async helpers write commands, then poll those
 * fields until an expected substring appears or a timeout passes. Each helper runs its loop in
 * Task.Run, races it against Task.Delay, and sets a timeOut flag so the loop stops at its next
 * check. Captured text is parsed into liters, policy dictionaries and valve indications, which are
 * compared with thresholds drawn from DataBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using NUnit.Framework;

namespace AutomationProject
{
    static class TerminalControler
    {
        /// <summary>
        /// The one port behind every read and write in the class: 38400 baud, no parity, 8 data
        /// bits, one stop bit.
        /// </summary>
        private static SerialPort port = new SerialPort("COM4", 38400, Parity.None, 8, StopBits.One);

        /// <summary>
        /// Holds only the most recently read line. searchForWord polls this field, so a word is
        /// found only while it sits in the newest line; each new line replaces it.
        /// </summary>
        private static string currentData = "";
        /// <summary>
        /// Lines read while saveForCommand is true, appended as read with no separator added.
        /// sendCommandAndSaveResult empties it at the start of each capture.
        /// </summary>
        private static string commandLog = "";
        /// <summary>
        /// Capture switch for commandLog. It is set and cleared only by sendCommandAndSaveResult.
        /// </summary>
        private static bool saveForCommand = false;
        /// <summary>
        /// Set by startTerminalThread and used by killTerminalThread. It stays null until
        /// startTerminalThread has run.
        /// </summary>
        private static System.Threading.Thread terminal_thread;

        /// <summary>
        /// Gates appending to testCaseLog. startTestLog turns it on and stopTestLog turns it off.
        /// </summary>
        private static bool testCaseBool = false;
   
        /// <summary>
        /// Every line received since startTestLog, concatenated. logCheck and logFreeCheck search
        /// it by substring, so text from any earlier line of the same test still counts.
        /// </summary>
        public static string testCaseLog="";

        /// <summary>
        /// The last line that contained the pulse-count marker, written by port_DataReceived.
        /// </summary>
        public static string pulseCount;

        /// <summary>
        /// Latches true when any received line contains "Reboot". Within this class only
        /// initForTestSuite resets it.
        /// </summary>
        public static bool resetInTerminal = false;
        /// <summary>
        /// Pulse-count lines in arrival order, constructed with 3. getLitersInBuffers turns them
        /// into numbers, and the consumption checks compare neighbouring entries, so the order from
        /// oldest to newest matters.
        /// </summary>
        static LimitedQueue<string> buffersQueue = new LimitedQueue<string>(3);
        
        /// <summary>
        /// Body of the reader thread. It reopens the port and keeps reading while the port stays
        /// open. If Open throws UnauthorizedAccessException, a message box is shown, the loop
        /// condition is false and the thread ends. Other exceptions from Open are not caught.
        /// </summary>
        public static void SerialPortProgram()
        {
            // Closing first means a repeated call starts from a fresh Open rather than an already
            // open port.
            if (port.IsOpen)
            {
                port.Close();
            }
            try
            {
                port.Open();
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show("make sure port is existing and closed on other platforms");
            }
            
            // Mono's SerialPort never raises DataReceived: this thread hands on each received line
            while (port.IsOpen)
            {
                // The filter swallows an exception only when the port has been closed in the
                // meantime, for example by closePort. The loop condition then ends the thread. An
                // exception raised while the port is still open is not caught and ends the thread.
                try
                {
                    // Polls every 10 ms. When bytes are waiting, the handler is called with null
                    // event args, which it never reads.
                    if (port.BytesToRead > 0)
                        port_DataReceived(port, null);
                    else
                        System.Threading.Thread.Sleep(10);
                }
                catch (Exception) when (!port.IsOpen)
                {
                }
            }
        }
        /// <summary>
        /// Once the port is closed, the reader loop in SerialPortProgram exits at its next check.
        /// </summary>
        public static void closePort()
        {
            if (port.IsOpen)
            {
                port.Close();
            }
        }

        /// <summary>
        /// Reads one whole line and fans it out: to the console, to Report.logOut, to currentData,
        /// to the test log and command capture when their switches are on, to the pulse-count
        /// queue, and to the reboot flag. currentData is set before the other fields, so pollers of
        /// the latest line see it at once.
        /// </summary>
        private static void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            // ReadLine blocks until a full line arrives, so BytesToRead > 0 in the loop only tells
            // that a line has started.
            string indata = sp.ReadLine();
            Console.WriteLine(indata);
            Report.logOut.WriteLine(indata);
            currentData = indata;
            if(testCaseBool)
            {
                testCaseLog += indata;
            }
            if(saveForCommand)
            {
                commandLog += indata;
            }
            
            // These lines are the only input for the liter-based checks:
            // checkThresholdConsumption, consumptionUp, BufferIsZero and consumptionResets.
            if(indata.Contains("GLOBAL EVENT pulse count"))
            {
                pulseCount = indata;
                buffersQueue.Enqueue(indata);//add buffer to queue
            }
            if(indata.Contains("Reboot"))
            {
                resetInTerminal = true;
            }
        }
        /// <summary>
        /// Brings the terminal into a usable state in three steps, returning false at the first
        /// step that fails. First it waits up to 5 minutes for "GPRSM" in the latest line. Then it
        /// sends "psw developer", expecting "PSW_DEVELOPER" within 3 minutes. Last it sends "log 2
        /// 1 1", expecting "GPRSM" within 3 minutes.
        /// </summary>
        public static async Task<Boolean> setTerminal()
        {
            Task<bool> search = searchForWord("GPRSM", (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
            bool terWork = await search;
            if(!terWork)
            {
                return false;
            }
            // sendCommand skips its own password prefix because this command already contains "psw
            // developer", so the password goes out only once per attempt.
            Task<bool> psw = sendCommand("psw developer", "PSW_DEVELOPER", 3);
            bool res = await psw;
            if(!res)
            {
                return false;
            }
            Console.WriteLine("psw developer is sent");
            Task<bool> log = sendCommand("log 2 1 1", "GPRSM", 3);
            res = await log;
            if (!res)
            {
                return false;
            }
            Console.WriteLine("log 2 1 1 is sent");
            return true;

        }
        /// <summary>
        /// Prepares the device for a suite. It clears the reboot flag so that isThereResetTerminal
        /// reports only reboots during the suite. It then clears file-system errors and prints
        /// status, dir and policy, ignoring their results. Last it empties the pulse-count queue so
        /// that liter checks see only buffers from this suite.
        /// </summary>
        public static async Task initForTestSuite()//in terminal
        {
            resetInTerminal = false;
            await clearFileSystemErrors();
            await sendCommand("status", "System Manager Status", 2);
            await sendCommand("dir", "Dir", 2);
            await sendCommand("policy", "Policy Id", 2);
            clearBuffersQueue();
        }
        public static bool isThereResetTerminal()
        {
            return resetInTerminal;
        }
        /// <summary>
        /// Mirror of initForTestSuite, except that file-system errors are printed rather than
        /// cleared. The reboot flag and the pulse-count queue are left as they are, and all results
        /// are ignored.
        /// </summary>
        public static async Task endForTestSuite()
        {
            await printFileSystemErrors();
            await sendCommand("status", "System Manager Status", 2);
            await sendCommand("dir", "Dir", 2);
            await sendCommand("policy", "Policy Id", 2);

        }
        /// <summary>
        /// Each attempt starts a 20 s watch for "No file system errors", then sends the password,
        /// the clear command and the list command one second apart. Attempts repeat until the watch
        /// succeeds or 5 minutes pass overall, in which case it returns false.
        /// </summary>
        public static async Task<bool> clearFileSystemErrors()
        {
            string clearCommand = "FsErrClr";
            string fs = "FsErr";
            string noErrors = "No file system errors";
            bool res = false;
            bool timeOut = false;

            var waitTask = Task.Run(async () =>
            {
                bool sent = false;
                while (!sent)
                {
                    if (timeOut) return;
                    // The watch is started before anything is written, so a reply that arrives
                    // quickly is still seen while it is the latest line.
                    Task<bool> ver = searchForWord(noErrors, (int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                    while (!port.IsOpen)
                    {
                    }
                    port.WriteLine("psw developer\r\n");
                    await Task.Delay((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                    port.WriteLine(clearCommand+"\r\n");
                    await Task.Delay((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                    port.WriteLine(fs + "\r\n");
                    sent = await ver;
                    // res turns true after any attempt, but the loop exits only when the watch
                    // succeeded. If the 5-minute race is lost, res is forced back to false below.
                    res = true;
                }
            });

            // When the delay wins, waitTask keeps running. Setting timeOut makes it return at the
            // start of its next attempt.
            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(5).TotalMilliseconds)))
            { 
                      timeOut = true;
                      res = false;
                    //TimeOut
            }
            return res;
        }
        /// <summary>
        /// Same retry scheme as clearFileSystemErrors, but it sends only the list command. An
        /// attempt succeeds when either "No file system errors" or "FS Errors" appears, so a device
        /// that reports errors still returns true.
        /// </summary>
        public static async Task<bool> printFileSystemErrors()
        {
            
            string fs = "FsErr";
            string Errors = "FS Errors";
            string noErrors = "No file system errors";
            bool res = false;
            bool timeOut = false;

            var waitTask = Task.Run(async () =>
            {
                bool sent = false;
                while (!sent)
                {
                    if (timeOut) return;
                    Task<bool> ver = searchForWord(noErrors, (int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                    Task<bool> ver2 = searchForWord(Errors, (int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                    while (!port.IsOpen)
                    {
                    }
                    port.WriteLine("psw developer\r\n");
                    await Task.Delay((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                    port.WriteLine(fs + "\r\n");
                    // Whichever watch finishes first decides the attempt. Both have the same 20 s
                    // limit, so a false result normally means that neither phrase was seen in
                    // time.
                    Task<bool> re = await Task.WhenAny(ver, ver2);
                    sent = await re;
                    res= true;
                }
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(5).TotalMilliseconds)))
            {
                timeOut = true;
                res = false;
                //TimeOut
            }
            return res;
        }
        /// <summary>
        /// Starts SerialPortProgram as a background thread, so it does not keep the process alive.
        /// Every command and search helper depends on this thread to open the port and to update
        /// currentData.
        /// </summary>
        public static void startTerminalThread()
        {
            terminal_thread = new System.Threading.Thread(TerminalControler.SerialPortProgram);
            terminal_thread.IsBackground = true;
            terminal_thread.Start();
        }
        /// <summary>
        /// Sends nothing. It only waits up to 2 minutes for "GPRSM" to be the content of the latest
        /// line.
        /// </summary>
        public static async Task<bool> terminalCheck()
        {
            Task<bool> op = searchForWord("GPRSM", (int)TimeSpan.FromMinutes(2).TotalMilliseconds);
            return await op;

        }
        /// <summary>
        /// startTerminalThread must have run first, because terminal_thread is null until then.
        /// Join blocks until the reader thread has ended.
        /// </summary>
        public static void killTerminalThread()
        {
            terminal_thread.Abort();
            terminal_thread.Join();
        }




        /// <summary>
        /// jsonCommand must be a flat JSON object of strings with a "step" key. For the four leak
        /// steps, initList first rebuilds the expected list from "leakType" and returns false if
        /// that key is missing or unknown. The method then polls the test log every 20 s until
        /// every expected substring for the step is present, within timeout minutes. Warning and
        /// close steps for major and moderate leaks must also pass the buffer-crossing check.
        /// </summary>
        public static async Task<bool> validateCommand(string jsonCommand, int timeout)
        {
            Console.Out.Flush();
            DataBase.leakType typeOfLeak = DataBase.leakType.NULL;
            var command = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonCommand);
            string commadName = command["step"];
            string resultForPrint = "Search/validate in terminal " + commadName + " with timeout " + timeout;
            switch(commadName)
            {
                case "warningThreshold":
                case "closeThreshold":
                case "endOfleak":
                case "ignoreReminder":
                    (bool initS, typeOfLeak) =initList(command);
                    if (!initS)
                    {
                        return false; // leak type is missing exiting
                    }
                    break;
            }
            // For the four leak steps this list now holds exactly one line, the one added by
            // initList after clearLeakLists emptied it. Other steps use whatever
            // DataBase.terminalValid holds for them.
            List<string> verifList = DataBase.terminalValid[commadName];
            bool timeOut = false;
            Task <bool >waitTask = Task.Run(async () =>
            {
                // The first check happens before any delay, so text already in the log passes at
                // once. After that the log is checked again every 20 s.
                while (!logCheck(verifList))
                {
                    if (timeOut) return false;
                    await Task.Delay((int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                }
                Report.detailOutput.WriteLine("{0} verified in terminal", commadName);
                return true;
            });

            // timeout is in minutes. For example, 10 gives a 600000 ms race.
            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(timeout).TotalMilliseconds)))
            {
                timeOut = true;
                Report.detailOutput.WriteLine("couldn't verify {0} in terminal, one of {1} isn't in logs", commadName, String.Join(",", verifList));
                return false;
            }
            // Minor leak types and the endOfleak and ignoreReminder steps pass on log text alone.
            // Only the listed major and moderate kinds also need the liters to cross the
            // threshold.
            if(commadName.Equals("warningThreshold") || commadName.Equals("closeThreshold"))
            {
                if(typeOfLeak == DataBase.leakType.MAJOR || typeOfLeak == DataBase.leakType.MAJOR_JITTERY ||
                    typeOfLeak == DataBase.leakType.MODERATE_HIGH|| typeOfLeak == DataBase.leakType.MODERATE_LOW ||
                    typeOfLeak == DataBase.leakType.MODERATE_MEDIUM)
                {
                    return await checkThresholdConsumption(commadName, getLitersInBuffers(), typeOfLeak);
                }
            }
            return true;
        }
        /// <summary>
        /// Needs at least two buffer values. It asks the device for the current policy, which sends
        /// "policy" up to three times, and derives both thresholds from it. It passes only when the
        /// newest value is at or above the threshold and the value before it is below. With warning
        /// 80, the buffers [60, 75, 85] pass (85 ≥ 80 and 75 &lt; 80), but [82, 85] fail because
        /// the older value had already reached 80.
        /// </summary>
        private static async Task<bool> checkThresholdConsumption(string thresholdKind, int[] buffers, DataBase.leakType typeOfLeak)
        {
            int len = buffers.Length;
            if (len < 2)
            {
                Report.detailOutput.WriteLine("not enough buffers");
                return false;
            }
            Dictionary<string, string> currentPolicy = await getCurrentPolicy();
            if (currentPolicy == null)
            {
                Report.detailOutput.WriteLine("failed to find current policy");
                return false;
            }
            (int warningThreshold, int closeThreshold) = getThresholds(currentPolicy, typeOfLeak);
            // -1 is the failure signal from getThresholds and its helpers. Each of them reports
            // the reason before returning.
            if (warningThreshold == -1 || closeThreshold==-1)
            {
                return false;
            }
            if (thresholdKind.Equals("warningThreshold"))
            {
                if (buffers[len - 1] >= warningThreshold && buffers[len - 2] < warningThreshold)// if passed the threshold and then got to it
                {
                    return true;
                }
            }
            else if (thresholdKind.Equals("closeThreshold"))
            {
                if (buffers[len - 1] >= closeThreshold && buffers[len - 2] < closeThreshold)// if passed the threshold and then got to it
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Chooses how thresholds are found from the policy's "Detection Mode" value. A value
        /// containing "Event" or "Static" has its thresholds parsed from the text, and "Adaptive"
        /// has them computed from the leak type. Any other value, or a missing key, yields (-1,
        /// -1).
        /// </summary>
        private static (int, int) getThresholds(Dictionary<string,string> policy, DataBase.leakType typeOfLeak)
        {
            if (!policy.TryGetValue("Detection Mode", out string detectMode))
            {
                Report.detailOutput.WriteLine("couldn't extract detectiom mode out of current policy");
                return (-1,-1);
            }
            if (detectMode.Contains("Event") || detectMode.Contains("Static"))
            {
                return getFixedThresholds(detectMode);
            }
            else if(detectMode.Contains("Adaptive"))
            {
                return getAdaptiveThresholds(typeOfLeak);
            }    
            return (-1, -1);
        }
        /// <summary>
        /// getPolicyDictionary splits each line only at its first '-', so a value such as "Static
        /// Warning - 80 Close - 100" keeps its hyphens and gives (80, 100) here. If either number
        /// is missing or does not fit in an int, the result is (-1, -1).
        /// </summary>
        private static (int, int) getFixedThresholds(String detectionMode)
        {
            string pattern = @"Warning - (\d+)";
            string warningStr = Regex.Match(detectionMode, pattern).Groups[1].Value;
            pattern = @"Close - (\d+)";
            string closeStr = Regex.Match(detectionMode, pattern).Groups[1].Value;
            if(!int.TryParse(warningStr,out int WarningT) || !int.TryParse(closeStr, out int CloseT))
            {
                Report.detailOutput.WriteLine("couldn't parse thresholds in terminal to integer");
                return (-1,-1);
            }
            return (WarningT, CloseT);
        }    
        /// <summary>
        /// Major kinds scale with the configuration, and moderate kinds use fixed pairs. Any other
        /// kind gives (-1, -1).
        /// </summary>
        private static (int, int) getAdaptiveThresholds(DataBase.leakType typeOfLeak)
        {
            int warningT, closeT;
            switch(typeOfLeak)
            {
                case DataBase.leakType.MAJOR:
                case DataBase.leakType.MAJOR_JITTERY:
                    float pulseRatio = 1.0f;
                    float vmaxConsump = 0f;
                    // An absent "Pulse ratio" keeps the default 1.0, and an absent "vmaxConsump"
                    // keeps 0, which makes both thresholds 0. A present value that fails to parse
                    // ends the method with (-1, -1) instead.
                    if (DataBase.editDictionary != null && DataBase.editDictionary.ContainsKey("Pulse ratio"))
                    {
                        string pulseRatioString = DataBase.editDictionary["Pulse ratio"];
                        if (!float.TryParse(pulseRatioString, out pulseRatio))
                        {
                            Report.detailOutput.WriteLine("couldn't parse pulse ratio to calculate thresholds for adaptive");
                            return (-1, -1);
                        }
                    }
                    if (DataBase.pipeConfigDictionary != null && DataBase.pipeConfigDictionary.ContainsKey("vmaxConsump"))
                    {
                        string vmaxConsumpString = DataBase.pipeConfigDictionary["vmaxConsump"];
                        if (!float.TryParse(vmaxConsumpString, out vmaxConsump))
                        {
                            Report.detailOutput.WriteLine("couldn't parse vmax to calculate thresholds for adaptive");
                            return (-1, -1);
                        }
                    }
                    // Close is vmaxConsump × pulseRatio × 2 and warning is 80% of that, both
                    // truncated toward zero. For example, vmax 50 and ratio 1.5 give close 150 and
                    // warning 120.
                    warningT = (int)(0.8*(vmaxConsump*pulseRatio*2));
                    closeT = (int) (vmaxConsump * pulseRatio * 2);
                    break;

                case DataBase.leakType.MODERATE_HIGH:
                    warningT = 80;
                    closeT = 100;
                    break;
                case DataBase.leakType.MODERATE_MEDIUM:
                    warningT = 40;
                    closeT = 50;
                    break;
                case DataBase.leakType.MODERATE_LOW:
                    warningT = 40;
                    closeT = 50;
                    break;
                default:
                    warningT = -1; closeT = -1;
                    break;
            }
            return (warningT, closeT);
        }
        /// <summary>
        /// Called at the start of a suite so that the liter checks ignore buffers reported earlier.
        /// </summary>
        public static void clearBuffersQueue()
        {
            buffersQueue.Clear();
        }
        /// <summary>
        /// Takes the integer just before " Liters" in each queued line, keeping queue order. A line
        /// without that number, or with one too large for an int, is reported and skipped, so the
        /// array can be shorter than the queue. For example, a line ending "…120 Liters"
        /// contributes 120.
        /// </summary>
        private static int[] getLitersInBuffers()
        {
            string[] buffers = getBuffers();
            int numOfBuffers = buffers.Length;
            string litersStr;
            int intLiters;
            List<int> litersBuffers = new List<int>();
            string pattern = @"(\d+) Liters";// regex liters in buffer in terminal
            foreach (var buff in buffers)
            {
                litersStr = Regex.Match(buff, pattern).Groups[1].Value;
                if(!int.TryParse(litersStr, out intLiters))
                {
                    Report.detailOutput.WriteLine("wasn't able to parse liters in buffers to integer");
                    continue;
                }
                else
                {
                    litersBuffers.Add(intLiters);
                }
            }
            return litersBuffers.ToArray();
        }
        /// <summary>
        /// Like validateCommand, but for a single substring in the test log. timeout is in minutes
        /// and the log is checked again every 20 s. Only lines received since startTestLog can
        /// match.
        /// </summary>
        public static async Task<bool> freeSearchInTerminal(string wordToSearch, int timeout)
        {
            Console.Out.Flush();
            bool timeOut = false;
            Task<bool> waitTask = Task.Run(async () =>
            {
                while (!logFreeCheck(wordToSearch))
                {
                    if (timeOut) return false;
                    await Task.Delay((int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                }
                Report.detailOutput.WriteLine("{0} verified in termianl", wordToSearch);
                return true;
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(timeout).TotalMilliseconds)))
            {
                timeOut = true;
                Report.detailOutput.WriteLine("couldn't verify {0} in termianl log", wordToSearch);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A case-sensitive substring test over the whole test log collected since startTestLog.
        /// </summary>
        public static bool logFreeCheck(string searchWord)
        {
            Console.Out.Flush();
            String termainalTestCaseLog = getTestLog();
            if (termainalTestCaseLog.Contains(searchWord))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Always allows 10 minutes. Because this is a substring match, opcode "10" would also be
        /// satisfied by a line containing "OpCode=1011".
        /// </summary>
        public static async Task<bool> opcodeVerInTerminal(string opcode)
        {
            var searchFor = "OpCode=" + opcode;
            return await freeSearchInTerminal(searchFor, 10);
        }
        /// <summary>
        /// Stops at the first expected string that is missing. Each string found before it is
        /// written to the report, so repeated polls write those lines again. An empty list passes
        /// at once.
        /// </summary>
        private static bool logCheck(List<string> verificationList)
        {
            String termainalTestCaseLog = getTestLog();
            foreach (var str in verificationList)
            {
                if (!termainalTestCaseLog.Contains(str))
                {
                    return false;
                }
                Report.detailOutput.WriteLine(" {0} is in logs", str);
            }
            return true;
        }
        /// <summary>
        /// A missing "leakType" shows a modal box, which blocks until it is dismissed, and returns
        /// NULL. Enum.Parse is case-sensitive and throws on a name the enum does not define.
        /// </summary>
        private static DataBase.leakType getLeakType(Dictionary<string, string> arguments)
        {
            DataBase.leakType leakType;
            if (!arguments.TryGetValue("leakType", out string stringType))
            {
                MessageBox.Show("Please specify leak type for leak detect");
                Report.detailOutput.WriteLine("no leak type specifed");
                leakType = DataBase.leakType.NULL;
            }
            else
            {
                leakType = (DataBase.leakType)Enum.Parse(typeof(DataBase.leakType), stringType);
            }
            return leakType;
        }
        /// <summary>
        /// Builds the single expected log line for a leak step by joining a leak-type prefix and a
        /// level. For example, MAJOR with "warningThreshold" gives "Leak type 0 level 2". It
        /// returns false for a missing leak type or for a kind with no mapping. It is only called
        /// for the four steps matched in validateCommand, so level is always set.
        /// </summary>
        private static (bool,DataBase.leakType) initList(Dictionary<string, string> command)
        {
            clearLeakLists();
            DataBase.leakType leakType = getLeakType(command);
            if(leakType.Equals(DataBase.leakType.NULL))
            {
                return (false, leakType);
            }
            string leakTerminalVerif  = "";
            switch(leakType)
            {
                case DataBase.leakType.MAJOR:
                case DataBase.leakType.MAJOR_JITTERY:
                    leakTerminalVerif = "Leak type 0 ";
                    break;
                case DataBase.leakType.MODERATE_HIGH:
                    leakTerminalVerif = "Leak type 1 ";
                    break;
                case DataBase.leakType.MODERATE_MEDIUM:
                    leakTerminalVerif = "Leak type 1 ";
                    break;
                case DataBase.leakType.MODERATE_LOW:
                    leakTerminalVerif = "Leak type 1 ";
                    break;
                case DataBase.leakType.MINOR_FAST_LSF:
                    leakTerminalVerif = "Leak type 4 ";
                    break;
                case DataBase.leakType.MINOR_STAT_LSF:
                    leakTerminalVerif = "Leak type 2 ";
                    break;
                case DataBase.leakType.MINOR_FAST_RPP:
                    leakTerminalVerif = "Leak type 5 ";
                    break;
                case DataBase.leakType.MINOR_STAT_RPP:
                    leakTerminalVerif = "Leak type 3 ";
                    break;
                default:
                    return (false, leakType);
            }
            string level = "";
            string thresholds = command["step"];
            switch (thresholds)
            {
                case "warningThreshold":
                    level = "level 2";
                    break;
                case "closeThreshold":
                    level = "level 3";
                    break;
                case "endOfleak":
                    level = "level 0";
                    break;
                case "ignoreReminder":
                    level = "level 4";
                    break;
            }
            string verifLog = leakTerminalVerif + level;
            // After clearLeakLists the list is empty, so this adds the one expected line.
            if(!DataBase.terminalValid[command["step"]].Contains(verifLog))
            {
                DataBase.terminalValid[command["step"]].Add(verifLog);
            }
            return (true, leakType);
        }
        /// <summary>
        /// Clears all four leak lists, not only the current step, so expectations from an earlier
        /// leak step cannot carry over into this one.
        /// </summary>
        private static void clearLeakLists()
        {
            DataBase.terminalValid["warningThreshold"].Clear();
            DataBase.terminalValid["closeThreshold"].Clear();
            DataBase.terminalValid["ignoreReminder"].Clear();
            DataBase.terminalValid["endOfleak"].Clear();
        }
        /// <summary>
        /// The expected text, including the run of spaces around the dash, must match the device's
        /// line exactly. Each attempt resends "policy", for up to 10 minutes.
        /// </summary>
        public static async Task<bool> policyVerificationTer(string policyID)
        {
            string policyInTerminal = "Policy Id      -  "+policyID;
            Task<bool> terVer = sendCommand("policy", policyInTerminal, 10);
            bool resT = await terVer;
            if (resT)
            {
                Console.WriteLine("------------------- terminal set policy: pass -----------------------------");
                Report.detailOutput.WriteLine("terminal set policy: pass");
                return true;
            }
            else
            {
                Console.WriteLine("------------------- terminal set policy: fail -----------------------------");
                Report.detailOutput.WriteLine("terminal set policy: fail");
                return false;
            }
        }
        /// <summary>
        /// Looks for "Reboot" in the test log for up to 10 minutes, then writes pass or fail to the
        /// console and the report.
        /// </summary>
        public static async Task<bool> resetVerT()
        {
            Task<bool> reset = freeSearchInTerminal("Reboot", 10);
            bool resBool = await reset;
            if (resBool)
            {
                Console.WriteLine("---------------------------reset terminal pass--------------------------------");
                Report.detailOutput.WriteLine("reset terminal: pass");
            }
            else
            {
                Console.WriteLine("------------------------reset terminal fail------------------------------------");
                Report.detailOutput.WriteLine("reset terminal: fail");
            }
            return resBool;
        }
        /// <summary>
        /// Same pattern as resetVerT, for the leak-clear message.
        /// </summary>
        public static async Task<bool> clearLeaksVT()
        {
            Task<bool> clear = freeSearchInTerminal("ALG clear all leaks command", 10);
            bool resBool = await clear;
            if (resBool)
            {
                Console.WriteLine("---------------------------clear leaks terminal PASS--------------------------------");
                Report.detailOutput.WriteLine("clear leaks terminal PASS");
            }
            else
            {
                Console.WriteLine("------------------------clear leaks terminal FAIL------------------------------------");
                Report.detailOutput.WriteLine("clear leaks terminal FAIL");
            }
            return resBool;
        }
        /// <summary>
        /// Passes when "VALVE_STATUS_OPEN" appears in the test log within 10 minutes.
        /// </summary>
        public static async Task<bool> openValveVerT()
        {
            Task<bool> open = freeSearchInTerminal("VALVE_STATUS_OPEN", 10);
            bool resBool = await open;
            if (resBool)
            {
                Console.WriteLine("---------------------------open valve terminal pass--------------------------------");
                Report.detailOutput.WriteLine("open valve terminal: pass");
            }
            else
            {
                Console.WriteLine("------------------------open valve terminal fail------------------------------------");
                Report.detailOutput.WriteLine("open valve terminal: fail");

            }
            return resBool;
        }
        /// <summary>
        /// Passes when "VALVE_STATUS_CLOSE" appears in the test log within 10 minutes.
        /// </summary>
        public static async Task<bool> closeValveVerT()
        {
            Task<bool> open = freeSearchInTerminal("VALVE_STATUS_CLOSE", 10);
            bool resBool = await open;
            if (resBool)
            {
                Console.WriteLine("---------------------------close valve terminal PASS--------------------------------");
                Report.detailOutput.WriteLine("close valve terminal: PASS");
            }
            else
            {
                Console.WriteLine("------------------------close valve terminal FAIL------------------------------------");
                Report.detailOutput.WriteLine("close valve terminal: FAIL");

            }
            return resBool;
        }
        /// <summary>
        /// Returns the result without writing pass or fail.
        /// </summary>
        public static async Task<bool> startVerDwnT()
        {   //starting download verification in terminal
            Task<bool> dwn = freeSearchInTerminal("OP_REQ_DBM_WORKSET_DNLD", 10);
            bool resBool = await dwn;
            return resBool;
        }

        /// <summary>
        /// Sends "fwi" and expects "FW_version: " followed by the given version in one line.
        /// waitTimeout is in minutes, and the command is resent after each failed 20 s watch.
        /// </summary>
        public static async Task<bool> versionCheck(string version, int waitTimeout)
        {
            string verForTerminal = "FW_version: ";
            Task<bool> verTer = sendCommand("fwi", verForTerminal + version, waitTimeout);
            return await verTer;
        }
        /// <summary>
        /// Uses opcodeVerInTerminal with "1011", so it has the same 10-minute limit and substring
        /// matching.
        /// </summary>
        public static async Task<bool> deleteErrorT()
        {


            Task<bool> opcode = opcodeVerInTerminal("1011");
            bool resBool = await opcode;
            if (resBool)
            {
                Console.WriteLine("---------------------------delete valve error terminal: pass--------------------------------");
                Report.detailOutput.WriteLine("delete valve error terminal: pass");
            }
            else
            {
                Console.WriteLine("------------------------delete valve error terminal: fail------------------------------------");
                Report.detailOutput.WriteLine("delete valve error terminal: fail");
            }
            return resBool;

        }



        /// <summary>
        /// Each attempt arms a 20 s watch for verWord on the latest line before writing, then sends
        /// the password and the command. Attempts repeat until the watch succeeds or the minutes
        /// cap passes, so the device may receive the command several times. verWord must appear
        /// within a single line.
        /// </summary>
        public static async Task<bool> sendCommand(string command, string verWord, double minutes)
        {
            bool res = false;
            bool timeOut = false;

            var waitTask = Task.Run(async () =>
            {
                bool sent = false;
                while (!sent)
                {
                    if (timeOut) return;
                    Task<bool> ver = searchForWord(verWord, (int)TimeSpan.FromSeconds(20).TotalMilliseconds);
                    while (!port.IsOpen)
                    {
                    }
                    // Stops the password from being sent twice when the command is the password
                    // itself, as in setTerminal.
                    if (!command.Contains("psw developer"))
                    {
                        port.WriteLine("psw developer\r\n");
                    }
                    port.WriteLine(command + "\r\n");
                    sent = await ver;
                    res = true;
                }
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(minutes).TotalMilliseconds)))
            {
                timeOut = true;
                res = false;
                //TimeOut
            }
            return res;
        }
        /// <summary>
        /// Sends the command once and captures every line read from the start of the call until the
        /// prompt returns. First it waits up to 2 minutes for the command's echo. It then waits at
        /// least 10 s more, and up to 2 minutes for "GPRSM". Returns whether the echo was seen,
        /// together with the raw capture. The capture still includes the password and echo lines,
        /// which cleanPrint later removes.
        /// </summary>
        public static async Task<(bool,string)> sendCommandAndSaveResult(string command, double minutes)
        {
            Console.Out.Flush();
            bool res = false;
            // Capture is enabled before anything is written, so the echo and all output that
            // follows land in commandLog.
            saveForCommand = true;
            commandLog = "";
            var waitTask = Task.Run(async () =>
            {
                    Task<bool> ver = searchForWord(command, (int)TimeSpan.FromMinutes(2).TotalMilliseconds);
                    while (!port.IsOpen)
                    {
                    }
                    port.WriteLine("psw developer\r\n");
                    await Task.Delay((int)TimeSpan.FromSeconds(2).TotalMilliseconds);
                    port.WriteLine(command + "\r\n");
                    
                    bool sent = await ver;//wait till the command sent to terminal
                     if(!sent)
                     {
                        res = false;
                    }
                     else
                     {
                        res = true;
                        saveForCommand = true;
                        // The prompt watch is started before the 10 s delay, so a prompt that
                        // becomes the latest line during the delay is still caught.
                        Task<bool> shell = searchForWord("GPRSM", (int)TimeSpan.FromMinutes(2).TotalMilliseconds);
                        await Task.Delay((int)TimeSpan.FromSeconds(10).TotalMilliseconds);
                        if(await shell)
                        {
                            saveForCommand = false;
                        }
                    }
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(minutes).TotalMilliseconds)))
            {
                res = false;
                //TimeOut
            }
            // Cleared on every exit, including a timeout, so that later lines do not join the
            // capture.
            saveForCommand = false;
            return (res, commandLog);
        }

        /// <summary>
        /// Spins on currentData until the word is in the latest line or the timeout, given here in
        /// milliseconds, passes. A line replaced by a newer one before a check can be missed.
        /// </summary>
        private static async Task<bool> searchForWord(string word, int timeout)
        {
            bool res = false;
            bool timeOut = false;
            var waitTask = Task.Run(()=>
            {
                while (!currentData.Contains(word))
                {
                    if (timeOut) return;
                }
                res = true;
            });
            if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
            {
                //timeout
               timeOut = true;
               res = false;
            }

            return res;
        }
        /// <summary>
        /// timeout is in minutes. It returns true as soon as the latest line is a pulse-count line,
        /// including one that was already the latest when the call began.
        /// </summary>
        public static async Task<Boolean> waitForNextBuffer(int timeout)
        {
            string buffers = "GLOBAL EVENT pulse count";
            return await searchForWord(buffers, (int)TimeSpan.FromMinutes(timeout).TotalMilliseconds);
            
        }
        /// <summary>
        /// Passes when the queued liters rise strictly across all entries. For example, [10, 20,
        /// 30] passes and [10, 20, 20] does not. With fewer than two values it keeps waiting. It
        /// checks every 30 s, with timeout in minutes.
        /// </summary>
        public static async Task<bool> consumptionUp(int timeout)
        {
            int[] buffers;
            int len;
            bool res = false;
            bool timeOut = false;
            var waitTask = Task.Run(async () =>
            {
                while (!res)
                {
                    if (timeOut) return;
                    buffers = getLitersInBuffers();
                    len = buffers.Length;
                    if (len < 2)
                    {
                    }
                    else
                    {
                        bool growing = true;
                        for (int i = 0; i < len - 1; i++)
                        {
                            if (buffers[i] >= buffers[i + 1])
                            {
                                growing = false;
                                break;
                            }
                        }
                        res = growing;
                    }
                    if (!res)
                    {
                        await Task.Delay((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
                    }
                }
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(timeout).TotalMilliseconds)))
            {
                timeOut = true;
                res = false;
                //TimeOut
            }
            return res;
        }
        /// <summary>
        /// Passes when the newest queued liter value is exactly 0. Older values are not considered.
        /// </summary>
        public static async Task<bool> BufferIsZero(int timeout)
        {
            int[] buffers;
            int len;
            bool res = false;
            bool timeOut = false;
            var waitTask = Task.Run(async () =>
            {
                while (!res)
                {
                    if (timeOut) return;
                    buffers = getLitersInBuffers();
                    len = buffers.Length;
                    if (len < 1)
                    {
                    }
                    else
                    {
                        if (buffers[len - 1] == 0)
                        {
                            res = true;
                        }
                        if (!res)
                        {
                            await Task.Delay((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
                        }

                    }
                }
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(timeout).TotalMilliseconds)))
            {
                timeOut = true;
                res = false;
                //TimeOut
            }
            return res;
        }
        /// <summary>
        /// Passes when any neighbouring pair drops. For example, [120, 5, 30] passes because 120
        /// &gt; 5, which shows that the count started over. It checks every 30 s, with timeout in
        /// minutes.
        /// </summary>
        public static async Task<bool> consumptionResets(int timeout)
        {
            int[] buffers;
            int len;
            bool res = false;
            bool timeOut = false;
            var waitTask = Task.Run(async () =>
            {
                while (!res)
                {
                    if (timeOut) return;
                    buffers = getLitersInBuffers();
                    len = buffers.Length;
                    if (len < 2)
                    {
                    }
                    else
                    {
                        for (int i = 0; i < len - 1; i++)
                        {
                            if (buffers[i] > buffers[i + 1])
                            {
                                res = true;
                                break;
                            }
                        }
                    }
                    if(!res)
                    {
                        await Task.Delay((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
                    }
                }
            });

            if (waitTask != await Task.WhenAny(waitTask, Task.Delay((int)TimeSpan.FromMinutes(timeout).TotalMilliseconds)))
            {
                timeOut = true;
                res = false;
                //TimeOut
            }
            return res;
        }
        public static String getTestLog()
        {
            return testCaseLog;
        }
        /// <summary>
        /// The log is emptied when recording starts, so each test only sees its own lines.
        /// </summary>
        public static void startTestLog()
        {
            testCaseBool = true;
            testCaseLog = string.Empty;
        }
        public static void stopTestLog()
        {
            testCaseBool = false;
        }
        /// <summary>
        /// Captures the output of "policy", strips it with cleanPrint and splits it into one
        /// dictionary per policy block. Returns null when the command's echo was never seen.
        /// </summary>
        public static async Task<List<Dictionary<string, string>>> parsePolicy()
        {
            Console.Out.Flush();
            string policyCommand = "policy";
            Task<(bool, string)> policyTask = sendCommandAndSaveResult(policyCommand, 5);
            (bool policyRes, string policyPrint) = await policyTask;
            if(!policyRes)
            {
                return null;
            }
            string cleanPolicy = cleanPrint(policyPrint, policyCommand);
            List<Dictionary<string, string>> policyList = getPolicyList(cleanPolicy);
            return policyList;
        }
        /// <summary>
        /// Runs "vlvind" and parses each "key - value" line of its output. Returns null when the
        /// echo was never seen.
        /// </summary>
        public static async Task<Dictionary<string, string>> getIndications()
        {
            Console.Out.Flush();
            string indicationsCommand = "vlvind";
            Task<(bool, string)> indTask = sendCommandAndSaveResult(indicationsCommand, 5);
            (bool policyRes, string policyPrint) = await indTask;
            if (!policyRes)
            {
                return null;
            }
            string clean = cleanPrint(policyPrint, indicationsCommand);
            var res = getDictionaryFromPrint(clean);
            return res;
        }
        /// <summary>
        /// The keys contain two spaces before "close" or "open" and must match the trimmed device
        /// text exactly. An indKind containing "OPEN" needs open TRUE and close FALSE; any other
        /// kind needs the reverse. Values are compared case-sensitively. A missing key returns
        /// false without a report line.
        /// </summary>
        public static async Task<bool> checkIndication(string valveNum, string indKind)
        {
            var ind = await getIndications();
            if(ind == null)
            {
                return false;
            }
            string closeInd = string.Format("valve{0}  close indication", valveNum);
            string openInd = string.Format("valve{0}  open indication", valveNum);
            (bool resC, string valueC) = getDictionaryValue(ind, closeInd);
            (bool resO, string valueO) = getDictionaryValue(ind, openInd);
            if(!resC || !resO)
            {
                return false;
            }
            if(indKind.Contains("OPEN"))
            {
                if(valueO.Equals("TRUE") && valueC.Equals("FALSE"))
                {
                    return true;
                }
                else
                {
                    Report.detailOutput.WriteLine("indications is wrong: {0} suppose to be true, but open indication = {1}, close indication = {2}", 
                                                    indKind, valueO, valueC);
                }
            }
            else
            {
                if (valueO.Equals("FALSE") && valueC.Equals("TRUE"))
                {
                    return true;
                }
                else
                {
                    Report.detailOutput.WriteLine("indications is wrong: {0} suppose to be true, but open indication = {1}, close indication = {2}",
                                                    indKind, valueO, valueC);
                }
            }
            
            return false;
        }
        /// <summary>
        /// Splits each line only at its first '-' and trims both sides, so later hyphens stay in
        /// the value. Lines with no '-' are skipped, and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, string> getDictionaryFromPrint(string print)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string[] lines = print.Split(new Char[] { '\n' });
            foreach (var line in lines)
            {
                var kandv = line.Split(new[] { '-' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if(kandv.Length == 2)
                {
                    dict[kandv[0].Trim()] = kandv[1].Trim();
                }
            }
            return dict;
        }
        private static List<Dictionary<string,string>> getPolicyList(string policy)
        {
            List<Dictionary<string,string>> policies = new List<Dictionary<string, string>>();
            // A full line of asterisks separates policy blocks, and each piece between separators
            // becomes one dictionary, including any text before the first separator.
            string[] eachPolicy = policy.Split(new string[] { "*********************************************************" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in eachPolicy)
            {
                policies.Add(getPolicyDictionary(p));
            }
            return policies;
        }
        /// <summary>
        /// Marks a block as current when "Current" appears anywhere in it, case-sensitively.
        /// "learn" becomes NO for "Do not learn", YES for "Learn", and is left out otherwise. Lines
        /// mentioning learn or current in any case are excluded from the key/value pass, so they
        /// never add their own entries.
        /// </summary>
        private static Dictionary<string, string> getPolicyDictionary (string policy)
        {
            Dictionary<string,string> dictPolicy = new Dictionary<string, string>();
            string[] lines = policy.Split(new Char[] { '\n' });
            if(policy.Contains("Current"))
            {
                dictPolicy["current"] = "YES";
            }
            else
            {
                dictPolicy["current"] = "NO";
            }
            if (policy.Contains("Do not learn"))
            {
                dictPolicy["learn"] = "NO";
            }
            else if (policy.Contains("Learn"))
            {
                dictPolicy["learn"] = "YES";
            }
            foreach (var line in lines)
            {
                if(line.ToLower().Contains("learn") || line.ToLower().Contains("current"))
                {
                    continue;
                }
                var kandv = line.Split(new[] { '-' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if(kandv.Length==2)
                {
                    dictPolicy[kandv[0].Trim()] = kandv[1].Trim();
                }
            }
            return dictPolicy;
        }
        /// <summary>
        /// Makes up to three full policy reads, each up to 5 minutes, and returns the first block
        /// marked current. Returns null if no attempt yields one.
        /// </summary>
        private static async Task<Dictionary<string, string>> getCurrentPolicy()
        {
            int tries = 0;
            int maxTries = 3;
            while (tries<maxTries)
            {
                tries++;
                var policies = await parsePolicy();
                if (policies != null)
                {
                    foreach (var p in policies)
                    {
                        if (p.TryGetValue("current", out string s))
                        {
                            if (s.Equals("YES"))
                            {
                                return p;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Removes timestamp prefixes such as "1-2 3:4:5 -&gt; ", then drops every line before the
        /// echo of the command. It also drops the echo itself, status and debug noise, and blank
        /// lines. If the command never appears, the result is empty. Any output line that contains
        /// the command text is dropped as well.
        /// </summary>
        private static string cleanPrint (string print, string command)
        {
            string pattern = @"(\d+(?:\-\d+){1}\s\d+(?::\d+){2}\s->\s)";
            print = Regex.Replace(print, pattern, "");
            string[] lines = print.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            var rows = lines
                .SkipWhile(row => !row.Contains(command))
                .Where(row => !row.Contains("SHELL"))
                .Where(row => !row.Contains("GPRSM"))
                .Where(row => !row.Contains("SysMng"))
                .Where(row => !row.Contains(command))
                .Where(row => !row.Contains("sms"))
                .Where(row => !row.Contains("SMS"))
                .Where(row => !row.Contains("Modem"))
                .Where(row => !row.Contains("DEBUG"))
                .Where(row => !string.IsNullOrWhiteSpace(row));
            var result = string.Join("\n", rows.ToArray());
            return result;
        }
        /// <summary>
        /// Gives getLitersInBuffers the queued pulse-count lines in queue order.
        /// </summary>
        public static string[] getBuffers()
        {
            return buffersQueue.ToArray();
        }
        /// <summary>
        /// Returns (false, null) for a missing key, so callers test the flag before using the
        /// value.
        /// </summary>
        private static (bool, string) getDictionaryValue(Dictionary<string, string> dict, string key)
        {
            if (dict.TryGetValue(key, out string value))
            {
                return (true, value);
            }
            else
            {
                return (false, null);
            }
        }
    }

}
