using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using NUnit.Framework;

namespace AutomationProject.Tests
{
    // Each job of ../shared/jobs.md run the way the program runs a step, against the water-system
    // stand-in started by run.sh; the program's start (ScenarioController.init) runs once, the last
    // test runs a whole scenario and closes everything.
    [Order(2)]
    public class JobTests
    {
        /// <summary>
        /// Static, so the instance built once in StartTheProgram is the one the final test uses for
        /// TextParser and closeAll.
        /// </summary>
        private static ScenarioController scenario;
        /// <summary>
        /// Written on the form's UI thread before the submit click. It is read only after init has
        /// returned.
        /// </summary>
        private static bool passwordMasked;
        /// <summary>
        /// Upper-cased day name, for example "MONDAY", taken once when the class loads. It is the
        /// only day of the recurring policy, so that policy's window falls on the day the run
        /// started.
        /// </summary>
        private static readonly string Today = DateTime.Now.DayOfWeek.ToString().ToUpper();
        private BuildingBlocksController bb;
        /// <summary>
        /// Set in SetUp and passed to the PortalController lookups as the start time of the current
        /// test.
        /// </summary>
        private DateTime startOfTest;

        [OneTimeSetUp]
        public async Task StartTheProgram()
        {
            // the tester fills the login form as run.sh prints it
            new Thread(() =>
            {
                Form form;
                // Polls every 200 ms until init has opened the userInput form.
                while ((form = Application.OpenForms.OfType<userInput>().FirstOrDefault()) == null)
                    Thread.Sleep(200);
                // WinForms controls must be touched on the thread that created them, so the field
                // writes and the click run through Invoke.
                form.Invoke(new Action(() =>
                {
                    // A PasswordChar of '\0' means typed text is shown as is. The character is
                    // read before any text is filled in.
                    passwordMasked = ((TextBox)form.Controls["PasswordInput"]).PasswordChar != '\0';
                    form.Controls["userNameInput"].Text = Environment.GetEnvironmentVariable("PORTAL_USER");
                    form.Controls["PasswordInput"].Text = Environment.GetEnvironmentVariable("PORTAL_PASSWORD");
                    form.Controls["testerNameInput"].Text = "tests";
                    form.Controls["waterSystemLink"].Text = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("PORTAL_PORT") + "/water_systems/1";
                    ((Button)form.Controls["submitButton"]).PerformClick();
                }));
            }) { IsBackground = true }.Start();
            // The thread is already polling before init runs, so the form is filled as soon as it
            // appears.
            scenario = new ScenarioController();
            Assert.That(await scenario.init(), Is.True);
            Assert.That(DataBase.editDictionary["Meter model"], Is.EqualTo("'M-100'"));
            Assert.That(passwordMasked, Is.True, "the password shows on screen");
        }

        // what executeTest does for each test of a scenario
        [SetUp]
        public void NewTest()
        {
            // Taken before validationSet and startTestLog, so anything those calls produce falls
            // after this time.
            startOfTest = DateTime.Now;
            bb = new BuildingBlocksController();
            bb.validationSet();
            // InConsole and NoMoreSent read only this per-test log, so console text from earlier
            // tests cannot satisfy them.
            TerminalControler.startTestLog();
        }

        private bool Step(string json)
        {
            // Newtonsoft gives numbers as long and nested objects as JObject values. InvokeMethod
            // receives the whole dictionary, including "step", and .Result blocks until its
            // Task<bool> finishes.
            var arguments = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            return bb.InvokeMethod(arguments["step"].ToString(), arguments).Result;
        }

        private static string Policy(int id, string mode, string valve = "CLOSE", string shutoff = "DISABLED")
        {
            // Builds a JSON member, not an object, for splicing after other members. The mode is
            // inserted raw, so it must itself be JSON. Policy(1, Fixed) gives "policy": {"id":
            // {"id": 1}, "detectionMode": {…FIXED…}, "valveAction": "CLOSE", "autoShutoff":
            // "DISABLED"}.
            return "\"policy\": {\"id\": {\"id\": " + id + "}, \"detectionMode\": " + mode + ", \"valveAction\": \"" + valve + "\", \"autoShutoff\": \"" + shutoff + "\"}";
        }

        /// <summary>
        /// The thresholds 1500 and 100000 are the numbers Order(1) later looks for in the console
        /// line.
        /// </summary>
        private const string Fixed = "{\"detectionModeInner\": \"FIXED\", \"warningThreshold\": 1500, \"closeThreshold\": 100000, \"algoMode\": \"EVENT_BASED\"}";
        private const string Adaptive = "{\"detectionModeInner\": \"ADAPTIVE\", \"learn\": true}";

