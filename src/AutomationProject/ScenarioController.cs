/*
 * Drives the scenario runs. init brings up the terminal, then the portal, then the configuration.
 * TextParser walks the edit scenarios in autoEdit.csv and falls back to runBasicTest, which
 * replays BasicTestData.csv, when a scenario expected to pass fails. Both readers parse JSON into
 * maps from test name to an array, wrap each step list in terminal suite setup, teardown and test
 * logging, and pass the steps to executeTest. executeTest sends each step by name to a fresh
 * BuildingBlocksController and compares the result with that step's expected outcome.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeleniumExtras.WaitHelpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AutomationProject
{
    class ScenarioController
    {
        public ScenarioController()
        {
        }

        /// <summary>
        /// Resolves a file under the data folder two levels above the working directory, the same
        /// root Report uses; for example, working directory /a/b/c gives /a/data/autoConfig.csv.
        /// </summary>
        private string getFullPath(string fileName)
        {
            string path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.FullName;
            return Path.Combine(path, "data", fileName);
        }

        /// <summary>
        /// Same root as getFullPath, but with a trailing separator so a file name can be appended
        /// directly.
        /// </summary>
        private string getDirectoryPath(string directoryName)
        {
            string path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.FullName;
            return Path.Combine(path, "data", directoryName) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing, after logging it and showing
        /// a message box, so callers must check for null; other IO errors still propagate.
        /// </summary>
        private TextReader OpenTextFile(string fileName)
        {
            TextReader textReader = null;
            try
            {
                textReader = new StreamReader(fileName);
            }
            catch (FileNotFoundException)
            {
                Report.detailOutput.WriteLine(string.Format("Couldn't find file {0} to open", fileName));
                MessageBox.Show(string.Format("Couldn't find file {0} to open", fileName));
            }
            return textReader;
        }

        /// <summary>
        /// Each stage returns false at the first failure, and the caller then runs closeAll. The
        /// terminal check gets one retry after the user is asked to reset the device.
        /// </summary>
        public async Task<bool> init()
        {
            TerminalControler.startTerminalThread();
            Task<bool> ter = TerminalControler.terminalCheck();
            bool res = await ter;
            if (!res)
            {
                MessageBox.Show("No data recieved in terminal port, please try to do reset from the device ");
                System.Threading.SynchronizationContext.SetSynchronizationContext(null); // under Mono the box leaves a Windows Forms context here, and the awaits below would post to a loop that never runs
                ter = TerminalControler.terminalCheck();
                res = await ter;
                if (!res)
                {
                    return false;
                }
            }
            if (!PortalController.setPortal())
            {
                return false;
            }
            // The two dictionaries are stored in DataBase even when succ is false, so they are set
            // whatever the validation outcome.
            Validation val = new Validation(DateTime.Now);
            (bool succ, Dictionary<string, string> editDict, Dictionary<string, string> pipeConfigDict) = val.configVerification();
            DataBase.editDictionary = editDict;
            DataBase.pipeConfigDictionary = pipeConfigDict;
            return succ;
        }

        /// <summary>
        /// The report writers are closed before the port and browser, so nothing after this call
        /// may write to Report; only the console stays usable.
        /// </summary>
        public void closeAll()
        {
            Report.detailOutput.WriteLine("------------------closing portal and terminal--------------------");
            Report.detailOutput.Close();
            Report.logOut.Close();
            Report.mainOutput.Close();
            TerminalControler.closePort();
            PortalController.CloseBrowser();
            TerminalControler.killTerminalThread();
            Console.WriteLine("closed portal and terminal");
        }

        /// <summary>
        /// autoEdit.csv is read as JSON, not CSV, in this shape: {"name": [x, [step, ...],
        /// {"shouldSuccess": true}]}. Element 1 holds the steps, element 2 holds the expected
        /// outcome, and element 0 is not read. A failure to deserialize ends the run without
        /// running any test.
        /// </summary>
        public async Task TextParser()
        { 
                string configFileName = "autoConfig.csv";
                string editConfigFileName = "autoEdit.csv";
                string configFullPath = getFullPath(configFileName);
                string editConfigFileFullPath = getFullPath(editConfigFileName);
                string editConfigFileJSON = File.ReadAllText(editConfigFileFullPath);
                Dictionary<string, object[]> editConfigDict = JsonConvert.DeserializeObject<Dictionary<string, object[]>>(editConfigFileJSON);
                if (editConfigDict == null)
                {
                    Report.detailOutput.WriteLine("failed to deserialiez dictionary");
                    return;
                }
                object[] editDataArr;
                foreach (var item in editConfigDict)
                {
                    Console.WriteLine("test = {0}", item.Key);
                    Report.detailOutput.WriteLine("test = {0}", item.Key);
                    Report.mainOutput.WriteLine("test={0}", item.Key);
                    // The key comes from the enumeration itself, so the lookup finds it and
                    // editDataArr is the same array as item.Value.
                    if (!editConfigDict.TryGetValue(item.Key, out editDataArr))
                    {
                        Report.detailOutput.WriteLine("cannot get EditData array");
                        return;
                    }
                    // The ?. operator yields null when shouldSuccess is missing, and null is not a
                    // bool, so a missing or non-boolean value stops the whole run here, before any
                    // terminal setup for this test.
                    dynamic shouldSucceed = ((JObject)editDataArr[2])["shouldSuccess"]?.ToObject<object>();
                    bool succ;
                    if (shouldSucceed is bool)
                    {
                        succ = shouldSucceed;
                    }
                    else
                    {
                        Report.detailOutput.WriteLine("shouldFail field must be boolean");
                        return;
                    }
                    Report.detailOutput.WriteLine("EditData:");
                    Report.detailOutput.WriteLine("editData = {0}", editDataArr[1]);
                    // Suite setup and test logging bracket every executeTest call, and the
                    // teardown runs in the reverse order once the result is known.
                    await TerminalControler.initForTestSuite();
                    TerminalControler.startTestLog();
                    bool success = await this.executeTest(((JArray)editDataArr[1]).ToObject<object[]>());
                    await TerminalControler.endForTestSuite();
                    TerminalControler.stopTestLog();
                    // Outcome table: expected pass but failed runs the basic tests and then stops;
                    // expected fail but passed stops at once; a matching result moves on to the
                    // next test.
                    if(succ && !success)
                    {
                        await this.runBasicTest();
                        break;
                    }
                    if(!succ && success)
                    {
                        return;
                    }
                }
        }


        /// <summary>
        /// Reads BasicTestData.csv in the same JSON shape as autoEdit.csv. Unlike TextParser, it
        /// reads shouldSuccess only after running the test, and a non-boolean value is just logged
        /// while the loop continues. It returns true when every test matches its expected outcome
        /// or the file holds no tests.
        /// </summary>
        private async Task<bool> runBasicTest()
        {
            string basicTestFileName = "BasicTestData.csv";
            string basicTestFileFullPath = getFullPath(basicTestFileName);
            string basicTestJSON = File.ReadAllText(basicTestFileFullPath);
            Dictionary<string, object[]> basicTestDictionary = JsonConvert.DeserializeObject<Dictionary<string, object[]>>(basicTestJSON);
            if (basicTestDictionary == null)
            {
                Report.detailOutput.WriteLine("failed to deserialiez dictionary");
                return false;
            }
            object[] basicTestDataArr;
            foreach (var test in basicTestDictionary)
            {
                if (!basicTestDictionary.TryGetValue(test.Key, out basicTestDataArr))
                {
                    Report.detailOutput.WriteLine("cannot get basicTestData array");
                    return false;
                }
                Report.detailOutput.WriteLine("BasicTestData:");
                Report.detailOutput.WriteLine("basicTestData = {0}", basicTestDataArr[1]);
                await TerminalControler.initForTestSuite();
                TerminalControler.startTestLog();
                Task<bool> task = this.executeTest(((JArray)basicTestDataArr[1]).ToObject<object[]>());
                bool success = await task;
                await TerminalControler.endForTestSuite();
                TerminalControler.stopTestLog();
                dynamic shouldSucceed = ((JObject)basicTestDataArr[2])["shouldSuccess"]?.ToObject<object>();
                if (shouldSucceed is bool)
                {
                    // This is true exactly when the expected and actual results differ; for
                    // example, shouldSucceed false and success true reports a failure.
                    if ((shouldSucceed && !success) || (!shouldSucceed && success))
                    {
                        Report.detailOutput.WriteLine("Basic test didn't succeeded.");
                        Report.logOut.WriteLine("Basic test didn't succeeded.");
                        return false;
                    }
                    Report.detailOutput.WriteLine("Basic test succeeded.");
                    Report.logOut.WriteLine("Basic test succeeded.");
                }
                else
                {
                    Report.detailOutput.WriteLine("Problem with shouldFail field at BasicTestData.csv");
                }
            }
            return true;
        }


        /// <summary>
        /// Each step is a JSON object keyed by "step" (the command name, required),
        /// "stepNameAndDescription", "shouldSucceed" (default true) and "optional". The first step
        /// that does not match its expectation stops water, searches for resets and returns false.
        /// If every step passes, including an empty list, only the reset search runs before
        /// returning true.
        /// </summary>
        private async Task<bool> executeTest(object[] steps)
        {
            bool success=false;
            string commandName = "";
            string boolSuccess = "";
            // A new controller per test means no state from a BuildingBlocksController carries
            // over between tests; validationSet runs before any step is invoked.
            BuildingBlocksController bb = new BuildingBlocksController();
            bb.validationSet();
            foreach (var step in steps)
            {
                // Each element is a Newtonsoft token, so ToString yields its JSON text, which is
                // then parsed again into a plain dictionary.
                Dictionary<string, object> command = JsonConvert.DeserializeObject<Dictionary<string, object>>(step.ToString());
                if (command==null)
                {
                    return false;
                }
                commandName = getValueFromDictionary(command, "step");
                string description = getValueFromDictionary(command, "stepNameAndDescription");
                if (description == null)
                    description = "";
                bool shouldSucc = getSuccessStatus(command);
                if (commandName == null)
                {
                    Report.detailOutput.WriteLine("commandName didn't appear in step dictionary");
                    return false;
                }
                bool optional = isOptional(command);
                // The method is invoked even for optional steps, but their task is never awaited,
                // so an optional step's result never affects the test outcome.
                Task<bool> method = bb.InvokeMethod(commandName, command);
                if(optional)
                {
                    continue;
                }
                success = await method;
                // For example, a step with shouldSucceed false whose command returns false is
                // logged as PASS and the loop continues.
                if(!shouldSucc)
                {
                    if(success)
                    {
                        Report.detailOutput.WriteLine("\t\tstep {0} - {1}: FAIL, command wasn't supposed to success", commandName, description);
                        Report.mainOutput.WriteLine("\t\tstep {0} - {1}: FAIL, command wasn't supposed to success", commandName, description);
                        bb.stopWaterForTests();
                        bb.searchForResets();
                        return false;
                    }
                    Report.detailOutput.WriteLine("\t\tstep {0} - {1}: PASS, command wasn't supposed to success and it failed", commandName, description);
                    Report.mainOutput.WriteLine("\t\tstep {0} - {1}: PASS, command wasn't supposed to success and it failed", commandName, description);
                }
                else
                {
                    if(!success)
                    {
                        Report.detailOutput.WriteLine("\t\tstep {0} - {1}: FAIL", commandName, description);
                        Report.mainOutput.WriteLine("\t\tstep {0} - {1}: FAIL", commandName, description);
                        bb.stopWaterForTests();
                        bb.searchForResets();
                        return false;
                    }
                    Report.detailOutput.WriteLine("\t\tstep {0} - {1}: PASS", commandName, description); 
                    Report.mainOutput.WriteLine("\t\tstep {0} - {1} : PASS", commandName, description);
                }
            }
            bb.searchForResets();
            return true;
        }

        /// <summary>
        /// A missing key is logged and returns null. A present value is returned in its ToString
        /// form, so a JSON true becomes "True".
        /// </summary>
        private string getValueFromDictionary(Dictionary<string, object> dictionary, string key)
        {
            if (!dictionary.TryGetValue(key, out object value))
            {
                Report.detailOutput.WriteLine("no key = {0}", key.ToString());
                Console.WriteLine("no key = {0}", key.ToString());
                return null;
            }
            return value.ToString();
        }

        /// <summary>
        /// Returns true only when "optional" is present and its text parses as true;
        /// Boolean.TryParse ignores case, so "true" and "True" both count. A missing or unparsable
        /// value gives false.
        /// </summary>
        private bool isOptional(Dictionary<string, object> dictionary)
        {
            if(dictionary.TryGetValue("optional", out object value))
            {
                if(Boolean.TryParse(value.ToString(), out bool succ))
                {
                    if(succ)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike isOptional, this defaults to true: a missing key or an unparsable value such as
        /// "no" both mean the step is expected to succeed. The key here is "shouldSucceed", while
        /// the test-level key is "shouldSuccess".
        /// </summary>
        private bool getSuccessStatus(Dictionary <string,object> dictionary)
        {
            if(dictionary.TryGetValue("shouldSucceed", out object value))
            {
                if (Boolean.TryParse(value.ToString(), out bool succ))
                {
                    if (succ)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            return true; // default
        }
    }
}
