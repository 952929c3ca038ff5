// The device behind the portal: its commands table, policies, valve, firmware, water meter and
// serial console (part of the water-system stand-in, see Program.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WaterSystem
{
    class Row
    {
        public int Id;
        public bool Request;
        public string Opcode;
        public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        public DateTime Time;
        public bool Answered;
        public Policy Policy;
    }

    class Policy
    {
        public int Id;
        public string Type; // DEFAULT, PERIODIC, ONETIME
        public string Name = "";
        public bool ValveClose, AutoShutOff, Fixed, Cumulative, Learn;
        public int Warning, Close;
        public DateTime Start, End;               // ONETIME
        public TimeSpan StartTime; public int Duration; // PERIODIC
        public HashSet<DayOfWeek> Days = new HashSet<DayOfWeek>();

        public bool HoldsNow(DateTime now)
        {
            if (Type == "ONETIME")
                return Start <= now && now < End;
            if (Type == "PERIODIC")
            {
                DateTime start = now.Date + StartTime;
                if (start > now) start = start.AddDays(-1);
                return Days.Contains(start.DayOfWeek) && now < start.AddMinutes(Duration);
            }
            return true;
        }
    }

    class Device
    {
        public readonly object Sync = new object();
        public readonly List<Row> Rows = new List<Row>();
        public readonly List<Policy> Policies = new List<Policy>();
        public string Firmware = "4.1.10";
        public readonly string[] Builds = { "4.1.10", "4.2.0", "4.2.1" };
        public const double PulseRatio = 1; // liters per pulse: the edit page's Pulse ratio (M-100)
        public const double VmaxConsump = 3000; // the product page's vmaxConsump (M-100)
        private const int UpgradeSeconds = 40; // with do_upgrade 1 the old firmware runs this long: download, then upgrade
        private bool valveOpen = true;
        private int nextRowId = 1, nextPolicyId = 2;

        // water meter: the current flow event and the buffer period
        private bool flowing, warned, closed;
        private int eventPulses, periodPulses, leakType;
        private DateTime firstPulse, lastPulse;
        private double generatorRate; // pulses a second from the analog flow generator
        private bool digitalHigh;

        // console
        private readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private Stream console;
        private DateTime quietUntil = DateTime.MinValue;

        public Device()
        {
            Policies.Add(new Policy { Id = 1, Type = "DEFAULT", Fixed = true, Warning = 500, Close = 1000, AutoShutOff = true, ValveClose = true });
        }

        public void Start()
        {
            Run(AcceptConsole);
            Run(ConsoleWriter);
            Run(ReceivePulses);
            Run(Generator);
            Run(() => { while (true) { Thread.Sleep(Settings.BufferSeconds * 1000); Buffer(); } });
        }

        private static void Run(ThreadStart body)
        {
            new Thread(body) { IsBackground = true }.Start();
        }

        // a row's time: the next whole second, so a row never shows a time before the step that caused it
        private static DateTime RowTime()
        {
            DateTime now = DateTime.Now;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond).AddSeconds(1);
        }

        public Row AddRow(bool request, string opcode, IEnumerable<KeyValuePair<string, string>> fields)
        {
            lock (Sync)
            {
                var row = new Row { Id = nextRowId++, Request = request, Opcode = opcode, Time = RowTime() };
                row.Fields.AddRange(fields);
                Rows.Add(row);
                return row;
            }
        }

        private static KeyValuePair<string, string> F(string key, object value)
        {
            return new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        // a request from the portal: the device answers it a moment later
        public Row Request(string opcode, List<KeyValuePair<string, string>> fields, Policy policy = null)
        {
            Row row;
            lock (Sync)
            {
                if (policy != null)
                {
                    policy.Id = nextPolicyId++;
                    fields.Insert(0, F("PolicyId", policy.Id));
                }
                row = AddRow(true, opcode, fields);
                row.Policy = policy;
            }
            Run(() => { Thread.Sleep(300); Handle(row); });
            return row;
        }

        private void Respond(Row request, string opcode, params KeyValuePair<string, string>[] extra)
        {
            AddRow(false, opcode, request.Fields.Concat(extra).Append(F("ResponseCode.ResponseCode", "0")));
        }

        private string Field(Row row, string key)
        {
            return row.Fields.Where(f => f.Key == key).Select(f => f.Value).FirstOrDefault() ?? "";
        }

        private void Handle(Row request)
        {
            lock (Sync)
            {
                if (request.Answered) return; // deleted while waiting
                request.Answered = true;
                string res = request.Opcode.Replace("OP_REQ_", "OP_RES_"), evt = request.Opcode.Replace("OP_REQ_", "OP_EVT_");
                switch (request.Opcode)
                {
                    case "OP_REQ_POLICY_SET":
                        if (request.Policy.Type == "DEFAULT")
                            Policies.RemoveAll(p => p.Type == "DEFAULT");
                        Policies.Add(request.Policy);
                        Respond(request, res);
                        break;
                    case "OP_REQ_DELETE_POLICY":
                        int removed = Policies.RemoveAll(p => p.Type != "DEFAULT" && p.Id.ToString() == Field(request, "PolicyId"));
                        AddRow(false, res, request.Fields.Append(F("ResponseCode.ResponseCode", removed > 0 ? "0" : "5")));
                        break;
                    case "OP_REQ_VLV_CLSVLV":
                    case "OP_REQ_VLV_OPNVLV":
                        Respond(request, res);
                        Valve(request.Opcode == "OP_REQ_VLV_OPNVLV", request.Fields.ToArray());
                        break;
                    case "OP_REQ_ALG_CLEAR_ALL_LEAKS":
                        Respond(request, res);
                        for (int type = 0; type < 6; type++)
                            Respond(request, "OP_EVT_SMG_LEAKDETECT", F("LeakType", type), F("LeakNotificationLevel", 0));
                        Print("ALG clear all leaks command");
                        eventPulses = 0; warned = closed = false; firstPulse = lastPulse;
                        break;
                    case "OP_REQ_CLEAN_VALVE_ERROR": Respond(request, res); Print("Command received: OpCode=1011"); break;
                    case "OP_REQ_SMG_ENABLE": Respond(request, res); Print("Command received: OpCode=94"); break;
                    case "OP_REQ_SMG_DISABLE": Respond(request, res); Print("Command received: OpCode=90"); break;
                    case "OP_REQ_ALG_CNF_IRRIG_SYS_EXISTS_SET": Respond(request, res); Print("Command received: OpCode=376"); break;
                    case "OP_REQ_SMG_GEN_KEEP_ALIVE":
                        Respond(request, res);
                        Respond(request, "OP_EVT_SMG_KEEPALV");
                        Print("Sending Keep-Alive message");
                        break;
                    case "OP_REQ_SMG_RESET":
                        Respond(request, res);
                        Respond(request, "OP_EVT_SMG_RESET_ST", F("ResetReason", "1"), F("ResetLocation", "0"), F("WatchDogResetReson", "0"));
                        Print("Reboot");
                        quietUntil = DateTime.Now.AddSeconds(4);
                        break;
                    case "OP_REQ_DBM_WORKSET_DNLD":
                        Print("OP_REQ_DBM_WORKSET_DNLD " + Field(request, "ServerFileName"));
                        Respond(request, res);
                        Respond(request, evt);
                        if (Field(request, "do_upgrade") == "1")
                        {
                            string build = Field(request, "ServerFileName").Replace("IL.bin", "");
                            Run(() => { Thread.Sleep(UpgradeSeconds * 1000); Firmware = build; });
                        }
                        break;
                    default:
                        Respond(request, res);
                        break;
                }
            }
        }

        public void DeleteWaiting()
        {
            lock (Sync)
                Rows.RemoveAll(r => r.Request && !r.Answered);
        }

        private void Valve(bool open, params KeyValuePair<string, string>[] fields)
        {
            valveOpen = open;
            AddRow(false, open ? "OP_EVT_VLV_OPNVLV" : "OP_EVT_VLV_CLSVLV", fields.Append(F("ResponseCode.ResponseCode", "0")));
            Print(open ? "VALVE_STATUS_OPEN" : "VALVE_STATUS_CLOSE");
        }

        public Policy InForce()
        {
            DateTime now = DateTime.Now;
            lock (Sync)
                return Policies.LastOrDefault(p => p.Type == "PERIODIC" && p.HoldsNow(now))
                    ?? Policies.LastOrDefault(p => p.Type == "ONETIME" && p.HoldsNow(now))
                    ?? Policies.First(p => p.Type == "DEFAULT");
        }

        // ---------------- water meter ----------------

        private void ReceivePulses()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Settings.DaqPort)))
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    string[] sample = Encoding.ASCII.GetString(udp.Receive(ref from)).Split(' ');
                    double value = double.Parse(sample[1], CultureInfo.InvariantCulture);
                    if (sample[0] == "Dev1/port0/line1")
                    {
                        if (value > 0 && !digitalHigh) Pulse();
                        digitalHigh = value > 0;
                    }
                    else if (sample[0] == "Dev1/ao1")
                    {
                        // inverse of FileParser: voltage = 0.0019 * f + 0.5, f = 3600 / seconds * 0.049
                        double f = (value - 0.5) / 0.0019;
                        generatorRate = f > 0 ? f / (3600 * 0.049) : 0;
                    }
                }
            }
        }

        private void Generator()
        {
            double due = 0;
            while (true)
            {
                Thread.Sleep(50);
                due += generatorRate * 0.05;
                for (; due >= 1; due--) Pulse();
            }
        }

        private void Pulse()
        {
            lock (Sync)
            {
                DateTime now = DateTime.Now;
                if (!flowing)
                {
                    flowing = true; eventPulses = 0; warned = closed = false; firstPulse = now;
                }
                eventPulses++; periodPulses++; lastPulse = now;
            }
        }

        // the leak type number of the flow event's rate, in the stand-in's own bands (pulses a second)
        private double Rate()
        {
            double seconds = (lastPulse - firstPulse).TotalSeconds;
            return eventPulses > 1 && seconds > 0 ? (eventPulses - 1) / seconds : 0;
        }

        private static int LeakTypeOf(double rate)
        {
            return rate >= 6 ? 0 : rate >= 1.5 ? 1 : rate >= 0.9 ? 5 : rate >= 0.7 ? 4 : rate >= 0.5 ? 3 : 2;
        }

        private void Buffer()
        {
            lock (Sync)
            {
                if (flowing && periodPulses == 0)
                {
                    if (warned)
                        Leak(0);
                    flowing = false; eventPulses = 0;
                }
                periodPulses = 0;
                int liters = (int)Math.Round(eventPulses * PulseRatio);
                Print(string.Format("GLOBAL EVENT pulse count {0}, {1} Liters", eventPulses, liters));
                if (!flowing)
                    return;
                leakType = LeakTypeOf(Rate());
                Policy policy = InForce();
                int warning, close;
                if (policy.Fixed)
                {
                    warning = policy.Warning; close = policy.Close;
                }
                else if (leakType == 0)
                {
                    close = (int)(VmaxConsump * PulseRatio * 2); warning = (int)(0.8 * close);
                }
                else if (leakType == 1)
                {
                    bool high = Rate() >= 3.5;
                    warning = high ? 80 : 40; close = high ? 100 : 50;
                }
                else return; // adaptive thresholds of minor leaks are the device's own learning
                if (liters >= warning && !warned)
                {
                    warned = true;
                    Leak(2);
                }
                if (liters >= close && !closed)
                {
                    closed = true;
                    Leak(3);
                    Print("Close the valve due to leak");
                    if (policy.AutoShutOff && policy.ValveClose && valveOpen)
                        Valve(false, F("OwnerId", "1"));
                }
            }
        }

        private void Leak(int level)
        {
            Print(string.Format("Leak type {0} level {1}", leakType, level));
            AddRow(false, "OP_EVT_SMG_LEAKDETECT", new[] { F("LeakType", leakType), F("LeakNotificationLevel", level), F("ResponseCode.ResponseCode", "0") });
        }

        // ---------------- console ----------------

        private void Print(string line)
        {
            lines.Enqueue(line);
        }

        private void AcceptConsole()
        {
            var listener = new TcpListener(IPAddress.Loopback, Settings.ConsolePort);
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                console = client.GetStream();
                Run(() => ReadCommands(client.GetStream()));
            }
        }

        private void ReadCommands(Stream stream)
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                    {
                        if (c == '\r' || c == '\n')
                        {
                            if (line.ToString().Trim().Length > 0) commands.Enqueue(line.ToString().Trim());
                            line.Clear();
                        }
                        else line.Append(c);
                    }
            }
            catch (IOException) { }
        }

        private void Write(string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            try { console?.Write(bytes, 0, bytes.Length); } catch (Exception) { console = null; }
            Thread.Sleep(15);
        }

        // one writer: a command's echo, a short pause, its answer (the line the program waits for last),
        // then a quiet spell; device lines and the heartbeat in between
        private void ConsoleWriter()
        {
            DateTime nextHeartbeat = DateTime.Now;
            while (true)
            {
                if (commands.TryDequeue(out string command))
                {
                    Write("SHELL> " + command);
                    Thread.Sleep(200);
                    foreach (string answer in Answer(command))
                        Write(answer);
                    Thread.Sleep(600);
                }
                else if (lines.TryDequeue(out string line))
                {
                    Write(line);
                    Thread.Sleep(300);
                }
                else if (DateTime.Now >= nextHeartbeat && DateTime.Now >= quietUntil)
                {
                    Write("GPRSM heartbeat");
                    nextHeartbeat = DateTime.Now.AddSeconds(3);
                }
                else Thread.Sleep(20);
            }
        }

        private IEnumerable<string> Answer(string command)
        {
            lock (Sync)
            {
                switch (command)
                {
                    case "psw developer": return new[] { "PSW_DEVELOPER" };
                    case "log 2 1 1": return new[] { "GPRSM log level on" };
                    case "status": return new[] { "System Manager Status: FW " + Firmware + ", valve " + (valveOpen ? "OPEN" : "CLOSE") };
                    case "dir": return new[] { "Dir: 3 files" };
                    case "FsErrClr": case "FsErr": return new[] { "No file system errors" };
                    case "fwi": return new[] { "FW_version: " + Firmware };
                    case "vlvind":
                        return new[] { "valve1  close indication - " + (valveOpen ? "FALSE" : "TRUE"),
                                       "valve1  open indication - " + (valveOpen ? "TRUE" : "FALSE") };
                    case "policy": return PolicyPrint();
                    default: return new[] { "Unknown command" };
                }
            }
        }

        // times 3 hours behind the portal's local time, as the program expects them
        private List<string> PolicyPrint()
        {
            var print = new List<string>();
            Policy current = InForce();
            foreach (Policy p in Policies)
            {
                print.Add(new string('*', 57));
                print.Add(KeyValue("Policy Id", p.Id.ToString()));
                print.Add(KeyValue("Policy type", p.Type));
                if (p.Type == "PERIODIC")
                {
                    DateTime start = DateTime.Today + p.StartTime;
                    print.Add(KeyValue("StartTime", start.AddHours(-3).ToString("HH:mm", CultureInfo.InvariantCulture) + ", Duration: " + p.Duration + " minutes."));
                    print.Add(KeyValue("EndTime", start.AddMinutes(p.Duration).AddHours(-3).ToString("HH:mm", CultureInfo.InvariantCulture)));
                }
                else if (p.Type == "ONETIME")
                {
                    print.Add(KeyValue("StartTime", p.Start.AddHours(-3).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture)));
                    print.Add(KeyValue("EndTime", p.End.AddHours(-3).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture)));
                }
                string mode = !p.Fixed ? "Adaptive" : string.Format("{0}, Warning - {1}, Close - {2}", p.Cumulative ? "Cumulative" : "Event Base", p.Warning, p.Close);
                print.Add(KeyValue("Detection Mode", mode));
                print.Add(KeyValue("AutoShutOff", p.AutoShutOff ? "TRUE" : "FALSE"));
                print.Add(KeyValue("Valve Action", p.ValveClose ? "CLOSE" : "OPEN"));
                print.Add(p.Learn ? "Learn" : "Do not learn");
                if (p == current) print.Add("Current");
            }
            print.Add("GPRSM print done");
            return print;
        }

        private static string KeyValue(string key, string value)
        {
            return key.PadRight(15) + "-  " + value;
        }
    }
}