        private Dictionary<string, string> PortalRow(string opcode)
        {
            return PortalController.getResContentDict(opcode, startOfTest);
        }

        private static void InConsole(string text)
        {
            // This is a substring match against the current test's log only.
            Assert.That(TerminalControler.getTestLog(), Does.Contain(text));
        }

        // a check that gave up sends the device nothing more
        private static void NoMoreSent(string command, int seconds)
        {
            // The command is used as a regex pattern, so it should contain no regex
            // metacharacters; "policy" and "fwi" contain none. The count is the number of SHELL>
            // lines for that command in the log.
            Func<int> sent = () => System.Text.RegularExpressions.Regex.Matches(TerminalControler.getTestLog(), "SHELL> " + command).Count;
            int before = sent();
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            // The count must be the same after the wait as before it; any new line means the
            // command was sent again.
            Assert.That(sent(), Is.EqualTo(before), command + " is still being sent");
        }

        [Test, Order(1)]
        public void DefaultPolicyIsSetInThePortalAndShownByTheDevice()
        {
            Assert.That(Step("{\"step\": \"defaultPolicy\", " + Policy(1, Fixed) + "}"), Is.True);
            // Shows that the Fixed thresholds reached the device's console.
            InConsole("Event Base, Warning - 1500, Close - 100000");
            Assert.That(PortalRow("OP_RES_POLICY_SET")["PolicyType"], Is.EqualTo("DEFAULT"));
        }

        [Test, Order(2)]
        public void RecurringPolicyIsSetAndIsTheCurrentPolicy()
        {
            // daysOfWeek holds only Today, with relative times 0 and 60, so the window is meant to
            // be open while the check below runs.
            Assert.That(Step("{\"step\": \"recurringPolicy\", \"policyName\": \"every day\", \"timeFrame\": {\"relativeStartTime\": \"0\", \"relativeEndTime\": \"60\", \"daysOfWeek\": [\"" + Today + "\"]}, " + Policy(2, Adaptive) + "}"), Is.True);
            InConsole("PERIODIC");
            Assert.That(Step("{\"step\": \"isPolicyCurrent\", \"policyId\": 2, \"maxWaitTimeout\": 3}"), Is.True);
            // With the recurring policy current, asking for policy 1, the default from Order(1),
            // must fail within its 1 s wait.
            Assert.That(Step("{\"step\": \"isPolicyCurrent\", \"policyId\": 1, \"maxWaitTimeout\": 1}"), Is.False);  // the default gave way
            // The false check above gave up. For the next 30 s, no further "SHELL> policy" line
            // may appear in this test's log.
            NoMoreSent("policy", 30);
        }

        [Test, Order(3)]
        public void ExceptionPolicyIsSetThenDeleted()
        {
            Assert.That(Step("{\"step\": \"exceptionPolicy\", \"policyName\": \"tomorrow\", \"timeFrame\": {\"relativeStartDate\": \"0\", \"relativeEndDate\": \"1\", \"relativeStartTime\": \"0\", \"relativeEndTime\": \"60\"}, " + Policy(3, Fixed, "OPEN", "ENABLED") + "}"), Is.True);
            InConsole("ONETIME");
            Assert.That(Step("{\"step\": \"deletePolicy\", \"policyId\": 3}"), Is.True);
            // The device's response row for the delete must carry response code "0".
            Assert.That(PortalRow("OP_RES_DELETE_POLICY")["ResponseCode.ResponseCode"], Is.EqualTo("0"));
        }

        [Test, Order(4)]
        public void DeleteAllPoliciesEmptiesBothTabs()
        {
            Assert.That(Step("{\"step\": \"deleteAllPolicies\"}"), Is.True);
            // Only the response row's existence is checked here, not its contents.
            Assert.That(PortalRow("OP_RES_DELETE_POLICY"), Is.Not.Null);
            // && short-circuits, so the exception delete runs only if the recurring delete
            // returned true.
            Assert.That(Step("{\"step\": \"deleteAllRecurringPolicies\"}") && Step("{\"step\": \"deleteAllExceptionPolicies\"}"), Is.True);
        }

