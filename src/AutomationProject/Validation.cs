/*
 * Checks the outcome of test steps against a web portal, through PortalController, and a device
 * terminal, through TerminalControler, writing pass or fail lines to Report.detailOutput and often
 * the console. Most portal checks poll through PortalController.WaitAndRefresh, usually with the
 * start time captured by the constructor. The policy check passes the portal check first, then
 * reads the terminal's policy list and compares the entry with the same id field by field through
 * a chain of private helpers, all built on getDictionaryValue so a missing key gives a flag rather
 * than an exception. currentPolicyCheck races a polling loop against a timeout.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.DevTools;

namespace AutomationProject
{
    /// <summary>
    /// One instance serves one test run; the start time given to the constructor is reused by every
    /// portal check that takes it, so create a new instance for a new run.
    /// </summary>
    class Validation
    {
        public bool policySuccess;
        /// <summary>
        /// Set once in the constructor and passed to most WaitAndRefresh calls and to
        /// validateCommand and resetEventSearch; versionNumberVerification and noRespondeVer call
        /// WaitAndRefresh without it.
        /// </summary>
        private DateTime startOfTest;
        public bool policyStatus = false;
        public Validation(DateTime startTime)
        {
            startOfTest = startTime;
        }
        //the function check the policy case
        //first we check that there is the policy in the portal
        //second we check the policy in the terminal
        public async Task<(bool, string)> policyVerification(Dictionary<string, string> policyPortal)
        {
            // Returns (comparison result, policy id) on success and (false, null) when the portal
            // check fails or the terminal list is null. The id is read from
            // PortalController.currentPolicy only after the portal check passes.
            var resPortal = PortalController.WaitAndRefresh(20, 20, PortalController.policyVerPortal, startOfTest);
            if (resPortal == true)
            {
                string policyId = PortalController.currentPolicy;
                var setTerminal = TerminalControler.setTerminal();
                bool setTer = await setTerminal;
                // A failed terminal setup is only logged; parsing still runs, so a null list below
                // is where such a failure usually ends the check.
                if (setTer == false)
                {
                    Console.WriteLine("couldn't set terminal");
                    Report.detailOutput.WriteLine("couldn't set terminal");
                }
                var terVer = TerminalControler.parsePolicy();
                List<Dictionary<string, string>> resT = await terVer;
                // A null list means the terminal policies could not be parsed; the id is dropped
                // from the result even though the portal part passed.
                if (resT == null)
                {
                    return (false, null);
                }
                else
                {
                    // The id is returned together with the result even when the comparison fails,
                    // so a caller can still refer to the policy.
                    bool policyComparingResult = comparePortalAndTerminalPolicy(policyPortal, resT, policyId);
                    return (policyComparingResult, policyId);
                }
            }
            Console.WriteLine("------------------- policy set policy: fail -----------------------------");
            Report.detailOutput.WriteLine("portal set policy: fail");
            return (false, null);

        }

        /// <summary>
        /// Uses the first terminal entry whose "Policy Id" equals policyId exactly, case-sensitive;
        /// entries without that key are skipped, later entries with the same id are never examined,
        /// and no match or an empty list gives false.
        /// </summary>
        private bool comparePortalAndTerminalPolicy(Dictionary<string, string> policyPortal, List<Dictionary<string, string>> terminalPolicies, string policyId)
        {

            foreach (Dictionary<string, string> m in terminalPolicies)
            {
                var (resBool, IdValue) = getDictionaryValue(m, "Policy Id");
                if (resBool)
                {
                    if (IdValue.Equals(policyId))
                    {
                        return compareDictionariesPolicy(policyPortal, m);

                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Checks fields in a fixed order and returns false at the first mismatch. A field missing
        /// on either side is mostly treated as a pass: checkEqualField returns true for it, and the
        /// mode, shut-off and valve checks run only when both sides have the key.
        /// </summary>
        private bool compareDictionariesPolicy(Dictionary<string, string> policyPortal, Dictionary<string, string> policyTerminal)
        {
            var (resBool, policyTypeVal) = getDictionaryValue(policyPortal, "Policy type");
            // checkEqualField passes when "Policy type" is missing, so the !resBool test is what
            // rejects a portal policy without a type; it also keeps the ToUpper calls below off a
            // null value.
            if (!checkEqualField(policyPortal, policyTerminal, "Policy type") || !resBool)
            {
                return false;
            }
            // The type is matched case-insensitively here, though checkEqualField above already
            // required identical text on both sides. ONETIME needs equal StartTime and EndTime,
            // PERIODIC only StartTime, and any other type skips the time checks.
            if (policyTypeVal.ToUpper().Equals("ONETIME"))
            {
                if (!checkEqualField(policyPortal, policyTerminal, "StartTime"))
                {
                    return false;
                }
                if (!checkEqualField(policyPortal, policyTerminal, "EndTime"))
                {
                    return false;
                }
            }
            else if (policyTypeVal.ToUpper().Equals("PERIODIC"))
            {
                if (!checkEqualField(policyPortal, policyTerminal, "StartTime"))
                {
                    return false;
                }
            }
            //compare values with modes
            string key = "Detection Mode";
            var (resB, modePortalVal) = getDictionaryValue(policyPortal, key);
            var (resB2, modeTerminalValue) = getDictionaryValue(policyTerminal, key);
            if (resB && resB2)
            {
                // Accepts a portal FIXED mode whose terminal text contains "Cumulative" or "Event
                // Base", or two modes equal ignoring case. Example: portal "fixed" with terminal
                // "FIXED" passes by the last clause; portal "Fixed" with terminal "cumulative"
                // fails, because Contains is case-sensitive.
                if ((((modePortalVal.ToUpper().Equals("FIXED")) && (modeTerminalValue.Contains("Cumulative")))|| ((modePortalVal.ToUpper().Equals("FIXED")) && (modeTerminalValue.Contains("Event Base"))))||(modePortalVal.ToUpper().Equals(modeTerminalValue.ToUpper())))
                { }
                else
                {
                    Report.detailOutput.WriteLine("detection mode is different in portal {0} and terminal {1}", modePortalVal, modeTerminalValue);
                    return false;
                }
                // For FIXED the terminal thresholds are not separate keys; they are parsed out of
                // the terminal's Detection Mode text.
                if (modePortalVal.ToUpper().Equals("FIXED"))
                {
                    if (compareFixedThresholds(policyPortal, modeTerminalValue))
                    {

                    }
                    else return false;
                }
            }
            // The same tuple variables are reused for each later key. Only DISABLED with FALSE and
            // ENABLED with TRUE pass, ignoring case: portal "Enabled" with terminal "true" passes,
            // while "Enabled" on both sides fails. This check and the valve check return false
            // without writing a report line.
            key = "AutoShutOff";
            (resB, modePortalVal) = getDictionaryValue(policyPortal, key);
             (resB2, modeTerminalValue) = getDictionaryValue(policyTerminal, key);
            if (resB && resB2)
            {
                if (((modePortalVal.ToUpper().Equals("DISABLED")) && (modeTerminalValue.ToUpper().Equals("FALSE"))) || ((modePortalVal.ToUpper().Equals("ENABLED")) && (modeTerminalValue.ToUpper().Equals("TRUE"))))
                { }
                else
                {
                    return false;
                }
            }
            // Passes when the terminal text contains the portal text, ignoring case; for example
            // portal "close" against terminal "Close valve" passes.
            key = "Valve Action";
            (resB, modePortalVal) = getDictionaryValue(policyPortal, key);
            (resB2, modeTerminalValue) = getDictionaryValue(policyTerminal, key);
            if (resB && resB2)
            {
                if (modeTerminalValue.ToUpper().Contains(modePortalVal.ToUpper()))
                { }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The portal has separate "Warning" and "Close" keys, while the terminal values come from
        /// one text through "Warning - (\d+)" and "Close - (\d+)", first match only. Example:
        /// "Warning - 45, Close - 90" gives 45 and 90. Warning is checked first, so its failure
        /// returns before Close is read.
        /// </summary>
        private bool compareFixedThresholds(Dictionary<string, string> portalDict, string terminalValues)
        {
            var (resBool, warningPortalValue) = getDictionaryValue(portalDict, "Warning");
            if (resBool == false)
            {
                Report.detailOutput.WriteLine("No warning threshold in portal dictionary");
                return false;
            }
            string pattern = "Warning - (\\d+)";
            var match = Regex.Match(terminalValues, pattern);
            // If the pattern does not match, the captured value is an empty string, which fails to
            // parse below and so fails the check.
            string warningTerminalValue = match.Groups[1].Value;
            if (compareTwoThresholds(warningPortalValue, warningTerminalValue))
            {
            }
            else
            {
                return false;
            }
            string closePortalValue;
            (resBool, closePortalValue) = getDictionaryValue(portalDict, "Close");
            if (resBool == false)
            {
                Report.detailOutput.WriteLine("No close threshold in portal dictionary");
                return false;
            }
            pattern = "Close - (\\d+)";
            match = Regex.Match(terminalValues, pattern);
            string closeTerminalValue = match.Groups[1].Value;
            if (compareTwoThresholds(closePortalValue, closeTerminalValue))
            {
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both values must parse with int.TryParse, so a decimal such as "12.5" fails. They pass
        /// when they differ by less than 10: 50 against 59 passes (difference 9), 50 against 60
        /// fails (difference 10).
        /// </summary>
        private bool compareTwoThresholds(string portal, string terminal)
        {
            if (int.TryParse(portal, out int firstValue) == false)
            {
                Report.detailOutput.WriteLine("couldn't parse threshold {0} to integer to compare thresholds", portal);
                return false;
            }
            if (int.TryParse(terminal, out int secondValue) == false)
            {
                Report.detailOutput.WriteLine("couldn't parse threshold {0} to integer to compare thresholds", terminal);
                return false;
            }
            if (Math.Abs(firstValue - secondValue) >= 10)
            {
                Report.detailOutput.WriteLine("Threshold in portal {0} is different from threshold in terminal {1}", firstValue, secondValue);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A field missing from either dictionary is logged and still returns true; false comes
        /// only when both have it and the values differ by an exact, case-sensitive Equals.
        /// </summary>
        private bool checkEqualField(Dictionary<string, string> portalDict, Dictionary<string, string> terminalDictionary, string field)
        {
            var (fres, portalValue) = getDictionaryValue(portalDict, field);
            var (sres, terminalValue) = getDictionaryValue(terminalDictionary, field);
            if (!fres || !sres)
            {
                Report.detailOutput.WriteLine("no {0} in one of - portal or terminal", field);
            }
            else
            {
                if (!portalValue.Equals(terminalValue))
                {
                    Report.detailOutput.WriteLine("{0} is different in portal {1} and terminal {2}", field, portalValue, terminalValue);
                    return false;
                }
            }
            return true;
        }


        //function get policyId and max time and infinity loop until the policy with the same id will be current
        public async Task<bool> currentPolicyCheck(String policyId, int maxTimeout)
        {
            // res and timeOut are locals captured by the polling task and written from both sides.
            // The loop looks for the entry with this "Policy Id" whose "current" value is exactly
            // "YES", waiting one minute after each unsuccessful pass.
            bool res = false;
            bool timeOut = false;
            var waitTask = Task.Run(async () =>
            {
                while (res == false)
                {
                    // The timeout flag is seen only at the top of a pass, so a parse or one-minute
                    // delay already under way finishes first.
                    if (timeOut) return;
                    var terVer = TerminalControler.parsePolicy();
                    List<Dictionary<string, string>> resT = await terVer;
                    if (resT == null)
                    {
                        // A null parse result retries at once, with no delay between attempts.
                        continue;
                    }
                    else
                    {
                        foreach (var dict in resT)
                        {
                            var (currIdRes, currId) = getDictionaryValue(dict , "Policy Id");
                            if (currIdRes == true)
                            {
                                if (currId.Equals(policyId))
                                {
                                    //check if policy current val=YES
                                    var (currentPolicy, currentVal) = getDictionaryValue(dict, "current");
                                    if (currentPolicy == true)
                                    {
                                        if (currentVal.Equals("YES"))
                                        {
                                            res = true;
                                            // This break leaves only the foreach; the while loop
                                            // ends because res is now true.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (res == false)
                        {
                            await Task.Delay((int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                        }
                    }
                }
            });
            // maxTimeout is in minutes: 5 gives 300000 ms.
            var timeMaxTask = Task.Delay((int)TimeSpan.FromMinutes(maxTimeout).TotalMilliseconds);
            // WhenAny does not rethrow, so if the polling task faults it still completes first and
            // the method returns res, which is then false.
            if (waitTask != await Task.WhenAny(waitTask, timeMaxTask))
            {
                timeOut = true;
                Report.detailOutput.WriteLine("current policy with id={0} check fail, after {1} minutes", policyId, maxTimeout);
                res = false;
            }

            return res;
        }

        public bool deletePolicyCommandVer(string policyID)
        {
            // Passes the policy id to the portal delete check; the result is logged as PASS or
            // FAIL and returned.
            bool res = PortalController.WaitAndRefresh(5, 20, PortalController.deletePolicyCommandVer, startOfTest, policyID);
            if (res == false)
            {
                Report.detailOutput.WriteLine("delete policy portal check: FAIL");
                return false;
            }
            Report.detailOutput.WriteLine("delete policy portal check: PASS");
            return true;
        }

        public async Task<bool> clearLeaksVerT()
        {
            // Returns the terminal check's result unchanged; the open, close and valve-error
            // deletion wrappers below follow the same pattern.
            var clear = TerminalControler.clearLeaksVT();
            var ter = await clear;
            if (ter == false)
            {
                return false;
            }
            return true;
        }
        public async Task<bool> indicationsCheck(string valveNum, string expectedInd)
        {
            return await TerminalControler.checkIndication(valveNum, expectedInd);
        }
        public async Task<bool> openValveVerTerminal()
        {
            var open = TerminalControler.openValveVerT();
            var ter = await open;
            if (ter == false)
            {
                return false;
            }
            return true;
        }
        public async Task<bool> closeValveVerTerminal()
        {
            var open = TerminalControler.closeValveVerT();
            var ter = await open;
            if (ter == false)
            {
                return false;
            }
            return true;
        }

        public async Task<bool> downloadVersionVer(string version,bool doUpgrade)
        {
            // A null current version skips the pre-check; otherwise the version already reported
            // must verify on terminal and portal before the download is checked.
            string currentVersion = PortalController.getCurrentVersionNumber();
            string verForVerPortal = "IL.bin";
            if (currentVersion !=null)
            {
                if (await versionNumberVerification(currentVersion) == false)
                {
                    Report.detailOutput.WriteLine("version in portal and terminal doesn't match");
                    return false;
                }
            }
            // Appended with no separator: version "5.2" gives "5.2IL.bin".
            string versionVerValue = version + verForVerPortal;

            bool res = PortalController.WaitAndRefresh(30, 120, PortalController.versionDownloadVerPortal, startOfTest, versionVerValue);
            if (res == false)
            {
                Console.WriteLine("upgarde version check portal : fail");
                Report.detailOutput.WriteLine("upgarde version check portal : fail");
                return false;
            }
            Report.detailOutput.WriteLine("upgarde version check portal : pass");
            Console.WriteLine("upgarde version check portal : pass");
            if (doUpgrade == true)
            {
                var setTerminal = TerminalControler.setTerminal();
                // Setup failure is only logged; the version check below decides the outcome.
                bool setTer = await setTerminal;
                if (setTer == false)
                {
                    Console.WriteLine("couldn't set terminal");
                    Report.detailOutput.WriteLine("couldn't set terminal");
                }
                if (await versionNumberVerification(version) == false)
                {
                    Report.detailOutput.WriteLine("version in portal and terminal doesn't match");
                    return false;
                }

                // Waits one minute before the no-response check, whose result is only logged and
                // does not change the return value.
                await Task.Delay((int)TimeSpan.FromMinutes(1).TotalMilliseconds);
                if (noRespondeVer() == true)
                {
                    Report.detailOutput.WriteLine("No commands left in no response");
                }
                else
                {
                    Report.detailOutput.WriteLine("there is still comands in no response tab");
                }
            }
            // res is always true here, since a failed portal check returned earlier.
            return res;
        }
        public async Task<bool> versionNumberVerification(string version)
        {
            // The terminal is checked first and the portal only if it passes; the returned value
            // is then the portal result alone.
            bool res = await TerminalControler.versionCheck(version, 5);
            if (!res)
            {
                Report.detailOutput.WriteLine("wrong version in terminal");
                return false;
            }
            //check in portal if needed
            res = PortalController.WaitAndRefresh(5, 20, PortalController.versionCheck, version);

            return res;
        }

        public async Task<bool> versionDwnSendVerT()
        {
            // Logs pass or fail and returns the terminal result unchanged.
            var dwn = TerminalControler.startVerDwnT();
            bool resBool = await dwn;
            if (resBool == true)
            {
                Console.WriteLine("---------------------------version download send (check in terminal): pass--------------------------------");
                Report.detailOutput.WriteLine("version download send (check in terminal): pass");

            }
            else
            {
                Console.WriteLine("------------------------version download send (check in terminal): fail------------------------------------");
                Report.detailOutput.WriteLine("version download send (check in terminal): fail");
            }
            return resBool;
        }
        public async Task<bool> valveErrorDelT()
        {
            var error = TerminalControler.deleteErrorT();
            var ter = await error;
            if (ter == false)
            {
                return false;
            }
            return true;
        }
        public async Task<bool> valveErrorVerification()
        {
            // The terminal "status" command is sent only when the portal check passes; the result
            // is the portal result on failure, otherwise the terminal result.
            bool resBool = PortalController.WaitAndRefresh(5, 20, PortalController.valveErrorEventVerP, startOfTest);
            if (resBool == true)
            {
                Report.detailOutput.WriteLine("valve error in portal: PASS");
                var errorT = TerminalControler.sendCommand("status", "Valve Error", 3);
                resBool = await errorT;
                if (resBool==true)
                {
                    Report.detailOutput.WriteLine("valve error in terminal: PASS");
                }
                else
                {
                    Report.detailOutput.WriteLine("valve error in terminal: FAIL");
                }
            }
            else
            {
                Report.detailOutput.WriteLine("valve error in portal: FAIL");
            }
            return resBool;
        }

        public bool dictComparing(Dictionary<string, string> dict1, Dictionary<string, string> dict2)
        {
            Report.detailOutput.WriteLine("comparing dictionaries");
            // A new ExcelController is made for each call, which does the comparison.
            ExcelController excelController = new ExcelController();
            return excelController.compareDictionaries(dict1, dict2);

        }
        //get the dictionary from th edit fields and from the product and compare the product values to the excel parameters
        public (bool, Dictionary<string, string>, Dictionary<string, string>) configVerification()
        {
            // Returns (pass, editFields, productConfig); both dictionaries are null only when
            // either could not be read.
            ExcelController excelController = new ExcelController();
            var editFields = PortalController.getEditFields();
            var productConfigDict = PortalController.getProductVal();

            if (editFields == null || productConfigDict == null)
            {
                return (false, null, null);
            }
            // Indexing throws KeyNotFoundException if "Meter model" is missing. Single quotes are
            // removed before the lookup: "'ABC 20'" becomes "ABC 20".
            string model = editFields["Meter model"].Replace("\'", "");
            Dictionary<string, string> excelDict;
            excelDict = excelController.excelFun("PN_parameters_PRD_ver 1.3.xlsx", "meters", "displayName", model);
            if (excelDict == null)
            {
                return (false, editFields, productConfigDict);
            }
            // pulseRatio stays 0 when the workbook row has no such key; float.Parse throws on text
            // that is not a number in the current culture.
            float pulseRatio = 0;
            if (excelDict.ContainsKey("pulseRatio"))
            {
                string numPulse = excelDict["pulseRatio"];
                pulseRatio = float.Parse(numPulse);
            }


            bool comp = ExcelController.compareDictionaryToExcel(productConfigDict, excelDict, pulseRatio);
            return (comp, editFields, productConfigDict);
        }

        public bool deleteValveErrorVerPortal()
        {
            // Logs pass or fail and returns the portal result.
            bool res = PortalController.WaitAndRefresh(30, 20, PortalController.deleteVEverP, startOfTest);
            if (res == true)
            {
                Console.WriteLine("---------------delete valve error portal: pass  ---------------------------");
                Report.detailOutput.WriteLine("delete valve error portal: pass");
            }
            else
            {
                Console.WriteLine("---------------delete valve error portal: fail ---------------------------");
                Report.detailOutput.WriteLine("delete valve error portal: fail");
            }
            return res;
        }
        public async Task<bool> enableVerTerminal()
        {
            // Enable and disable terminal checks differ only in the opcode string passed here.
            bool resWait = await TerminalControler.opcodeVerInTerminal("94");
            if (resWait == true)
            {
                Console.WriteLine("---------------enable command(terminal) : pass  ---------------------------");
                Report.detailOutput.WriteLine("enable command (terminal check): PASS");
            }
            else
            {
                Console.WriteLine("---------------enable command check(terminal): fail ---------------------------");
                Report.detailOutput.WriteLine("enable command terminal check: fAIL");
            }
            return resWait;
        }
        public async Task<bool> disableVerTerminal()
        {
            bool resWait = await TerminalControler.opcodeVerInTerminal("90");
            if (resWait == true)
            {
                Console.WriteLine("---------------disable command(terminal) : pass  ---------------------------");
                Report.detailOutput.WriteLine("disable command (terminal check): PASS");
            }
            else
            {
                Console.WriteLine("---------------disable command check(terminal): fail ---------------------------");
                Report.detailOutput.WriteLine("disable command terminal check: fAIL");
            }
            return resWait;
        }
        public async Task<bool> setIrrigationVer(string data)
        {
            // The terminal is checked first; failure returns false without the portal check, and
            // the portal result with data is what is returned otherwise.
            bool resWait = await TerminalControler.opcodeVerInTerminal("376");
            if (resWait == true)
            {
                Console.WriteLine("---------------set irrigation command(terminal) : pass  ---------------------------");
                Report.detailOutput.WriteLine("set irrigation command (terminal check): PASS");
            }
            else
            {
                Console.WriteLine("---------------set irrigation command check(terminal): fail ---------------------------");
                Report.detailOutput.WriteLine("set irrigation command terminal check: fAIL");
                return false;
            }
            resWait = PortalController.WaitAndRefresh(10, 20, PortalController.setIrrigationVerPortal, startOfTest, data);
            if (resWait == true)
            {
                Console.WriteLine("---------------set irrigation command: pass  ---------------------------");
                Report.detailOutput.WriteLine("set irrigation command portal check: pass");
            }
            else
            {
                Console.WriteLine("---------------set irrigation command check: fail ---------------------------");
                Report.detailOutput.WriteLine("set irrigation command portal check: fail");
            }
            return resWait;
        }
        public bool enableVerPortal()
        {
            // The open, close and clear-leaks portal checks below follow this pattern, passing an
            // id where they take one.
            bool resWait = PortalController.WaitAndRefresh(7, 20, PortalController.enableVerPortal, startOfTest);
            if (resWait == true)
            {
                Console.WriteLine("---------------enable command : pass  ---------------------------");
                Report.detailOutput.WriteLine("enable command (portal check): PASS");
            }
            else
            {
                Console.WriteLine("---------------enable command check: fail ---------------------------");
                Report.detailOutput.WriteLine("enable command portal check: fAIL");
            }
            return resWait;
        }
        public bool disableVerPortal()
        {
            bool resWait = PortalController.WaitAndRefresh(7, 20, PortalController.disableVerPortal, startOfTest);
            if (resWait == true)
            {
                Console.WriteLine("---------------disable command : pass  ---------------------------");
                Report.detailOutput.WriteLine("enable command (portal check): PASS");
            }
            else
            {
                Console.WriteLine("---------------disable command check: fail ---------------------------");
                Report.detailOutput.WriteLine("disable command portal check: fAIL");
            }
            return resWait;
        }
        public bool resetVerPortal()
        {
            // Logs pass or fail and returns the portal result.
            bool res = PortalController.WaitAndRefresh(10, 20, PortalController.resetVerP, startOfTest);
            if (res == true)
            {
                Console.WriteLine("---------------reset command: pass  ---------------------------");
                Report.detailOutput.WriteLine("reset command portal check: pass");
            }
            else
            {
                Console.WriteLine("---------------reset command check: fail ---------------------------");
                Report.detailOutput.WriteLine("reset command portal check: fail");
            }
            return res;
        }
        public async Task<bool> resetVerTerminal()
        {
            var setTerminal = TerminalControler.setTerminal();
            // Setup failure is only logged; the reset check still runs and its result is returned.
            bool setTer = await setTerminal;
            if (setTer == false)
            {
                Console.WriteLine("couldn't set terminal");
                Report.detailOutput.WriteLine("couldn't set terminal");
            }
            var resetVer = TerminalControler.resetVerT();
            var ter = await resetVer;
            if (ter == false)
            {
                return false;
            }
            return true;
        }
        public bool openValveVerificationPortal(string id)
        {
            bool resWait = PortalController.WaitAndRefresh(7, 20, PortalController.openValveVerificationPortal, startOfTest, id);
            if (resWait == true)
            {
                Console.WriteLine("---------------open valve command portal check: PASS  ---------------------------");
                Report.detailOutput.WriteLine("open valve command portal check: PASS");
            }
            else
            {
                Console.WriteLine("---------------open valve command  portal check: FAIL ---------------------------");
                Report.detailOutput.WriteLine("open valve command portal check: FAIL");
            }
            return resWait;
        }
        public bool closeValveVerificationPortal(string id)
        {
            bool resWait = PortalController.WaitAndRefresh(7, 20, PortalController.closeValveVerificationPortal, startOfTest, id);
            if (resWait == true)
            {
                Console.WriteLine("---------------close valve command portal check: PASS  ---------------------------");
                Report.detailOutput.WriteLine("close valve command portal check: PASS");
            }
            else
            {
                Console.WriteLine("---------------close valve command  portal check: FAIL ---------------------------");
                Report.detailOutput.WriteLine("close valve command portal check: FAIL");
            }
            return resWait;
        }
        public bool clearLeaksVerificationPortal()
        {
            bool resWait = PortalController.WaitAndRefresh(7, 20, PortalController.clearLeaksVerificationP, startOfTest);
            if (resWait == true)
            {
                Console.WriteLine("---------------clear leaks portal check: PASS  ---------------------------");
                Report.detailOutput.WriteLine("clear leaks portal check: PASS");
            }
            else
            {
                Console.WriteLine("---------------clear leaks portal check: FAIL ---------------------------");
                Report.detailOutput.WriteLine("clear leaks portal check: FAIL");
            }
            return resWait;
        }

        public bool noRespondeVer()
        {
            // Called after an upgrade in downloadVersionVer, where its result only chooses which
            // line is logged.
            bool res = PortalController.WaitAndRefresh(10, 20, PortalController.noRespondeIsEmptyVer);
            return res;
        }

        private Object getLogList(string log)
        {
            // Splits log text into (timestamp, message) pairs, each message ending where the next
            // timestamp begins. The lookahead needs a following timestamp, so the last entry is
            // never captured: "12-05 10:00:01 start 12-05 10:00:09 stop" gives only ("12-05
            // 10:00:01", "start ").
            var regex = new Regex(@"(\d+(?:\-\d+){1}\s\d+(?::\d+){2})\s([\s\S]*?)(?=\d+(?:\-\d+){1}\s\d+(?::\d+){2})", RegexOptions.IgnoreCase);

            var parsedOutput = regex.Matches(log).Cast<Match>().Select(p => new Pair<string, string>(p.Groups[1].Value, p.Groups[2].Value)).ToList();
            return parsedOutput;
        }
        public async Task<bool> validateInPortal(string search, int timeout)
        {
            // Awaits nothing, so it runs synchronously and returns an already completed task.
            return PortalController.validateCommand(search, timeout, startOfTest);
        }


        public async Task<bool> validateInTerminal(string command, int timeout)
        {
            return await TerminalControler.validateCommand(command, timeout);
        }
        public bool searchForResets()
        {
            // A terminal reset is only reported, to both detail and main output; the return value
            // is the portal reset search alone.
            bool resetTerm = TerminalControler.isThereResetTerminal();
            if (resetTerm == true)
            {
                Report.detailOutput.WriteLine("!!! Reset appeared in terminal !!!");
                Report.mainOutput.WriteLine("!!! Reset appeared in terminal !!!");
            }
            bool resetPort = PortalController.resetEventSearch(startOfTest);
            return resetPort;
        }
        public async Task<bool> validateInTerminalFree(string search, int timeout)
        {
            // Passes the search text to the terminal and returns its result.
            return await TerminalControler.freeSearchInTerminal(search, timeout);
        }

        public async Task<bool> sendCommandInTerminal(string command, string result, int timeout)
        {
            return await TerminalControler.sendCommand(command, result, timeout);
        }

        private (bool, string) getDictionaryValue(Dictionary<string, string> dict, string key)
        {
            // Gives (true, value) or (false, null) instead of throwing on a missing key; keys
            // match with the dictionary's own comparer.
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
