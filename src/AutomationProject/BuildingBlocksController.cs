/*
 * Runs named test steps, each a public method that takes an argument dictionary and returns
 * Task<bool>, looked up by name through reflection in InvokeMethod. Most steps send a command
 * through PortalController and then check the outcome through the Validation instance on the
 * portal side, the terminal side or both, returning false at the first failed check. validationSet
 * must be called before any step that uses valid, because that field is only assigned there.
 * Static state is shared by every instance: policyDictionary links policy IDs from the
 * policy-setting steps to the IDs used later by deletePolicy and isPolicyCurrent. waterIsOn,
 * waterThread and form1 carry a running water-flow form from injectWaterFlow to the stop methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Threading;
using System.Reflection.Emit;

namespace AutomationProject
{
    class BuildingBlocksController
    {
        /// <summary>
        /// Set true by injectWaterFlow after its 5 second wait and cleared by both stop methods;
        /// while it is false, the stop methods skip press_stop and the thread calls.
        /// </summary>
        static bool waterIsOn = false;

        /// <summary>
        /// Keyed by the ID the portal call returns as Item2, with the ID from terminal verification
        /// as the value; assigning through the indexer means a repeated key overwrites the earlier
        /// entry.
        /// </summary>
        static Dictionary<string, string> policyDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Null until validationSet runs, so every step that calls into it depends on that call
        /// happening first.
        /// </summary>
        Validation valid;

        /// <summary>
        /// Thread that runs the water-flow form's message loop; only injectWaterFlow assigns it.
        /// </summary>
        private static Thread waterThread;

        /// <summary>
        /// Assigned inside the worker thread's lambda, so it stays null until that thread has
        /// constructed the form.
        /// </summary>
        private static TestStation.Form1 form1;

        private static System.Windows.Forms.Application waterapp;

        public BuildingBlocksController() { }

        /// <summary>
        /// Type.GetMethod(string) matches only public methods, by exact case-sensitive name, so the
        /// private helpers below cannot be reached. Names that are unknown or whose method does not
        /// return Task&lt;bool&gt; are logged and give false. The dictionary is passed as the
        /// single parameter, e.g. "reset" runs reset(args).
        /// </summary>
        public async Task<bool> InvokeMethod(string methodName, Dictionary<string, object> args)
        {
            // we read the routine as text and invoke the required method
            MethodInfo theMethod = this.GetType().GetMethod(methodName);
            if (theMethod == null || theMethod.ReturnType != typeof(Task<bool>))
            {
                Report.detailOutput.WriteLine("no building block {0}", methodName);
                return false;
            }
            bool methodResult = await (Task<bool>)theMethod.Invoke(this, new[] { args });

            return methodResult;
        }

        /// <summary>
        /// The portal tuple is (success, key, text for terminal verification). The pair is written
        /// to policyDictionary before res is returned, so an entry is recorded even when
        /// verification reports failure.
        /// </summary>
        public async Task<bool> recurringPolicy(Dictionary<string, object> arguments)
        {
            var portalTup = PortalController.setReccuringPolicy(arguments);
            var res = portalTup.Item1;
            if (!res)
            {
                return false;
            }

            var terminalTup = await valid.policyVerification(portalTup.Item3);
            res = terminalTup.Item1;
            policyDictionary[portalTup.Item2] = terminalTup.Item2;
            return res;
        }

        /// <summary>
        /// Same flow as recurringPolicy, using the exception-policy portal call.
        /// </summary>
        public async Task<bool> exceptionPolicy(Dictionary<string, object> arguments)
        {
            var portalTup = PortalController.setExceptionPolicy(arguments);
            var res = portalTup.Item1;
            if (!res)
            {
                return false;
            }

            var terminalTup = await valid.policyVerification(portalTup.Item3);
            res = terminalTup.Item1;
            policyDictionary[portalTup.Item2] = terminalTup.Item2;
            return res;
        }

        /// <summary>
        /// Same flow as recurringPolicy. The portal's Item3 is logged before the success check, so
        /// it appears in the report even when the portal call failed.
        /// </summary>
        public async Task<bool> defaultPolicy(Dictionary<string, object> arguments)
        {
            var portalTup = PortalController.setDefaultPolicy(arguments);
            Report.detailOutput.WriteLine(portalTup.Item3);
            var res = portalTup.Item1;
            if (!res)
            {
                return false;
            }

            var terminalTup = await valid.policyVerification(portalTup.Item3);
            res = terminalTup.Item1;
            policyDictionary[portalTup.Item2] = terminalTup.Item2;
            return res;
        }

        /// <summary>
        /// Recurring policies are deleted first; if that fails, exception-policy deletion is not
        /// attempted.
        /// </summary>
        public async Task<bool> deleteAllPolicies(Dictionary<string, object> arguments)
        {
            var res = PortalController.deleteAllRecurringPolicies();
            if (!res)
            {
                return false;
            }

            res = PortalController.deleteAllExceptionPolicies();
            return res;
        }


        /// <summary>
        /// Runs synchronously despite the async signature; there is no await.
        /// </summary>
        public async Task<bool> deleteAllRecurringPolicies(Dictionary<string, object> arguments)
        {
            return PortalController.deleteAllRecurringPolicies();
        }
        public async Task<bool> deleteAllExceptionPolicies(Dictionary<string, object> arguments)
        {
            return PortalController.deleteAllExceptionPolicies();
        }

        /// <summary>
        /// Resolves the given policyId through policyDictionary, sends the delete with the resolved
        /// ID, then verifies it. The dictionary entry is left in place after deletion.
        /// </summary>
        public async Task<bool> deletePolicy(Dictionary<string, object> arguments)
        {
            var tup = getOriginalIdOfPolicy(arguments);
            bool res = tup.Item1;
            var fullID = tup.Item2;
            if (!res) { return false; }

            res = PortalController.SendDeletePolicy(fullID);
            if (!res)
            {
                return false;
            }
            return valid.deletePolicyCommandVer(fullID);

        }

        /// <summary>
        /// Waits up to maxWaitTimeout, which defaults to 1 when absent, for Validation to report
        /// the resolved policy as current.
        /// </summary>
        public async Task<bool> isPolicyCurrent(Dictionary<string, object> arguments)
        {
            var tup = getOriginalIdOfPolicy(arguments);
            bool res = tup.Item1;
            var fullID = tup.Item2;
            if (!res) { return false; }

            int waitTimeout = getTimeout(arguments);
            return await valid.currentPolicyCheck(fullID, waitTimeout);
        }

        /// <summary>
        /// Returns (false, null) both when "policyId" is absent and when it has no entry in
        /// policyDictionary. The message box is modal and blocks this step until dismissed,
        /// including when called from isPolicyCurrent.
        /// </summary>
        private (bool, string) getOriginalIdOfPolicy(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("policyId", out obj))
            {
                System.Windows.Forms.MessageBox.Show("Please specify policy ID to delete");
                Report.detailOutput.WriteLine("no policy id in delete policy command");
                return (false, null);
            }

            // Keys are compared as strings, so a numeric policyId such as 7 matches an entry
            // stored under "7".
            var id = obj.ToString();

            string originalId;
            if (!policyDictionary.TryGetValue(id, out originalId))
            {
                Report.detailOutput.WriteLine("no policy is saved with this ID {0}", id);
                return (false, null);
            }

            return (true, originalId);
        }

        /// <summary>
        /// Order is portal command, then portal check, then terminal check; a failure at any stage
        /// ends the step.
        /// </summary>
        public async Task<bool> deleteValveError(Dictionary<string,object> args)
        {
            if (!PortalController.sendDeleteValveError())
            {
                return false;
            }
            var res = valid.deleteValveErrorVerPortal();
            if (!res) { return false; }
            res = await valid.valveErrorDelT();
            return res;
        }
        /// <summary>
        /// Checks the terminal before the portal, the reverse of reset and the valve steps.
        /// </summary>
        public async Task<bool> sendDisable(Dictionary<string, object> args)
        {
            if (!PortalController.sendDisableCommand())
            {
                return false;
            }
            var res = await valid.disableVerTerminal();  
            if (!res) { return false; }
            res = valid.disableVerPortal();
            if (!res) { return false; }
            return true;

        }
        public async Task<bool> sendEnable(Dictionary<string, object> args)
        {
            if (!PortalController.sendEnableCommand())
            {
                return false;
            }
            var res = await valid.enableVerTerminal();  
            if (!res) { return false; }
            res = valid.enableVerPortal();
            if (!res) { return false; }
            return true;
        }

        /// <summary>
        /// maxWaitTimeout is read as seconds here: "30" becomes TimeSpan 30 s, which is 30000 ms. A
        /// missing key gives a 1 second pause.
        /// </summary>
        public async Task<bool> stallProgram(Dictionary<string, object> args)
        {
            int timeout = getTimeout(args);
            await Task.Delay((int)TimeSpan.FromSeconds(timeout).TotalMilliseconds);
            return true;
        }

        public async Task<bool> reset(Dictionary<string,object> args)
        {
            if (!PortalController.sendResetCommand())
            {
                return false;
            }
            var res =  valid.resetVerPortal();
            if (!res) { return false; }
            res = await valid.resetVerTerminal();
            return res;
        }

        /// <summary>
        /// configVerification returns (pass, edit-field values, pipe_config values). A snapshot is
        /// taken before and after the upgrade. Failed config checks are only logged. A mismatch in
        /// the edit fields returns false at once, while the pipe_config comparison alone decides
        /// the final result.
        /// </summary>
        public async Task<bool> upgradeAndConfig(Dictionary<string, object> args)
        {
            Report.detailOutput.WriteLine("comparing product to excel:");
            var configBefore =  valid.configVerification();
            if (!configBefore.Item1)
            {
                Report.detailOutput.WriteLine("configuration check FAILED, but proceeding to version upgrade");
            }
            // Any upgrade failure returns before the second snapshot, so no comparison is made.
            bool upgradeRes = await upgradeVersionInner(args);
            if (!upgradeRes)
            {
                return false;
            }

            Report.detailOutput.WriteLine("comparing product to excel:");
            var configAfter =  valid.configVerification();
            if (!configAfter.Item1)
            {
                Report.detailOutput.WriteLine("configuration check FAILED, but proceeding to comparing config before and after version upgrade/downgrade");
            }

            bool res = valid.dictComparing(configBefore.Item2, configAfter.Item2); // comparing edit fields
            if (!res) { Report.detailOutput.WriteLine("Comparing edit fields before and after upgrade check: FAIL");  return false; }
            else { Report.detailOutput.WriteLine("Comparing edit fields before and after upgrade check: PASS"); }

            res = valid.dictComparing(configBefore.Item3, configAfter.Item3); //comparing pipe_config stuff
            if (!res) { Report.detailOutput.WriteLine("Comparing pipe_config values before and after upgrade check: FAIL"); }
            else { Report.detailOutput.WriteLine("Comparing pipe_config values before and after upgrade check: PASS"); }

            return res;
        }
        /// <summary>
        /// "checkConfiguration" must hold a boxed bool, or the cast throws. When it is absent or
        /// false, the plain upgrade runs without config comparison.
        /// </summary>
        public async Task<bool> changeBuild(Dictionary<string, object> arguments)
        {
            object obj;
            if (arguments.TryGetValue("checkConfiguration", out obj))
            {
                if ((bool)obj)
                {
                    return await upgradeAndConfig(arguments);
                }
            }
            
            return await upgradeVersionInner(arguments);
        }

        /// <summary>
        /// versionDwnSendVerT is started before the portal send, so its task is already running
        /// when the command goes out. It is awaited only after a successful send. Afterwards,
        /// "buildNumber" and "doUpgrade" must both be present, or the indexer throws
        /// KeyNotFoundException, and "doUpgrade" must be a boxed bool.
        /// </summary>
        public async Task<bool> upgradeVersionInner(Dictionary<string, object> arguments)
        {
            var sendTer = valid.versionDwnSendVerT();
            var sent = PortalController.sendDownloadVersion(arguments);
            if (!sent)
            {
                return false;
            }
            var ter = await sendTer;
            if (!ter)
            {
                return false;
            }

            string buildNum = arguments["buildNumber"].ToString();
            bool updown = (bool)arguments["doUpgrade"];
            var res = await valid.downloadVersionVer(buildNum, updown);
            return res;
        }

        /// <summary>
        /// "action" is upper-cased before parsing, so "open" or "Close" are accepted. Enum.TryParse
        /// also accepts numeric strings: "0" gives OPEN and "1" gives CLOSE, while "5" parses to an
        /// undefined value and falls to the default branch. A missing "action" key throws.
        /// </summary>
        public async Task<bool> valveChange(Dictionary<string, object> arguments)
        {
            if (!Enum.TryParse(arguments["action"].ToString().ToUpper(), out DataBase.valveAction act))
                act = (DataBase.valveAction)(-1); // not a valve action: the default case below
            switch (act)
            {
                case DataBase.valveAction.CLOSE: return await closeValve(arguments);
                case DataBase.valveAction.OPEN: return await openValve(arguments);
                default:
                    {
                        Report.detailOutput.WriteLine("not legal valve action");
                        return false;
                    }
            }
        }
        /// <summary>
        /// The "data" value is sent to the portal and then passed unchanged to irrigation
        /// verification.
        /// </summary>
        public async Task<bool> setIrigation(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("data", out obj))
            {
                Report.detailOutput.WriteLine("no data for set irrigation command");
                return false;
            }

            if (!PortalController.sendSetIrrigation(obj.ToString()))
                return false;

            if (!(await valid.setIrrigationVer(obj.ToString())))
                return false;

            return true;
        }

        /// <summary>
        /// When "commandId" is absent, "12345" is used. The same string goes to both the send and
        /// the portal verification, so they refer to the same command. Portal verification runs
        /// before the terminal check.
        /// </summary>
        public async Task<bool> closeValve(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("commandId", out obj))
            {
                obj = "12345";
            }
            if (!PortalController.sendCloseValve(obj.ToString()))
                return false;
            var res = valid.closeValveVerificationPortal(obj.ToString());
            if (!res)
            {
                return false;
            }
            res =  await valid.closeValveVerTerminal();
            return res;
        }

        /// <summary>
        /// Mirrors closeValve, with the same default command ID and the same check order.
        /// </summary>
        public async Task<bool> openValve(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("commandId", out obj))
            {
                obj = "12345";
            }
            if (!PortalController.sendOpenValve(obj.ToString()))
                return false;
            var res = valid.openValveVerificationPortal(obj.ToString());
            if (!res)
            {
                return false;
            }
            res =  await valid.openValveVerTerminal();
            return res;
        }

        /// <summary>
        /// The portal check runs before the terminal check; the terminal check is skipped if the
        /// portal check fails.
        /// </summary>
        public async Task<bool> clearAllLeaks(Dictionary<string, object> arguments)
        {
            if (!PortalController.sendClearLeaks())
            {
                return false;
            }

            var portalRes = valid.clearLeaksVerificationPortal();
            if (!portalRes)
            {
                return false;
            }

            var terminalRes = await valid.clearLeaksVerT();
            return terminalRes;
        }

        /// <summary>
        /// The form gets its own thread because Application.Run blocks that thread in a message
        /// loop until the form closes. The "leakType" name is parsed on that thread with
        /// Enum.Parse, which is case-sensitive, so it must match a member exactly, e.g.
        /// MAJOR_JITTERY. The 5 second delay gives the form time to start before waterIsOn is set.
        /// </summary>
        public async Task<bool> injectWaterFlow(Dictionary<string, object> arguments)
        {
            // Visual styles must be enabled before any form is created for them to apply.
            System.Windows.Forms.Application.EnableVisualStyles();
            form1 = null;
            object obj;
            if (!arguments.TryGetValue("leakType", out obj))
            {
                Report.detailOutput.WriteLine("couldn't start waterflow, no leakType variabre");
                System.Windows.Forms.MessageBox.Show("please specify leakType for water flow");
                return false;
            }
            waterThread = new Thread(() => System.Windows.Forms.Application.Run(form1 = new TestStation.Form1((DataBase.leakType) Enum.Parse(typeof(DataBase.leakType), obj.ToString()))));
            waterThread.Start();
            // A background thread does not keep the process alive once foreground threads end.
            waterThread.IsBackground = true;
            await Task.Delay((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
            waterIsOn = true;
            return true;
        }

        /// <summary>
        /// Asks the form to stop, waits 5 seconds, then aborts its thread and joins it so the
        /// thread has ended before waterIsOn is cleared. It returns true whether or not flow was
        /// running.
        /// </summary>
        public async Task<bool> stopWaterFlow(Dictionary<string, object> arguments)
        {
            if (waterIsOn)
            {
                form1.press_stop();
                await Task.Delay((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
                waterThread.Abort();
                waterThread.Join();
            }
            waterIsOn = false;
            return true;
        }

        /// <summary>
        /// Synchronous variant of stopWaterFlow without the 5 second wait between press_stop and
        /// the abort.
        /// </summary>
        public void stopWaterForTests()
        {
            if (waterIsOn)
            {
                form1.press_stop();
                waterThread.Abort();
                waterThread.Join();
            }
            waterIsOn = false;
        }

        public async Task<bool> deleteWaitingCommands(Dictionary<string, object> arguments)
        {
            return PortalController.deleteWaiting();
        }

        /// <summary>
        /// Defaults to 1 when "maxWaitTimeout" is absent. int.Parse throws on a non-integer value
        /// such as "2.5" or "abc".
        /// </summary>
        private int getTimeout(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("maxWaitTimeout", out obj))
            {
                return 1;
            }

            return int.Parse(obj.ToString());
        }

        /// <summary>
        /// Returns null after a modal message box when "expectedResult" is missing; every caller
        /// checks for null and fails the step.
        /// </summary>
        private string getExpectedResult(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("expectedResult", out obj))
            {
                System.Windows.Forms.MessageBox.Show("Please specify expected result for validation");
                Report.detailOutput.WriteLine("no expected result for validation");
                return null;
            }

            return obj.ToString();
        }

        /// <summary>
        /// Same contract as getExpectedResult, for the "command" key.
        /// </summary>
        private string getCommand(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("command", out obj))
            {
                System.Windows.Forms.MessageBox.Show("Please specify command to send for teminal validation");
                Report.detailOutput.WriteLine("no command for teminal validation");
                return null;
            }

            return obj.ToString();
        }

        public async Task<bool> searchInPortal(Dictionary<string, object> arguments)
        {            
            int waitTimeout = getTimeout(arguments);
            string wantedCommand = getExpectedResult(arguments);
            if (wantedCommand == null) { return false; }
            return await valid.validateInPortal(wantedCommand, waitTimeout);
        }

        /// <summary>
        /// setTerminal is awaited before the arguments are read, so it runs even when
        /// expectedResult turns out to be missing.
        /// </summary>
        public async Task<bool> searchInTerminal(Dictionary<string, object> arguments)
        {
            await TerminalControler.setTerminal();
            int waitTimeout = getTimeout(arguments);
            string resultToGet = getExpectedResult(arguments);
            if (resultToGet == null) { return false; }
            return await valid.validateInTerminal(resultToGet, waitTimeout);
        }

        public async Task<bool> freeSearchInTerminal(Dictionary<string, object> arguments)
        {
            int waitTimeout = getTimeout(arguments);
            string wantedWord = getExpectedResult(arguments);
            if (wantedWord == null) { return false; }
            string resultForPrint = "Search in terminal " + wantedWord + " with timeout: " + waitTimeout.ToString();
            return await valid.validateInTerminalFree(wantedWord, waitTimeout);
        }

        /// <summary>
        /// Both helpers run before the null check, so if both keys are missing, two message boxes
        /// appear in turn.
        /// </summary>
        public async Task<bool> sendCommandInterminal(Dictionary<string, object> arguments)
        {
            
            int waitTimeout = getTimeout(arguments);
            string expectedResult = getExpectedResult(arguments);
            string command = getCommand(arguments);
            if (expectedResult == null || command == null) { return false; }
            string resultForPrint = "Send command in terminal " + command + " with timeout: " + waitTimeout.ToString() + " and expected result " + expectedResult;
            return await valid.sendCommandInTerminal(command, expectedResult, waitTimeout); 
        }

        /// <summary>
        /// Needs both "valveNumber" and "expectedIndication"; either one missing fails the step
        /// before Validation is called.
        /// </summary>
        public async Task<bool> indicationsCheck(Dictionary<string, object> arguments)
        {
            object obj;
            if (!arguments.TryGetValue("valveNumber", out obj))
            {
                Report.detailOutput.WriteLine("valve number isn't specifed in indications check");
                return false;
            }
            var valveNum = obj.ToString();

            object obj2;
            if (!arguments.TryGetValue("expectedIndication", out obj2))
            {
                Report.detailOutput.WriteLine("valve number isn't specifed in indications check");
                return false;
            }
            var expectedInd = obj2.ToString();

            return await valid.indicationsCheck(valveNum, expectedInd);
        }

        /// <summary>
        /// These four steps pass maxWaitTimeout, default 1, directly to TerminalControler.
        /// </summary>
        public async Task<bool> consumptionGoesUp(Dictionary<string, object> arguments)
        {
            int waitTimeout = getTimeout(arguments);
            return await TerminalControler.consumptionUp(waitTimeout);
        }

        public async Task<bool> consumptionIsZero(Dictionary<string, object> arguments)
        {
            int waitTimeout = getTimeout(arguments);
            return await TerminalControler.BufferIsZero(waitTimeout);
        }

        public async Task<bool> consumptionResets(Dictionary<string, object> arguments)
        {
            int waitTimeout = getTimeout(arguments);
            return await TerminalControler.consumptionResets(waitTimeout);
        }
        public async Task<bool> waitForNextBuffer(Dictionary<string, object> arguments)
        {
            int waitTimeout = getTimeout(arguments);
            return await TerminalControler.waitForNextBuffer(waitTimeout);
        }

        /// <summary>
        /// Synchronous, and not a step InvokeMethod can run, since it neither takes the dictionary
        /// nor returns Task&lt;bool&gt;.
        /// </summary>
        public bool searchForResets()
        {
            return valid.searchForResets();
        }

        /// <summary>
        /// Each call replaces valid with a new Validation built from the current time, discarding
        /// the previous one.
        /// </summary>
        public void validationSet()
        {
            valid = new Validation(DateTime.Now);
        }
    }
}