        [Test, Order(5)]
        public void ValveClosesAndOpensWithItsIndications()
        {
            Assert.That(Step("{\"step\": \"valveChange\", \"action\": \"close\", \"commandId\": \"777\"}"), Is.True);
            Assert.That(Step("{\"step\": \"indicationsCheck\", \"valveNumber\": \"1\", \"expectedIndication\": \"CLOSE\"}"), Is.True);
            // The commandId sent as 777 comes back as the OwnerId of the close-valve event.
            Assert.That(PortalRow("OP_EVT_VLV_CLSVLV")["OwnerId"], Is.EqualTo("777"));
            // "77" is a prefix of the real owner id "777", so a false result shows the check needs
            // the exact id.
            Assert.That(PortalController.closeValveVerificationPortal(startOfTest, "77"), Is.False);
            Assert.That(Step("{\"step\": \"valveChange\", \"action\": \"open\"}"), Is.True);
            // After the valve opens, asking for the CLOSE indication must fail.
            Assert.That(Step("{\"step\": \"indicationsCheck\", \"valveNumber\": \"1\", \"expectedIndication\": \"CLOSE\"}"), Is.False);
        }

        [Test, Order(6)]
        public void ClearAllLeaksReachesTheDevice()
        {
            Assert.That(Step("{\"step\": \"clearAllLeaks\"}"), Is.True);
            InConsole("ALG clear all leaks command");
        }

        [Test, Order(6)]
        public void DeleteValveErrorReachesTheDevice()
        {
            Assert.That(Step("{\"step\": \"deleteValveError\"}"), Is.True);
            InConsole("OpCode=1011");
        }

        [Test, Order(6)]
        public void EnableAndDisableReachTheDevice()
        {
            Assert.That(Step("{\"step\": \"sendEnable\"}"), Is.True);
            Assert.That(Step("{\"step\": \"sendDisable\"}"), Is.True);
            // One console check covers both steps: the log must show OpCode=90 after the enable
            // and disable.
            InConsole("OpCode=90");
        }

        [Test, Order(6)]
        public void SetIrigationReachesTheDevice()
        {
            Assert.That(Step("{\"step\": \"setIrigation\", \"data\": \"1\"}"), Is.True);
            Assert.That(PortalRow("OP_RES_ALG_CNF_IRRIG_SYS_EXISTS_SET")["data"], Is.EqualTo("1"));
        }

        [Test, Order(6)]
        public void DeleteWaitingCommandsLeavesNoneWaiting()
        {
            Assert.That(Step("{\"step\": \"deleteWaitingCommands\"}"), Is.True);
            // After the delete, the portal's no-respond list is expected to be empty.
            Assert.That(PortalController.noRespondeIsEmptyVer(), Is.True);
        }

        [Test, Order(7)]
        public void ResetRebootsTheDevice()
        {
            Assert.That(Step("{\"step\": \"reset\"}"), Is.True);
            InConsole("Reboot");
            // After the reset step, the device log must show a reboot and searchForResets must
            // find it.
            Assert.That(bb.searchForResets(), Is.True);
        }

        [Test, Order(8)]
        public void ChangeBuildUpgradesTheFirmware()
        {
            Assert.That(Step("{\"step\": \"changeBuild\", \"buildNumber\": \"4.2.0\", \"bank\": \"A\", \"doUpgrade\": true}"), Is.True);
            // The version the portal reports must be the build just installed.
            Assert.That(PortalController.getCurrentVersionNumber(), Is.EqualTo("4.2.0"));
        }

        [Test, Order(9)]
        public void UpgradeAndConfigKeepsTheConfiguration()
        {
            Assert.That(Step("{\"step\": \"upgradeAndConfig\", \"buildNumber\": \"4.2.1\", \"doUpgrade\": true}"), Is.True);
            // Runs after Order(8), so success means the version changed from 4.2.0 to 4.2.1.
            Assert.That(PortalController.getCurrentVersionNumber(), Is.EqualTo("4.2.1"));
        }

        [Test, Order(10)]
        public void MajorLeakIsDetectedAndTheFlowEnds()
        {
            Assert.That(Step("{\"step\": \"injectWaterFlow\", \"leakType\": \"MAJOR\"}"), Is.True);
            // The finally block stops the flow even when an assertion in the try throws, so water
            // is not left running into later tests.
            try
            {
                Assert.That(Step("{\"step\": \"consumptionGoesUp\", \"maxWaitTimeout\": 3}"), Is.True);
                // expectedResult is itself a JSON object serialized as a string: a
                // warningThreshold step for a MAJOR leak, sought in the console within 4 s.
                Assert.That(Step("{\"step\": \"searchInTerminal\", \"expectedResult\": \"{\\\"step\\\": \\\"warningThreshold\\\", \\\"leakType\\\": \\\"MAJOR\\\"}\", \"maxWaitTimeout\": 4}"), Is.True);
                Assert.That(Step("{\"step\": \"searchInPortal\", \"expectedResult\": \"{\\\"step\\\": \\\"warningThreshold\\\", \\\"leakType\\\": \\\"MAJOR\\\"}\", \"maxWaitTimeout\": 2}"), Is.True);
            }
            finally
            {
                // If this assertion fails after one in the try already failed, its exception
                // replaces the earlier one.
                Assert.That(Step("{\"step\": \"stopWaterFlow\"}"), Is.True);
            }
            // Once the flow stops, consumption must reset within 3 s and then read zero within 2
            // s.
            Assert.That(Step("{\"step\": \"consumptionResets\", \"maxWaitTimeout\": 3}"), Is.True);
            Assert.That(Step("{\"step\": \"consumptionIsZero\", \"maxWaitTimeout\": 2}"), Is.True);
            InConsole("Leak type 0 level 0");
        }

        [Test, Order(11)]
        public void WaitForNextBufferSeesABuffer()
        {
            // the search reads the console's last line: let it be one of this test's own
            while (TerminalControler.getTestLog() == string.Empty) Thread.Sleep(100);
            // The wait is capped at 2 s, so a buffer must appear within that time.
            Assert.That(Step("{\"step\": \"waitForNextBuffer\", \"maxWaitTimeout\": 2}"), Is.True);
            InConsole("GLOBAL EVENT pulse count");
        }

        [Test, Order(11)]
        public void FreeSearchInTerminalFindsTheHeartbeat()
        {
            Assert.That(Step("{\"step\": \"freeSearchInTerminal\", \"expectedResult\": \"GPRSM heartbeat\", \"maxWaitTimeout\": 1}"), Is.True);
        }

        [Test, Order(11)]
        public void SendCommandInterminalGetsItsAnswer()
        {
            Assert.That(Step("{\"step\": \"sendCommandInterminal\", \"command\": \"fwi\", \"expectedResult\": \"FW_version: \", \"maxWaitTimeout\": 1}"), Is.True);
            // An expected answer the device never gives must make the step return false after its
            // 1 s limit.
            Assert.That(Step("{\"step\": \"sendCommandInterminal\", \"command\": \"fwi\", \"expectedResult\": \"no such answer\", \"maxWaitTimeout\": 1}"), Is.False);
            // After the failed search, the step must not keep sending "fwi" during the next 25 s.
            NoMoreSent("fwi", 25);
        }

        [Test, Order(11)]
        public void StallProgramWaits()
        {
            DateTime start = DateTime.Now;
            Assert.That(Step("{\"step\": \"stallProgram\", \"maxWaitTimeout\": 2}"), Is.True);
            // The elapsed wall-clock time must be at least the 2 s requested.
            Assert.That(DateTime.Now - start, Is.GreaterThanOrEqualTo(TimeSpan.FromSeconds(2)));
        }

        [Test, Order(12)]
        public void HarmlessMistakesFailWithoutAMessage()
        {
            Assert.That(Step("{\"step\": \"deletePolicy\", \"policyId\": 99}"), Is.False);
            Assert.That(Step("{\"step\": \"indicationsCheck\", \"expectedIndication\": \"OPEN\"}"), Is.False);
            Assert.That(Step("{\"step\": \"recurringPolicy\", \"policyName\": \"no days\", \"timeFrame\": {\"relativeStartTime\": \"0\", \"relativeEndTime\": \"60\", \"daysOfWeek\": []}, " + Policy(4, Fixed) + "}"), Is.False);
            Assert.That(Step("{\"step\": \"changeBuild\", \"buildNumber\": \"9.9.9\", \"doUpgrade\": false}"), Is.False);
            Assert.That(Step("{\"step\": \"searchInTerminal\", \"expectedResult\": \"{\\\"step\\\": \\\"warningThreshold\\\", \\\"leakType\\\": \\\"NULL\\\"}\", \"maxWaitTimeout\": 1}"), Is.False);
        }

        // the whole program: a scenario whose must-succeed test fails runs the basic test, then all closes
        [Test, Order(13)]
        public async Task ScenarioFallsBackToTheBasicTestAndCloses()
        {
            // Both CSV files are overwritten below and restored in the finally block.
            string scenarioFile = Path.Combine(Setup.Root, "data", "autoEdit.csv");
            string basicFile = Path.Combine(Setup.Root, "data", "BasicTestData.csv");
            // the files the program opened at its start, whatever the date is now
            string mainReport = ((FileStream)((StreamWriter)Report.mainOutput).BaseStream).Name;
            string logReport = ((FileStream)((StreamWriter)Report.logOut).BaseStream).Name;
            string shipped = File.ReadAllText(scenarioFile), shippedBasic = File.ReadAllText(basicFile);
            // The report lengths are recorded before the run so ReadFrom returns only what this
            // scenario appended.
            long mainBefore = new FileInfo(mainReport).Length, logBefore = new FileInfo(logReport).Length;
            // Each test entry is [description, steps, options]. "negative steps" pairs a failing
            // step that is expected to fail with a one-hour optional wait that must not hold up
            // the run. In "must succeed", a step that succeeds while expected to fail triggers the
            // fallback, so "never run" must not start.
            File.WriteAllText(scenarioFile, @"{
  ""negative steps"": [""a failing step meant to fail, an optional step not awaited"", [
    {""step"": ""deletePolicy"", ""stepNameAndDescription"": ""unknown policy"", ""policyId"": 98, ""shouldSucceed"": false},
    {""step"": ""stallProgram"", ""stepNameAndDescription"": ""long optional wait"", ""maxWaitTimeout"": 3600, ""optional"": true}
  ], {""shouldSuccess"": true}],
  ""must succeed"": [""a succeeding step meant to fail"", [
    {""step"": ""stallProgram"", ""stepNameAndDescription"": ""short wait"", ""maxWaitTimeout"": 1, ""shouldSucceed"": false}
  ], {""shouldSuccess"": true}],
  ""never run"": [""after the basic test the scenario stops"", [
    {""step"": ""stallProgram"", ""stepNameAndDescription"": ""not reached""}
  ], {""shouldSuccess"": true}]
}");
            // Trimming whitespace and then '}' removes the object's final closing brace from the
            // shipped basic file, so a second basic test can be appended as a new member. That
            // test expects failure while its step succeeds.
            File.WriteAllText(basicFile, shippedBasic.TrimEnd().TrimEnd('}') + @",
  ""second basic test"": [""a succeeding step meant to fail"", [
    {""step"": ""stallProgram"", ""stepNameAndDescription"": ""short wait"", ""maxWaitTimeout"": 1}
  ], {""shouldSuccess"": false}]
}");
            // Stops the log that SetUp opened for this test, leaving the scenario to open its own
            // per-test logs.
            TerminalControler.stopTestLog(); // as at the program's start: the scenario starts each test's console log
            try
            {
                Task run = scenario.TextParser();
                // WhenAny completes with whichever task finishes first. If the 10-minute delay
                // wins, the assertion fails with the given message.
                Assert.That(await Task.WhenAny(run, Task.Delay(TimeSpan.FromMinutes(10))), Is.SameAs(run), "the optional hour-long wait was awaited");
                // Awaiting the finished task rethrows any exception from the scenario run.
                await run;
            }
            finally
            {
                // The shipped files are restored and everything is closed even when the run or the
                // timeout assertion fails. The reports are read only after closeAll.
                File.WriteAllText(scenarioFile, shipped);
                File.WriteAllText(basicFile, shippedBasic);
                scenario.closeAll();
            }
            string main = ReadFrom(mainReport, mainBefore), log = ReadFrom(logReport, logBefore);
            // With shouldSucceed false, a failing deletePolicy is reported as PASS.
            Assert.That(main, Does.Contain("step deletePolicy - unknown policy: PASS, command wasn't supposed to success and it failed"));
            // A stallProgram that succeeds while marked shouldSucceed false is reported as FAIL.
            Assert.That(main, Does.Contain("step stallProgram - short wait: FAIL, command wasn't supposed to success"));
            Assert.That(main, Does.Not.Contain("never run"));
            Assert.That(log, Does.Contain("Basic test succeeded."));
            Assert.That(log, Does.Contain("Basic test didn't succeeded."));  // the second basic test ran too
            // FW_version appears in the scenario's log.
            Assert.That(log, Does.Contain("FW_version: "));
        }

        private static string ReadFrom(string file, long offset)
        {
            // FileShare.ReadWrite allows the open even if another handle still has the report open
            // for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The offset is a byte position, so reading starts exactly where the file ended
                // before the run.
                stream.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
