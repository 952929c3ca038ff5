using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AutomationProject
{
    /// <summary>
    /// portal controller class
    /// handles commands in the portal 
    /// </summary>
    partial class PortalController
    {
        /// <summary>
        /// The fields of these structs mirror the routine's JSON arguments. Newtonsoft fills them
        /// by name and ignores letter case. A field absent from the JSON keeps its default value:
        /// 0, false, null or the first enum value.
        /// </summary>
        public struct defaultPolicy
        {
            public string step;
            public defaultTimeFrame timeFrame;
            public policy policy;
        }

        /// <summary>
        /// Has no fields, so any timeFrame object given for a default policy is accepted and
        /// ignored.
        /// </summary>
        public struct defaultTimeFrame
        {
        }

        public struct recurringPolicy
        {
            public string step;
            public string policyName;
            public recurringTimeFrame timeFrame;
            public relativeRecurringTimeFrame relativeRecurringTimeFrame;
            public policy policy;
        }

        /// <summary>
        /// Relative times are minutes counted from the current time. See calculateRelativeTime.
        /// </summary>
        public struct relativeRecurringTimeFrame
        {
            public string relativeStartTime;
            public string relativeEndTime;
            public List<DataBase.dayOfWeek> daysOfWeek;
        }
        /// <summary>
        /// Either startTime and endTime ("HH:mm") are given, or the two relative fields are.
        /// openRecurringPolicy uses the relative fields when either absolute time is null.
        /// </summary>
        public struct recurringTimeFrame
        {
            public string startTime;
            public string endTime;
            public List<DataBase.dayOfWeek> daysOfWeek;
            public string relativeStartTime;
            public string relativeEndTime;
        }
        public struct exceptionPolicy
        {
            public string step;
            public string policyName;
            public exceptionTimerFrame timeFrame;
            public relativeExceptionTimeFrame relativeExceptionTimeFrame;
            public policy policy;
        }

        public struct detectionMode
        {
            public int warningThreshold;
            public int closeThreshold;
            public DataBase.algoMode algoMode;
            public DataBase.detectionModeEnum detectionModeInner;
            public bool learn;
        }
        public struct policy
        {
            public policyId id;
            public detectionMode detectionMode;
            public DataBase.valveAction valveAction;
            public DataBase.autoShutoff autoShutoff;
            public bool active;
        }
        public struct policyId
        {
            public int id;
        }
        /// <summary>
        /// For exception policies the absolute fields need both dates and both times. Otherwise the
        /// relative fields are used, with dates counted in days and times in minutes.
        /// </summary>
        public struct exceptionTimerFrame
        {
            public string startTime;
            public string endTime;
            public string startDate;
            public string endDate;
            public string relativeStartTime;
            public string relativeEndTime;
            public string relativeStartDate;
            public string relativeEndDate;
        }
        public struct relativeExceptionTimeFrame
        {
            public string relativeStartTime;
            public string relativeEndTime;
            public string startDate;
            public string endDate;

        }
        /// <summary>
        /// Two directory levels above the working directory. The chromedriver folder is looked up
        /// under data there.
        /// </summary>
        private static string path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.FullName;
        /// <summary>
        /// Created when the class is first used, so merely touching PortalController starts a
        /// Chrome session. All methods share this one browser.
        /// </summary>
        private static IWebDriver driver = new ChromeDriver(Path.Combine(path, "data", "chromedriver"));
        /// <summary>
        /// Starts at 120 seconds. setPortal replaces it with a 20-second wait, which every later
        /// wait.Until uses.
        /// </summary>
        private static WebDriverWait wait = new WebDriverWait(driver, TimeSpan.FromSeconds(120));

        /// <summary>
        /// Set from the user form in setPortal. Most methods go back to this page before
        /// navigating, and error handlers reload it.
        /// </summary>
        private static string test_url;
        private static bool portalIsOpen;

        /// <summary>
        /// Written by policyVerPortal with the PolicyId of the newest set-policy request.
        /// </summary>
        public static string currentPolicy;

        /// <summary>
        /// getting input from user by inserting it in user input class
        /// </summary>
        /// <returns>has value if user filled form</returns>
        private static bool getInputFromUser()
        {
            
            // Application.Run blocks until the form closes. The form is expected to fill the
            // DataBase login fields.
            userInput inputForm = new userInput();
            inputForm.TopMost = true;
            Application.Run(inputForm);           
            // Any of the four fields left null counts as a cancelled login.
            if(DataBase.userName == null || DataBase.testerName == null||
               DataBase.password==null || DataBase.waterSystemUrl == null)           
                return false;           
            return true;
        }

        /// <summary>
        /// open portal function
        /// </summary>
        /// <returns>true if open portal succeeded</returns>
        public static bool setPortal()
        {
            // Up to four rounds. Each round shows the input form again, so a rejected login can be
            // retyped.
            int timeout = 0;
            int numOfTry = 4;
            while (timeout < numOfTry)
            {
                timeout++;
                // NoSuchElementException and WebDriverTimeoutException derive from
                // WebDriverException. Their handlers must stay above the general handler, or they
                // would never be reached.
                try
                {
                    // first step 
                    if (!getInputFromUser())
                        return false;
                    // maximize window
                    driver.Manage().Window.Maximize();
                    // open login screen
                    test_url = DataBase.waterSystemUrl;
                    driver.Navigate().GoToUrl(DataBase.waterSystemUrl);
                    // WAIT_TIME = 20 seconds
                    wait = new WebDriverWait(driver, TimeSpan.FromSeconds(20));
                    // wait for email field element to appear
                    wait.Until(ExpectedConditions.ElementIsVisible(By.Id("user_email")));
                    // search the page to find email element
                    driver.FindElement(By.Id("user_email")).Click();
                    // send the entered email username to email element
                    driver.FindElement(By.Id("user_email")).SendKeys(DataBase.userName);
                    // search the page to find password element
                    driver.FindElement(By.Id("user_password")).Click();
                    // send email password to email element
                    driver.FindElement(By.Id("user_password")).SendKeys(DataBase.password);
                    // search the page to find the login buttom
                    driver.FindElement(By.Id("login-btn")).Click();
                    // Asking for an alert when none is open throws NoAlertPresentException, which
                    // is the normal path after a good login.
                    try
                    {
                        string alertText = driver.SwitchTo().Alert().Text; 
                        if (alertText.Contains("Invalid credentials"))
                        {
                            MessageBox.Show("some parameters were wrong, pleas try to fill form again");
                            // Starts the next round, which opens the form again. After four rounds
                            // the method returns false.
                            continue;
                        }
                           
                    }
                    catch (NoAlertPresentException)
                    {
                        // do nothing
                    }
                    // wait till finding the page element 
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath("/html/body/div/div[4]/div/a[7]")));
                    // left menu bar element appears there
                    portalIsOpen = true;
                    // Reached only after the menu element at the XPath above is visible. That
                    // element is what marks a completed login.
                    return true;
                }
                catch (NoSuchElementException)
                {
                    // try again
                    continue;
                }
                catch (WebDriverTimeoutException)
                {
                    // element didn't appear - maybe long upgrade, try again
                    continue;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    // An implicit wait stays on the driver session. From here on every FindElement
                    // waits up to 40 seconds before it fails.
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// checks if portal open
        /// </summary>
        /// <returns></returns>
        public static bool isPortalOpen()
        {
            return portalIsOpen;
        }

        /// <summary>
        /// close web and portal
        /// </summary>
        public static void CloseBrowser()
        {
            // After Quit the static driver is not created again, so later portal calls in this
            // process run against a closed session.
            driver.Quit();
            portalIsOpen = false;
        }

        /// <summary>
        /// create text of default policy
        /// test report text
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="autoShutoff"></param>
        /// <param name="valve"></param>
        /// <param name="mode"></param>
        private static void createDefaultText(Dictionary<string, string> dict, DataBase.autoShutoff autoShutoff,
            DataBase.valveAction valve, detectionMode mode)
        {
            dict.Add("Policy type", "DEFAULT");
            dict.Add("AutoShutOff", autoShutoff.ToString());
            dict.Add("Valve Action", valve.ToString());
            createDetectionModeText(dict, mode);
        }

        /// <summary>
        /// create recurring text for test report
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="name"></param>
        /// <param name="autoShutoff"></param>
        /// <param name="valve"></param>
        /// <param name="mode"></param>
        /// <param name="time"></param>
        private static void createRecurringText(Dictionary<string, string> dict, string name, DataBase.autoShutoff autoShutoff,
            DataBase.valveAction valve, detectionMode mode, recurringTimeFrame time)
        {
            // The keys "start time" and "end time" are distinct from the "StartTime" key that
            // openRecurringPolicy adds later, so both can coexist. String.Join throws
            // ArgumentNullException when daysOfWeek is null.
            dict.Add("Policy type", "PERIODIC");
            recurrAndExceptionSetText(dict, name, autoShutoff, valve, mode);
            dict.Add("start time", time.startTime);
            dict.Add("end time", time.endTime);
            dict.Add("relative start time", time.relativeStartTime);
            dict.Add("relative end time", time.relativeEndTime);
            dict.Add("days", String.Join(",", time.daysOfWeek));

        }

        /// <summary>
        /// create exception text for test report
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="name"></param>
        /// <param name="autoShutoff"></param>
        /// <param name="valve"></param>
        /// <param name="mode"></param>
        /// <param name="time"></param>
        private static void createExceptionText(Dictionary<string, string> dict, string name, DataBase.autoShutoff autoShutoff,
            DataBase.valveAction valve, detectionMode mode, exceptionTimerFrame time)
        {
            // Only the common fields are added here. openExceptionPolicy adds StartTime and
            // EndTime after the dates are set.
            dict.Add("Policy type", "ONETIME");
            recurrAndExceptionSetText(dict, name, autoShutoff, valve, mode);
        }

        /// <summary>
        /// fill missing text in text report for recurring and exception
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="name"></param>
        /// <param name="autoShutoff"></param>
        /// <param name="valve"></param>
        /// <param name="mode"></param>
        private static void recurrAndExceptionSetText(Dictionary<string, string> dict, string name, DataBase.autoShutoff autoShutoff,
           DataBase.valveAction valve, detectionMode mode)
        {
            dict.Add("name", name);
            dict.Add("AutoShutOff", autoShutoff.ToString());
            dict.Add("Valve Action", valve.ToString());
            createDetectionModeText(dict, mode);
        }

        /// <summary>
        /// create detection mode text for report build
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="mode"></param>
        private static void createDetectionModeText(Dictionary<string, string> dict, detectionMode mode)
        {
            dict.Add("Detection Mode", mode.detectionModeInner.ToString());
            // ADAPTIVE adds learn, and FIXED adds the thresholds and algo mode. Any other mode
            // adds only its name.
            switch (mode.detectionModeInner)
            {
                case DataBase.detectionModeEnum.ADAPTIVE:
                    dict.Add("learn", mode.learn.ToString());
                    break;
                case DataBase.detectionModeEnum.FIXED:
                    dict.Add("Warning", mode.warningThreshold.ToString());
                    dict.Add("Close", mode.closeThreshold.ToString());
                    dict.Add("algo mode", mode.algoMode.ToString());
                    break;
            }
        }

        /// <summary>
        /// set default policy to new values
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns>true if succeeded</returns>
        public static (bool,string, Dictionary<string, string>) setDefaultPolicy(Dictionary<string, object> arguments)
        {
            // The argument dictionary is turned into JSON and back, to map it onto the
            // defaultPolicy struct. Key names must match the struct fields, in any letter case.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(arguments);
            defaultPolicy defPolicy = Newtonsoft.Json.JsonConvert.DeserializeObject<defaultPolicy>(json);
            policy policy = defPolicy.policy;

            // An id missing from the JSON becomes "0".
            string policyID = policy.id.id.ToString();
            bool success;

            Dictionary<string, string> defPolicyDict = new Dictionary<string, string>();
            // The report dictionary is built before any portal action, so it is returned even when
            // a step fails.
            createDefaultText(defPolicyDict, policy.autoShutoff, policy.valveAction, policy.detectionMode);

            // open policy page
            if (!openPolicyPage())
                return (false,null,defPolicyDict);

            //valve action
            success = setValve(policy.valveAction);
            if (!success)
                return (false, null, defPolicyDict);

            // set shutoff
            success = setShutoff(policy.autoShutoff);
            if (!success)
                return (false, null, defPolicyDict);

            // set detection mode
            if (!setDetectionMode(policy.detectionMode))
                return (false, null, defPolicyDict);

            // submit new policy
            success = submitPolicy();
            if (!success)
                return (false, null, defPolicyDict);

            /************pop-up window for confirmation *************/
            /* You are about to change the default policy. Are you sure?*/
            Assert.That(driver.SwitchTo().Alert().Text, Is.EqualTo("You are about to change the default policy. Are you sure?"));
            // The change is saved only after this confirmation dialog is accepted.
            driver.SwitchTo().Alert().Accept();

            return (true,policyID,defPolicyDict);
        }

        /// <summary>
        /// set recurring policy in portal
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns>true if succeeded</returns>
        public static (bool,string,Dictionary<string, string>) setReccuringPolicy(Dictionary<string, object> arguments)
        {
            // Same JSON round trip as setDefaultPolicy, here onto recurringPolicy.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(arguments);
            recurringPolicy recur = Newtonsoft.Json.JsonConvert.DeserializeObject<recurringPolicy>(json);
            policy policy = recur.policy;

            Dictionary<string, string> policyDictionary = new Dictionary<string, string>();
            createRecurringText(policyDictionary, recur.policyName, policy.autoShutoff, policy.valveAction, policy.detectionMode, recur.timeFrame);

            // open policy page
            if (!openPolicyPage())
                return (false, null, policyDictionary);

            // open recurring policy
            bool success = openRecurringPolicy(recur.policyName, policy.valveAction, policy.autoShutoff, recur.timeFrame,policyDictionary);
            // The id is returned only when every later step succeeds.
            string policyId = policy.id.id.ToString();
            if (!success)
                return (false, null, policyDictionary);

            // set detection mode
            if (!setDetectionMode(policy.detectionMode))
                return (false, null, policyDictionary);

            // submit new policy
            success = submitPolicy();
            if (!success)
                return (false, null, policyDictionary);
            //check error
            bool hasError = SearchForError();
            if (!hasError)
                return (false, null, policyDictionary);

            return (true,policyId ,policyDictionary);
        }

        /// <summary>
        /// set exception policy in portal
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static (bool,string,Dictionary<string, string>) setExceptionPolicy(Dictionary<string, object> arguments)
        {
            // Same JSON round trip, onto exceptionPolicy.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(arguments);
            exceptionPolicy except = Newtonsoft.Json.JsonConvert.DeserializeObject<exceptionPolicy>(json);
            policy policy = except.policy;

            Dictionary<string, string> policyDictionary = new Dictionary<string, string>();
            createExceptionText(policyDictionary, except.policyName, policy.autoShutoff, policy.valveAction, policy.detectionMode, except.timeFrame);

            // open policy page
            if (!openPolicyPage())
                return (false, null, policyDictionary);

            // open exception policy
            bool success = openExceptionPolicy(except.policyName, policy.valveAction, policy.autoShutoff, except.timeFrame, policyDictionary);
            string policyId = policy.id.id.ToString();
            if (!success)
                return (false, null, policyDictionary);

            // set detection mode
            if (!setDetectionMode(policy.detectionMode))
                return (false, null, policyDictionary);

            // submit new policy
            success = submitPolicy();
            if (!success)
                return (false, null, policyDictionary);
            bool hasError = SearchForError();
            if (!hasError)
                return (false, null, policyDictionary);


            return (true,policyId, policyDictionary);
        }

        /// <summary>
        /// set detection mode in portal
        /// </summary>
        /// <param name="mode"></param>
        /// <returns>true if succeeded</returns>
        private static bool setDetectionMode(detectionMode mode)
        {
            // A mode other than FIXED or ADAPTIVE fails before anything is submitted.
            switch (mode.detectionModeInner)
            {
                case DataBase.detectionModeEnum.FIXED:
                    return setFixed(mode.warningThreshold.ToString(), mode.closeThreshold.ToString(), mode.algoMode);
                case DataBase.detectionModeEnum.ADAPTIVE:
                    return setAdaptive(mode.learn);
            }
            return false;
            
        }

        /// <summary>
        /// open recurring policy in policy page
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valveStatus"></param>
        /// <param name="shutoff"></param>
        /// <param name="dateAndTime"></param>
        /// <param name="policyDicrionary"></param>
        /// <returns>true if succeeded</returns>
        private static bool openRecurringPolicy(string name, DataBase.valveAction valveStatus,
            DataBase.autoShutoff shutoff, recurringTimeFrame dateAndTime, Dictionary<string, string> policyDicrionary)
        {
            try
            {
                driver.FindElement(By.CssSelector(".fc-create_new_recurring-button")).Click();
                driver.FindElement(By.Id("policy_name")).SendKeys(name);
             }
            catch (NoSuchElementException)
            {
                 Console.WriteLine("couldn't create recurring policy");
                Report.detailOutput.WriteLine("couldn't create recurring policy");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }

            if (!setValve(valveStatus))
                return false;

            if (!setShutoff(shutoff))
                return false;

            string startDateTime;
            // Relative minutes are used when either absolute time is missing.
            if (dateAndTime.startTime==null||dateAndTime.endTime==null)
            {
                var (relativeStart,relativeEnd)= calculateRelativeTime(dateAndTime.relativeStartTime,
                    dateAndTime.relativeEndTime);

                // calculateRelativeTime returns both values or neither, so checking for both null
                // catches its failure.
                if (relativeStart == null && relativeEnd == null)
                {
                    return false;
                }
                if (!setTime(relativeStart, relativeEnd))
                    return false;
                 
                // The report start time is shifted three hours earlier and wraps past midnight:
                // "01:00" becomes "22:00". The duration is the relativeEndTime text as given, so
                // "30" reads "Duration: 30 minutes.".
                DateTime start = DateTime.Parse(relativeStart);
                start = start.AddHours(-3);
                startDateTime = start.ToString("HH:mm");
                startDateTime += string.Format(", Duration: {0} minutes.", dateAndTime.relativeEndTime);
            }
            else
            {
                if (!setTime(dateAndTime.startTime, dateAndTime.endTime))
                    return false;
                // The report is built from the absolute times. For "10:30" to "11:15" it reads
                // "07:30, Duration: 45 minutes.". An end before the start gives a negative
                // duration: "23:00" to "01:00" gives -1320.
                DateTime start = DateTime.Parse(dateAndTime.startTime);
                start = start.AddHours(-3);
                startDateTime = start.ToString("HH:mm");
                startDateTime += string.Format(", Duration: {0} minutes.", (DateTime.Parse(dateAndTime.endTime)- DateTime.Parse(dateAndTime.startTime)).TotalMinutes);
            }

            // Days are set after the times, and the report entry is added only when this succeeds
            // too.
            if (!setDays(dateAndTime.daysOfWeek))
                return false;

            policyDicrionary.Add("StartTime", startDateTime);
            return true;
        }

        /// <summary>
        /// calculate relative day to specific date
        /// relative start and depended by today
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns>start and end dates</returns>
        private static (string,string) calculateRelativeDay(string startTime, string endTime)
        {
            int relativeDays;
            // Non-integer text fails both dates and returns (null, null).
            if (!int.TryParse(startTime, out relativeDays))
            {
                Report.detailOutput.WriteLine("couldn't parse relative start date to integer");
                return (null, null);
            }
            int relativeDaysEnd;
            if (!int.TryParse(endTime, out relativeDaysEnd))
            {
                Report.detailOutput.WriteLine("couldn't parse relative end date to integer");
                return (null, null);
            }

            string startDateTime, endDateTime;
            DateTime curTime = DateTime.Now;
            curTime = curTime.AddDays(relativeDays);

            startDateTime = curTime.ToString("yyyy-MM-dd");
            endDateTime = (curTime.AddDays(relativeDaysEnd)).ToString("yyyy-MM-dd");

            return (startDateTime,endDateTime);
            
        }

        /// <summary>
        /// calculate relative time for recurring policy
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private static (string,string) calculateRelativeTime(string startTime, string endTime)
        {
            double relativeStart;
            // double.TryParse follows the current culture, so a decimal separator that does not
            // match fails the parse.
            if (!double.TryParse(startTime, out relativeStart))
            {
                Report.detailOutput.WriteLine("couldn't parse relative start time to double");
                return (null, null);
            }
            double relativeEnd;
            if (!double.TryParse(endTime, out relativeEnd))
            {
                Report.detailOutput.WriteLine("couldn't parse relative end time to double");
                return (null, null);
            }

            string startDateTime, endDateTime;
            DateTime curTime = DateTime.Now;
            // At 10:07, a start of "10" gives 10:17, which rounds down to 10:15. An end of "30"
            // then gives 10:45. A start of "0" gives 10:05, which is already past.
            curTime = curTime.AddMinutes(relativeStart);
            
            curTime = RoundDown(curTime, TimeSpan.FromMinutes(5));
            startDateTime = curTime.ToString("HH:mm");
            // Only the time of day is kept, so 23:50 plus 20 minutes gives "00:10".
            endDateTime = (curTime.AddMinutes(relativeEnd)).ToString("HH:mm");

            return (startDateTime,endDateTime);
        }

        /// <summary>
        /// round down time to 5 unit times
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        private static DateTime RoundDown(DateTime dt, TimeSpan d)
        {
            var delta = dt.Ticks % d.Ticks;            
            return new DateTime(dt.Ticks - delta, dt.Kind);
        }
        /// <summary>
        /// round down time to upper  5 unit times
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        private static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// set time for recurring policies
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private static bool setTime(string startTime,string endTime)
        {
            TimeSpan start = TimeSpan.Parse(startTime);
            TimeSpan end = TimeSpan.Parse(endTime);
            if (!setTime(start.Hours, start.Minutes, end.Hours, end.Minutes))
                return false;
            return true;
        }

        /// <summary>
        /// open exception policy in policy page
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valveStatus"></param>
        /// <param name="shutoff"></param>
        /// <param name="timeAndDate"></param>
        /// <param name="policyDictionary"></param>
        /// <returns></returns>
        private static bool openExceptionPolicy(string name, DataBase.valveAction valveStatus,
            DataBase.autoShutoff shutoff, exceptionTimerFrame timeAndDate, Dictionary<string, string> policyDictionary)
        {
            try
            {
                driver.FindElement(By.CssSelector(".fc-create_new_exception-button")).Click();
                driver.FindElement(By.Id("policy_name")).SendKeys(name);
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't create exception policy");
                Report.detailOutput.WriteLine("couldn't create exception policy");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }

            if (!setValve(valveStatus))
                return false;

            if (!setShutoff(shutoff))
                return false;

            string startDateTime, endDateTime;
            // Relative values are used when either absolute time is missing. The relative dates
            // must then parse too.
            if (timeAndDate.startTime==null||timeAndDate.endTime==null)
            {
                var (startTime,endTime)= calculateRelativeTime(timeAndDate.relativeStartTime, timeAndDate.relativeEndTime);
                var (startDate,endDate)= calculateRelativeDay(timeAndDate.relativeStartDate,timeAndDate.relativeEndDate);
                // Each helper returns both values or neither. A failure of either one ends the
                // method with nothing added to the report.
                if ((startTime == null && endTime == null) || (startDate == null && endDate == null))
                {
                    return false;
                }

                startDateTime = startDate;
                endDateTime = endDate;

                // The date is joined to the time as "yyyy-MM-dd HH:mm" and parsed back. Shifting
                // three hours earlier can move it to the day before: 02:00 becomes 23:00 on the
                // previous day.
                startDateTime = startDateTime + " " + startTime;
                endDateTime = endDateTime+ " " + endTime;
                DateTime dt=DateTime.Parse(startDateTime);
                dt = dt.AddHours(-3);
                startDateTime = dt.ToString("dd/MM/yyyy HH:mm");
                dt = DateTime.Parse(endDateTime);
                dt = dt.AddHours(-3);
                endDateTime = dt.ToString("dd/MM/yyyy HH:mm");

                // The portal receives the unshifted values. Only the report text is shifted.
                if (!setDateAndTime(startDate, endDate, startTime, endTime))
                    return false;
            }
            else
            {
                // This branch needs startDate and endDate in the arguments together with the
                // times.
                startDateTime = timeAndDate.startDate;
                endDateTime = timeAndDate.endDate;

                startDateTime = startDateTime + " " + timeAndDate.startTime;
                endDateTime = endDateTime + " " + timeAndDate.endTime;
                DateTime dt = DateTime.Parse(startDateTime);
                dt = dt.AddHours(-3);
                startDateTime = dt.ToString("dd/MM/yyyy HH:mm");
                dt = DateTime.Parse(endDateTime);
                dt = dt.AddHours(-3);
                endDateTime = dt.ToString("dd/MM/yyyy HH:mm");

                if (!setDateAndTime(timeAndDate.startDate, timeAndDate.endDate, timeAndDate.startTime, timeAndDate.endTime))
                    return false;
            }
            // StartTime and EndTime go into the report only after the portal accepted the dates.
            policyDictionary.Add("StartTime", startDateTime);
            policyDictionary.Add("EndTime", endDateTime);

            return true;
        }

        /// <summary>
        /// submission helper
        /// </summary>
        /// <returns></returns>
        private static bool submitPolicy()
        {
            try
            {
                // creates new policy
                wait.Until(ExpectedConditions.ElementToBeClickable(By.Name("commit")));
                driver.FindElement(By.Name("commit")).Click();

            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't submit policy");
                Report.detailOutput.WriteLine("couldn't submit  policy");
                return false;
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("couldn't submit policy; timed out");
                Report.detailOutput.WriteLine("couldn't submit  policy: timed out");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// set days in BOX of recurring policy
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        private static bool setDays(List<DataBase.dayOfWeek> days)
        {
            Dictionary<string, bool> daysChek = new Dictionary<string, bool>
            {
                { "sunday", false },
                { "monday", false },
                { "tuesday", false },
                { "wednesday", false },
                { "thursday", false },
                { "friday", false },
                { "saturday", false }
            };

            // first check neccesary days in BOX
            foreach (DataBase.dayOfWeek cur in days)
            {
                // The lower-cased enum name is both the element id and the key. A name outside the
                // seven still gets an entry through the indexer, and its checkbox lookup fails.
                var day = cur.ToString().ToLower();
                daysChek[day] = checkDay(day);
                if (!daysChek[day])
                    return false;
            }

            // delete unnecessary days
            foreach (KeyValuePair<string, bool> entry in daysChek)
            {
                if (!entry.Value)
                {
                    if (!unchekDay(entry.Key))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// unceheck selected day in CheckBox d
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        private static bool unchekDay(string day)

        {
            try
            {
                IWebElement weDay = driver.FindElement(By.Id(day));
                if (weDay.Selected)
                {
                    weDay.Click();
                }
                return true;
            }
            catch (NoSuchElementException)
            {
                Report.detailOutput.WriteLine("couldn't uncheck day {0} in chekbox", day);
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                return false;
            }

        }

        /// <summary>
        /// check selected day in CheckBox d
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        private static bool checkDay(string day)
        {
            try
            {
                IWebElement weDay = driver.FindElement(By.Id(day));
                if (!weDay.Selected)
                {
                    weDay.Click();
                }
                return true;
            }
            catch (NoSuchElementException)
            {
                Report.detailOutput.WriteLine("couldn't check day {0} in chekbox", day);
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                return false;
            }

        }

        /// <summary>
        /// set date and time for exception policy
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private static bool setDateAndTime(string startDate,string endDate,string startTime,string endTime)
        {
            int tryLimit = 0;
            int times = 3;
            while (tryLimit<times)
            {
                tryLimit++;
                try
                {
                    DateTime start = Convert.ToDateTime(startDate);
                    DateTime end = Convert.ToDateTime(endDate);
                    // open calendar
                    wait.Until(ExpectedConditions.ElementIsVisible(By.Id("policy_start_date")));
                    driver.FindElement(By.Id("policy_start_date")).Click();
                    driver.FindElement(By.CssSelector("#date_start .glyphicon-calendar")).Click();

                    // Read while only the start picker is open, so index 0 is the start picker's
                    // day grid.
                    var datepickers = driver.FindElements(By.ClassName("datepicker-days"));
                    // year
                    var startyear = start.Year.ToString();
                    var endyear = end.Year.ToString();
                    // month
                    var startmonthnum = start.Month;
                    var endmonthnum = end.Month;
                    // day
                    var startday = start.Day.ToString();
                    var endday = end.Day.ToString();
                    string month;
                    // MonthDict supplies the month text that the picker shows. A month missing
                    // from it fails without trying again.
                    if (!DataBase.MonthDict.TryGetValue(startmonthnum, out month))
                    {
                        Report.detailOutput.WriteLine("couldn't extract mont for set date");
                        return false;
                    }
                    // set start date
                    wait.Until(ExpectedConditions.ElementIsVisible(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(2) .datepicker-days .picker-switch")));
                    // Clicking the header switch moves the picker from days to months, and the
                    // second switch moves it from months to years.
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(2) .datepicker-days .picker-switch")).Click();
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(2) .datepicker-months .picker-switch")).Click();
                    // year
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath(string.Format("//span[contains(.,'{0}')]", startyear))));
                    driver.FindElement(By.XPath(string.Format("//span[contains(.,'{0}')]", startyear))).Click();
                    // month
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath(string.Format("//span[contains(.,'{0}')]", month))));
                    driver.FindElement(By.XPath(string.Format("//span[contains(.,'{0}')]", month))).Click();
                    // day
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath(string.Format(".//td[(@class='day' or @class='day active today') and contains(., {0})]", startday))));
                    datepickers[0].FindElement(By.XPath(string.Format(".//td[(@class='day' or @class='day active today') and contains(., {0})]", startday))).Click();
                    driver.FindElement(By.CssSelector(".picker-open .picker-switch .glyphicon")).Click();
                    // time
                    // get hour and minutes
                    TimeSpan tStart = TimeSpan.Parse(startTime);
                    if (!setTime(tStart.Hours,tStart.Minutes,"start"))
                        return false;
                    // open end date selection
                    wait.Until(ExpectedConditions.ElementIsVisible(By.Id("policy_start_date")));

                    driver.FindElement(By.Id("policy_start_date")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.Id("policy_end_date")));
                    driver.FindElement(By.Id("policy_end_date")).Click();
                    driver.FindElement(By.CssSelector("#date_end .glyphicon-calendar")).Click();
                    // set end date
                    // year
                    if (!DataBase.MonthDict.TryGetValue(endmonthnum, out month))
                    {
                        Report.detailOutput.WriteLine("couldn't extract mont for set date");
                        return false;
                    }
                        
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(3) .datepicker-days .picker-switch")).Click();
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(3) .datepicker-months .picker-switch")).Click();
                    // The start picker's spans match the same text, so index 1 takes the end
                    // picker's year, and below its month.
                    driver.FindElements(By.XPath(string.Format("//span[contains(.,'{0}')]", endyear)))[1].Click();
                    // Each two-second Sleep blocks the thread while the end picker redraws after a
                    // click.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));

                    // month
                    driver.FindElements(By.XPath(string.Format("//span[contains(.,'{0}')]", month)))[1].Click();
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                    // day
                    datepickers = driver.FindElements(By.ClassName("datepicker-days"));
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                    datepickers[1].FindElement(By.XPath(string.Format(".//td[(@class='day' or @class='day active today') and contains(., {0})]", endday))).Click();
           
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));

                    driver.FindElement(By.CssSelector(".picker-open .picker-switch .glyphicon")).Click();
                    // time
                    tStart = TimeSpan.Parse(endTime);
                    if (!setTime(tStart.Hours, tStart.Minutes, "end"))
                        return false;

                    wait.Until(ExpectedConditions.ElementIsVisible(By.Id("policy_start_date")));
                    driver.FindElement(By.Id("policy_end_date")).Click();

                    return true;
                }
                catch (NoSuchElementException)
                {
                    return false;
                }
                catch (WebDriverTimeoutException)
                {
                    return false;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// set time for time fields in portal
        /// </summary>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="startOrEnd">field - "start" or "end"</param>
        /// <returns>true if succeeded</returns>
        private static bool setTime(int hour, int minute, string startOrEnd)
        {
            try
            {

                if (startOrEnd.Equals("start"))
                {
                    wait.Until(ExpectedConditions.ElementIsVisible(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(2) .timepicker-hour")));
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(2) .timepicker-hour")).Click();
                    driver.FindElement(By.CssSelector(string.Format(".picker-open tr:nth-child({0}) > .hour:nth-child({1})", DataBase.HoursDict[hour][0], DataBase.HoursDict[hour][1]))).Click();
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(2) .timepicker-minute")).Click();
                    driver.FindElement
                        (By.CssSelector(string.Format(".picker-open tr:nth-child({0}) > .minute:nth-child({1})", DataBase.MinutesDict[minute][0], DataBase.MinutesDict[minute][1]))).Click();
                }
                else
                {
                    wait.Until(ExpectedConditions.ElementIsVisible(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(3) .timepicker-hour")));
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(3) .timepicker-hour")).Click();
                    driver.FindElement(By.CssSelector(string.Format(".picker-open tr:nth-child({0}) > .hour:nth-child({1})", DataBase.HoursDict[hour][0], DataBase.HoursDict[hour][1]))).Click();
                    driver.FindElement(By.CssSelector(".bootstrap-datetimepicker-widget:nth-child(3) .timepicker-minute")).Click();
                    driver.FindElement(By.CssSelector
                        (string.Format(".picker-open tr:nth-child({0}) > .minute:nth-child({1})", DataBase.MinutesDict[minute][0], DataBase.MinutesDict[minute][1]))).Click();

                }
                
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't set time in portal");
                Report.detailOutput.WriteLine("couldn't set policy time in portal");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;

        }

        /// <summary>
        /// set start and end time for recurring policy
        /// </summary>
        /// <param name="start_hour"></param>
        /// <param name="start_minute"></param>
        /// <param name="end_hour"></param>
        /// <param name="end_minute"></param>
        /// <returns></returns>
        private static bool setTime(int start_hour, int start_minute, int end_hour, int end_minute)
        {
            try
            {
                // open calendar
                driver.FindElement(By.Id("policy_start_date")).Click();
                driver.FindElement(By.CssSelector("#date_start .glyphicon")).Click();
                // time
                if (!setTime(start_hour, start_minute,"start"))
                    return false;

                // open end date selection
                driver.FindElement(By.Id("policy_start_date")).Click();

                driver.FindElement(By.Id("policy_end_date")).Click();
                driver.FindElement(By.CssSelector("#date_end .glyphicon")).Click();

                if (!setTime(end_hour, end_minute,"end"))
                    return false;

                driver.FindElement(By.Id("policy_end_date")).Click();


            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't set time in portal");
                Report.detailOutput.WriteLine("couldn't set time in portal - policy");
                return false;
            }
            catch (WebDriverException)
            {
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// sets shutoff
        /// </summary>
        /// <param name="autoS"></param>
        /// <returns></returns>
        private static bool setShutoff(DataBase.autoShutoff autoS)
        {

            try
            {
                // A value other than DISABLED or ENABLED clicks nothing and still returns true.
                switch (autoS)
                {
                    case DataBase.autoShutoff.DISABLED:
                        driver.FindElement(By.Id("auto_shutoff_off")).Click();
                        break;
                    case DataBase.autoShutoff.ENABLED:
                        driver.FindElement(By.Id("auto_shutoff_on")).Click();
                        break;
                }
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("Couldn't set autoshutoff");
                Report.detailOutput.WriteLine("couldn't set autoshutoff");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// sets valve action
        /// </summary>
        /// <param name="valve"></param>
        /// <returns></returns>
        private static bool setValve(DataBase.valveAction valve)
        {
            
                try
                {
                    // A value other than CLOSE or OPEN clicks nothing and still returns true. A
                    // WebDriverException here does not reload the page.
                    switch (valve)
                    {
                        case DataBase.valveAction.CLOSE:
                            driver.FindElement(By.Id("policy_valve_status_0")).Click();
                            break;

                        case DataBase.valveAction.OPEN:
                            driver.FindElement(By.Id("policy_valve_status_1")).Click();
                            break;
                    }
                }
                catch (NoSuchElementException)
                {
                    Console.WriteLine("couldn't set valveStatus");
                    Report.detailOutput.WriteLine("couldn't set valveStatus");
                    return false;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("webDriverException");
                    return false;
                }
                return true; 
        }

        /// <summary>
        /// set adaptive mode
        /// </summary>
        /// <param name="learn"></param>
        /// <returns></returns>
        private static bool setAdaptive(bool learn)
        {
            try
            {
                driver.FindElement(By.Id("policy_detection_mode_adaptive")).Click();
                // learn true selects policy_do_not_learn_0, and false selects
                // policy_do_not_learn_1.
                if (learn)
                {
                    driver.FindElement(By.Id("policy_do_not_learn_0")).Click();
                }
                else
                {
                    driver.FindElement(By.Id("policy_do_not_learn_1")).Click();
                }                          
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't set adaptive mode");
                Report.detailOutput.WriteLine("couldn't set adaptive mode");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }
        /// <summary>
        /// sets fixed detection mode
        /// </summary>
        /// <param name="warningThresold"></param>
        /// <param name="closeThreshold"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private static bool setFixed(string warningThresold,string closeThreshold,DataBase.algoMode mode)
        {
            try
            {
                driver.FindElement(By.Id("policy_detection_mode_fixed")).Click();
                // Clear runs before SendKeys so the new threshold replaces the old text rather
                // than being appended to it.
                driver.FindElement(By.Id("policy_warning_thresholds")).Clear();
                driver.FindElement(By.Id("policy_warning_thresholds")).SendKeys(warningThresold);


                driver.FindElement(By.Id("policy_closed_thresholds")).Clear();
                driver.FindElement(By.Id("policy_closed_thresholds")).SendKeys(closeThreshold);

                switch (mode)
                {
                    // CUMULATIVE is policy_algo_mode_1 and EVENT_BASED is policy_algo_mode_0. Any
                    // other mode leaves the current choice.
                    case DataBase.algoMode.CUMULATIVE:
                        driver.FindElement(By.Id("policy_algo_mode_1")).Click();
                        break;
                    case DataBase.algoMode.EVENT_BASED:
                        driver.FindElement(By.Id("policy_algo_mode_0")).Click();
                        break;
                }

            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't set thresholds");
                Report.detailOutput.WriteLine("couldn't set thresholds");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// open policy page
        /// </summary>
        /// <returns>true if opened</returns>
        private static bool openPolicyPage()
        {
            // Up to four tries. Missing elements and timeouts retry. Any other WebDriverException
            // gives up at once after reloading.
            int tryLimit = 0;
            int times = 4;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    driver.Navigate().GoToUrl(test_url);
                    driver.FindElement(By.LinkText("Policy")).Click();
                    // The page counts as open when the Add Recurring Policy button is visible.
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath("//button[.='Add Recurring Policy']")));
                    return true;
                }
                catch (NoSuchElementException)
                {
                    Console.WriteLine("couldn't open policy page");
                    Report.detailOutput.WriteLine("couldn't open policy page");
                    continue;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("couldn't open policy page: timed out");
                    Report.detailOutput.WriteLine("couldn't open policy page: timed out");
                    continue;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);
                    return false;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Search ror errors in policy page, 
        /// in createPolicy function, after submitting, a warning window 
        /// will appear with the error (if there is one)
        /// </summary>
        /// <returns>true if no error</returns>
        private static bool SearchForError()
        {
            try
            {
                string warningTextAfterPolicySubmit = driver.FindElement(By.XPath(".//div[@class='panel panel-warning']")).Text;
                if (warningTextAfterPolicySubmit.Contains("Error"))
                {
                    Console.WriteLine(warningTextAfterPolicySubmit);
                    Report.detailOutput.WriteLine("policy error: {0}", warningTextAfterPolicySubmit);
                    return false;
                }
                else return true;
            }
            catch (NoSuchElementException)
            {
                Report.detailOutput.WriteLine("NoSuchElementException");
                return true;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                return false;
            }
        }

        /// <summary>
        /// gets current policy list from policy page
        /// </summary>
        /// <param name="tabName"></param>
        /// <returns></returns>
        private static IList<IWebElement> getPolicies(string tabName)
        {
            // Returns the body rows of the first striped table in the tab, or null after four
            // failed tries. A tab without such a table makes recurringList[0] throw
            // ArgumentOutOfRangeException, which is not caught.
            int tryLimit = 0;
            int times = 4;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    IWebElement recurring = driver.FindElement(By.Id(tabName));
                    var recurringList = recurring.FindElements(By.XPath(".//table[@class='table table-striped table-bordered event_history_table']/tbody"));
                    var tableContent = recurringList[0];
                    IList<IWebElement> policyTableList = tableContent.FindElements(By.XPath("./tr"));
                    return policyTableList;
                }
                catch (NoSuchElementException e)
                {
                    Console.WriteLine("exception is thrown {0}", e.Message);
                    Report.logOut.WriteLine("exception is thrown {0}", e.Message);
                    continue;
                }
                catch (WebDriverTimeoutException e)
                {
                    Console.WriteLine("exception is thrown {0}", e.Message);
                    Report.logOut.WriteLine("exception is thrown {0}", e.Message);
                    continue;
                }
                catch (WebDriverException)
                {                                     
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);
                    continue;
                }                
            }
            return null;
        }

        /// <summary>
        /// delete all policies in recurring or exception tab in the policy page
        /// </summary>
        /// <param name="policyType"></param>
        /// <returns></returns>
        private static bool deleteAllPolicies(string policyType)
        {
            string tabName = "";
            if (policyType.ToLower().Contains("recurring"))
            {
                tabName = "recurring";
            }
            else if(policyType.ToLower().Contains("exception"))
            {
                    tabName = "exceptions";
            }
            else return false;
            
                int policiesLeftToDelete;
                // Each pass reloads the policy page and tab, deletes the first row and waits for
                // the delete to show up in the commands log. The loop ends on an empty table, or
                // after a pass that started with one row.
                do
                {
                    if (!openPolicyPage())
                        return false;
                    if (tabName == "recurring")
                    {
                        if (!openRecurringTab())
                            return false;
                    }
                    else if (tabName == "exceptions")
                    {
                        if (!openExceptionTab())
                            return false;
                    }

                    IList<IWebElement> policyTableList = getPolicies(tabName);
                    if (policyTableList == null)
                        return false;
                    policiesLeftToDelete = policyTableList.Count();

                    if (policiesLeftToDelete == 0)
                        return true;

                    try
                    {
                        Report.detailOutput.WriteLine("deleting policies");
                        // Taken before the click, so the delete response is logged at this time or
                        // later.
                        DateTime dt = DateTime.Now;
                        policyTableList[0].FindElement(By.CssSelector(".glyphicon-remove")).Click();
                        // deletion must be confirmed
                        Assert.That(driver.SwitchTo().Alert().Text, Is.EqualTo("Are you sure?"));
                        driver.SwitchTo().Alert().Accept();
                        // wait for tab header
                        wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("Recurring Policy")));
                        // Up to 10 minutes, reloading every 20 seconds, with one keep alive after
                        // 5 minutes.
                        bool del = WaitAndRefresh(10, 20, deletePolicyVerification, dt);
                        if (!del)
                        {
                            Report.detailOutput.WriteLine("couldn't delete policy");
                            return false;
                        }
                        policiesLeftToDelete--;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                } while (policiesLeftToDelete > 0);
                return true;            
        }

        /// <summary>
        /// delete all recurring policies, using deleteAllPolicies() 
        /// abstract function
        /// </summary>
        /// <returns>true if succeeded</returns>
        public static bool deleteAllRecurringPolicies()
        {
            return deleteAllPolicies("recurring");
        }

        /// <summary>
        /// delete all exception policies, using deleteAllPolicies() 
        /// abstract function
        /// </summary>
        /// <returns></returns>
        public static bool deleteAllExceptionPolicies()
        {
            return deleteAllPolicies("exception");
        }

        /// <summary>
        /// delete all waiting commands
        /// </summary>
        /// <returns>true if succeeded</returns>
        public static bool deleteWaiting()
        {
            try
            {
                driver.Navigate().GoToUrl(test_url);
                driver.FindElement(By.LinkText("Commands")).Click();
                wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("New")));
                // The deletion goes through only after the "Are you sure?" dialog is accepted. A
                // different dialog text throws an NUnit AssertionException.
                driver.FindElement(By.LinkText("Delete waiting")).Click();
                // deletion must be confirmed
                Assert.That(driver.SwitchTo().Alert().Text, Is.EqualTo("Are you sure?"));
                driver.SwitchTo().Alert().Accept();               
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't delete waiting commands");
                return false;
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("couldn't delete waiting commands, timed out");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                return false;
            }
            return true;
        }

        /// <summary>
        /// open recurring tab in policy page
        /// </summary>
        /// <returns>true if succeeded</returns>
        private static bool openRecurringTab()
        {
            // Up to four tries, with no reload between them. Timeouts are WebDriverExceptions, so
            // they retry too.
            int times = 4;
            int tryLimit = 0;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("Recurring Policy")));
                    driver.FindElement(By.LinkText("Recurring Policy")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath("//a[contains(text(),\'Add Recurring Policy\')]")));
                    return true;
                }
                catch (NoSuchElementException)
                {
                    Report.detailOutput.WriteLine("couldn't open recurring tab");
                    continue;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    continue;
                }

            }
            return false;
        }

        /// <summary>
        /// open exception tab in policy page
        /// </summary>
        /// <returns>true if succeeded</returns>
        private static bool openExceptionTab()
        {
            int times = 4;
            int tryLimit = 0;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("Policy Exceptions")));
                    driver.FindElement(By.LinkText("Policy Exceptions")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.XPath("//a[contains(text(),\'Add Exception\')]")));
                    return true;
                }
                catch (NoSuchElementException)
                {
                    Report.detailOutput.WriteLine("couldn't open exception tab");
                    continue;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                   continue;
                }
            }
            return false;
        }
        
        /// <summary>
        /// insert new command: in commands page press new, then enter command selected in value field
        /// </summary>
        /// <param name="command"></param>
        /// <returns>true if succeeded</returns>
        private static bool InsertNewCommand(string command)
        {
            int tryLimit = 0;
            int numOfTry = 4;
            bool success = true;
            while (tryLimit < numOfTry)
            {
                tryLimit++;
                try
                {
                    // Reset at the start of every try, so the result reflects the last try only.
                    // After four failed tries it returns false.
                    success = true;
                    driver.Navigate().GoToUrl(test_url);
                    driver.FindElement(By.LinkText("Commands")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("New")));
                    driver.FindElement(By.LinkText("New")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.CssSelector(".custom-combobox-input")));
                    driver.FindElement(By.CssSelector(".custom-combobox-input")).Click();
                    driver.FindElement(By.CssSelector(".custom-combobox-input")).SendKeys(command);
                    wait.Until(ExpectedConditions.ElementIsVisible(By.Id("ui-id-1")));
                    driver.FindElement(By.Id("ui-id-1")).Click();
                    return true;
                }
                catch (NoSuchElementException)
                {
                    Console.WriteLine("couldn't send command {0}", command);
                    success = false;
                    continue;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("wait timed out!!!!");
                    success = false;
                    continue;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(30);
                    driver.Navigate().GoToUrl(test_url);
                    success = false;
                    continue;                   
                }
            }
            return success;
        }       
       
        /// <summary>
        /// send command where id is empty
        /// </summary>
        /// <param name="command"></param>
        /// <returns>true if succeeded</returns>
        public static bool SendCommand(string command)
        {
            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't send command {0}", command);
                return false;
            }
            if (!createCommand())
                return false;
            return true;
        }

        /// <summary>
        /// send delete policy command
        /// </summary>
        /// <param name="policyID"></param>
        /// <returns></returns>
        public static bool SendDeletePolicy(string policyID)
        {
            string command = "Deletes a policy -- OP_REQ_DELETE_POLICY";
            if (!InsertNewCommand(command))
            {
                return false;
            }

            try
            {
                // open id field
                wait.Until(ExpectedConditions.ElementIsVisible(By.Name("command_params[PolicyId]")));
                driver.FindElement(By.Name("command_params[PolicyId]")).Click();
                // little trick in case that the value won't appear
                driver.FindElement(By.Name("command_params[PolicyId]")).SendKeys(policyID);
                if (!createCommand())
                    return (false);
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't send command {0}", command);
                return false;
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("couldn't send command {0}, timed out", command);
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// send command where id isn't empty
        /// </summary>
        /// <param name="command"></param>
        /// <param name="ownerID"></param>
        /// <returns>true if succeeded</returns>
        public static bool SendCommand(string command,string ownerID)
        {
            if (!InsertNewCommand(command))
                return false;
            try
            {
                // open id field
                wait.Until(ExpectedConditions.ElementIsVisible(By.Name("command_params[OwnerId]")));
                driver.FindElement(By.Name("command_params[OwnerId]")).Click();
                // little trick in case that the value won't appear
                driver.FindElement(By.Name("command_params[OwnerId]")).SendKeys(ownerID);
                if (!createCommand())
                    return false;
            }
            catch (NoSuchElementException)
            {
                Console.WriteLine("couldn't send command {0}", command);
                return false;
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("couldn't send command {0}, timed out", command);
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// send download version command
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static bool sendDownloadVersion(Dictionary<string,object> arguments)
        {
            object version; object bank; object upgrade;
            bool success=false;
            if (!arguments.TryGetValue("buildNumber", out version))
            {
                Console.WriteLine("no specified version");
                return false;
            }
            bool bankI=arguments.TryGetValue("bank",out bank);
            bool upgradeI=arguments.TryGetValue("doUpgrade",out upgrade);
            // The non-short-circuit & is harmless, because both TryGetValue calls have already
            // run.
            if(bankI&upgradeI)
                success= sendDownloadVersion(version.ToString(),
                    bank.ToString(), (bool)upgrade);
            else if(bankI)
                success = sendDownloadVersion(version.ToString(), bank.ToString(), true);
            else if(upgradeI)
                success = sendDownloadVersion(version.ToString(), "D", (bool)upgrade);
            else
                success = sendDownloadVersion(version.ToString(), "D", true);

            return success;
        }

        /// <summary>
        /// send download version command in portal
        /// </summary>
        /// <param name="version"></param>
        /// <param name="bank"></param>
        /// <param name="upgrade"></param>
        /// <returns></returns>
        public static bool sendDownloadVersion(string version,string bank,bool upgrade)
        {
            const string suffix = "IL.bin";
            string fileName = version + suffix;
            // downloading version
            string command = "Download firmware -- OP_REQ_DBM_WORKSET_DNLD";
            // insert new command
            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't send command {0}", command);
                return false;
            }
                

            // select version from list
            if (!selectDropdown("command_params[ServerFileName]", fileName))
                return false;

            // select bank
            string bankChoise = "1";
            // A, B and D map to option values 1, 2 and 3 in any letter case. Any other bank falls
            // back to "1".
            if (bank.ToUpper() == "A")
                bankChoise = "1";
            if (bank.ToUpper() == "B")
                bankChoise = "2";
            if (bank.ToUpper() == "D")
                bankChoise = "3";

            if (!selectDropdown("command_params[bankID]", bankChoise))
                return false;

            // select upgrade
            string upgradeboolean = "1";
            // true selects option "1" and false selects "0".
            if (!upgrade)
                upgradeboolean = "0";
            else
                upgradeboolean = "1";
           
            if (!selectDropdown("command_params[do_upgrade]", upgradeboolean))
                return false;

            // send command to create it
            if (!createCommand())
                return false;

            return true;            
        }

        /// <summary>
        /// overload version of sendVersion
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool sendDownloadVersion(string version)
        {
            return sendDownloadVersion(version, "D",true);
        }

        /// <summary>
        /// overload version of sendVersion
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool sendDownloadVersion(string version,string bank)
        {
            return sendDownloadVersion(version, bank, true);
        }

        /// <summary>
        /// select from dropdown list in commands page
        /// </summary>
        /// <param name="dropdownName"> command name</param>
        /// <param name="value">value to insert</param>
        /// <returns></returns>
        private static bool selectDropdown(string dropdownName,string value)
        {
            try
            {
                wait.Until(ExpectedConditions.ElementIsVisible(By.Name(dropdownName)));
                // Clicking before and after the selection opens and then closes the list.
                driver.FindElement(By.Name(dropdownName)).Click();

                var selectBank = driver.FindElement(By.Name(dropdownName));
                var selectElement = new SelectElement(selectBank);
                selectElement.SelectByValue(value);
                driver.FindElement(By.Name(dropdownName)).Click();
                return true;
            }
            catch (NoSuchElementException ex)
            {
                Report.detailOutput.WriteLine("couldn't choose from dropdown {0}, {1}", dropdownName, ex.Message);
                return false;
            }
            catch (WebDriverTimeoutException)
            {
                Report.detailOutput.WriteLine("couldn't choose from dropdown {0}, timed out", dropdownName);
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }            
        }

        /// <summary>
        /// send set irrigation command
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool sendSetIrrigation(string data)
        {
            string command = "Set irrigation exists -- OP_REQ_ALG_CNF_IRRIG_SYS_EXISTS_SET";

            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't open new command {0}", command);
                return false;               
            }
               
            try
            {
                wait.Until(ExpectedConditions.ElementIsVisible(By.Name("command_params[data]")));
                driver.FindElement(By.Name("command_params[data]")).Click();
               
                driver.FindElement(By.Name("command_params[data]")).SendKeys(data);
                if (!createCommand())
                    return false;
            }
            catch (NoSuchElementException)
            {
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// send generate keep alive command
        /// </summary>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public static bool sendGenerateKA(string minutes)
        {
            string command = "Sets next comm window in minutes -- OP_REQ_SMG_GEN_KEEP_ALIVE";

            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't open new command {0}", command);
                return false;
            }

            try
            {
                wait.Until(ExpectedConditions.ElementIsVisible(By.Name("command_params[minutes]")));
                driver.FindElement(By.Name("command_params[minutes]")).Click();

                driver.FindElement(By.Name("command_params[minutes]")).SendKeys(minutes);
                if (!createCommand())
                    return false;
            }
            catch (NoSuchElementException)
            {
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// send close valve command
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool sendCloseValve(string id)
        {
            string command = "Close valve -- OP_REQ_VLV_CLSVLV";
            return SendCommand(command,id);      
        }

        /// <summary>
        /// sends open valve command
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool sendOpenValve(string id)
        {
            string command = "Open valve -- OP_REQ_VLV_OPNVLV";
            return SendCommand(command, id);
        }

        /// <summary>
        /// sends clear leaks command
        /// </summary>
        /// <returns></returns>
        public static bool sendClearLeaks()
        {
            string command = "Clear all leaks -- OP_REQ_ALG_CLEAR_ALL_LEAKS";
            return SendCommand(command);
        }

        /// <summary>
        /// send delete valve error flag command
        /// </summary>
        /// <returns></returns>
        public static bool sendDeleteValveError()
        {
            string command = "Delete valve error flag -- OP_REQ_CLEAN_VALVE_ERROR";
            return SendCommand(command);
        }

        /// <summary>
        /// send enable water system command
        /// </summary>
        /// <returns></returns>
        public static bool sendEnableCommand()
        {
            string command = "Enable -- OP_REQ_SMG_ENABLE";
            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't send command {0}", command);
                return false;
            }
            if (!createCommand())
                return false;
            return true;
        }


        /// <summary>
        /// send disable water system command
        /// </summary>
        /// <returns></returns>
        public static bool sendDisableCommand()
        {
            string command = "Disable -- OP_REQ_SMG_DISABLE";
            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't send command {0}", command);
                return false;
            }
            if (!createCommand())
                return false;
            return true;
        }

        /// <summary>
        /// send reset water system command
        /// </summary>
        /// <returns></returns>
        public static bool sendResetCommand()
        {
            string command = "Reset -- OP_REQ_SMG_RESET";
            if (!InsertNewCommand(command))
            {
                Report.detailOutput.WriteLine("couldn't send command {0}", command);
                return false;
            }

            try
            {
                wait.Until(ExpectedConditions.ElementIsVisible(By.Name("command_params[schedule]")));
                driver.FindElement(By.CssSelector(".glyphicon-calendar")).Click();
                driver.FindElement(By.Name("command_params[schedule]")).Click();
                if (!createCommand())
                    return false;
            }
            catch (NoSuchElementException)
            {
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// finalize insertion of new command
        /// </summary>
        /// <returns></returns>
        private static bool createCommand()
        {
            try
            {
               // click "new"            
               wait.Until(ExpectedConditions.ElementIsVisible(By.Id("new_command_button")));
               wait.Until(ExpectedConditions.ElementToBeClickable(By.Id("new_command_button")));
               driver.FindElement(By.Id("new_command_button")).Click();
               try
               {
                    string alertText = driver.SwitchTo().Alert().Text;
                    if (alertText.Contains("Command with this attributes already exists"))
                    {
                        Report.detailOutput.WriteLine("Couldn't insert new command' error : {0}", alertText);
                    }
               }
               catch (NoAlertPresentException)
               {
                        // do nothing
               }
               wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("New")));
            }
            catch (NoSuchElementException)
            {
                Report.detailOutput.WriteLine("new command button isn't present");
                return false;
            }
            catch (WebDriverTimeoutException)
            {
                Report.detailOutput.WriteLine("timed out waiting for new button to be visible");
                return false;
            }
            catch (WebDriverException)
            {
                Report.detailOutput.WriteLine("WebDriverException");
                driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                driver.Navigate().GoToUrl(test_url);
                return false;
            }
            return true;
        }

        /// <summary>
        /// get leak type from leak detect notification argument dictionary
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private static DataBase.leakType getLeakType(Dictionary<string, string> arguments)
        {
            string leakTypeString;
            DataBase.leakType typeToFind;
            if (!arguments.TryGetValue("leakType", out leakTypeString))
            {
                MessageBox.Show("Please specify leak type for leak detect");
                Report.detailOutput.WriteLine("no leak type in leak detect");
                typeToFind = DataBase.leakType.NULL;
            }
            else
                typeToFind = (DataBase.leakType)Enum.Parse(typeof(DataBase.leakType), leakTypeString);
            return typeToFind;
        }

        /// <summary>
        /// gets argument for validation and validates th notification
        /// </summary>
        /// <param name="jsonCommand"></param>
        /// <param name="timeout"></param>
        /// <param name="dateAndTime"></param>
        /// <returns></returns>
        public static bool validateCommand(string jsonCommand, int timeout,DateTime dateAndTime)
        {
            Dictionary<string, string> arguments = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonCommand);
            string step = "";
            if(!arguments.TryGetValue("step",out step)) 
            {
                Report.detailOutput.WriteLine("NO step to validate in portal validation, PLEASE specify");
                return false;
            }
            switch (step)
            {
                case "warningThreshold":
                    DataBase.leakType typeOfLeak = getLeakType(arguments);
                    return WaitAndRefresh(timeout, 20,warningVer,dateAndTime,typeOfLeak);
                case "closeThreshold":
                    DataBase.leakType typeOfLeakC = getLeakType(arguments);
                    return WaitAndRefresh(timeout, 20, closeThrVerification, dateAndTime, typeOfLeakC);
                case "endOfleak":
                    DataBase.leakType typeofend = getLeakType(arguments);
                    return WaitAndRefresh(timeout, 20, endOfLeakVerP, dateAndTime, typeofend);
                case "ignoreReminder":
                    DataBase.leakType typeOfLeakI = getLeakType(arguments);
                    return WaitAndRefresh(timeout, 20, ignoreNotificationVer, dateAndTime, typeOfLeakI);
                // The attempt words must match attemptToCloseVerPortal: FIRST, SECOND or THIRD.
                case "firstAttemptToClose":
                    return WaitAndRefresh(timeout, 20, attemptToCloseVerPortal, dateAndTime,"FIRST");
                case "secondAttemptToClose":
                    return WaitAndRefresh(timeout, 20, attemptToCloseVerPortal, dateAndTime,"SECOND");
                case "thirdAttemptToClose":
                    return WaitAndRefresh(timeout, 20, attemptToCloseVerPortal, dateAndTime, "THIRD");
                case "valveError":
                    return WaitAndRefresh(timeout, 20, valveErrorEventVerP,dateAndTime);
                case "keepAlive":
                    return WaitAndRefresh(timeout, 20, keepAliveVerP, dateAndTime);
                case "openValve":
                    // openValve and closeValve require commandId. Without it the indexer throws
                    // KeyNotFoundException.
                    string idOpen = arguments["commandId"];
                    return WaitAndRefresh(timeout,20, openValveEventVerification, dateAndTime, idOpen);
                case "closeValve":
                    string idClose = arguments["commandId"];
                    return WaitAndRefresh(timeout, 20, closeValveEventVerification, dateAndTime, idClose);
            }
            return false;
        }

        /// <summary>
        /// wait for bool condition to meet, refershing the website and sending KA automatically
        /// </summary>
        /// <param name="waitMaxMin"></param>
        /// <param name="refreshTimeoutSEC"></param>
        /// <param name="boolFun"></param>
        /// <returns></returns>
        public static bool WaitAndRefresh(int waitMaxMin,int refreshTimeoutSEC,Func<bool> boolFun)
        {
            
            Stopwatch timer = Stopwatch.StartNew();
            bool result ;
            // Integer division: a wait of 5 minutes gives 2, so the keep alive goes out on the
            // first pass after 2 minutes. A wait of 1 gives 0, so it goes out on the first pass.
            int half = waitMaxMin / 2;
            bool sentOnce = false;
            // The last check can happen up to one refresh interval after the deadline, because the
            // time is compared only after each sleep.
            while(!(result= boolFun.Invoke()) &&(timer.Elapsed.TotalMinutes< waitMaxMin))
            {
                if(timer.Elapsed.TotalMinutes>half&&!sentOnce)
                {
                    Report.detailOutput.WriteLine("sending KA");
                    // Sent at most once per wait. Its own result is not checked.
                    sendGenerateKA("0");
                    sentOnce = true;
                }
                Thread.Sleep(TimeSpan.FromSeconds(refreshTimeoutSEC));
                driver.Navigate().Refresh();
            }
            if (result)
                return true;
            Report.detailOutput.WriteLine("timed out in portal, waited for {0}", waitMaxMin);
            return false;
        }

        /// <summary>
        /// wait for bool condition to meet with string as argument
        /// refershing the website and sending KA automatically
        /// </summary>
        /// <param name="waitMax"></param>
        /// <param name="refreshTimeout"></param>
        /// <param name="boolFun"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public static bool WaitAndRefresh(int waitMax, int refreshTimeout, Func<string, bool> boolFun,string variable)
        {
            Stopwatch timer = Stopwatch.StartNew();
            bool result;
            int half = waitMax / 2;
            bool sentOnce = false;
            while (!(result = boolFun.Invoke(variable)) && timer.Elapsed.TotalMinutes < waitMax)
            {
                if (timer.Elapsed.TotalMinutes > half && !sentOnce)
                {
                    Report.detailOutput.WriteLine("sending KA");
                    sendGenerateKA("0");
                    sentOnce = true;
                }
                Thread.Sleep(TimeSpan.FromSeconds(refreshTimeout));
                driver.Navigate().Refresh();
            }
            if (result)
                return true;
            Report.detailOutput.WriteLine("timed out in portal, waited for {0}", waitMax);
            return false;
        }

        /// <summary>
        /// wait for bool condition to meet refershing the website and sending KA
        /// </summary>
        /// <param name="waitMax"></param>
        /// <param name="refreshTimeout"></param>
        /// <param name="boolFun"></param>
        /// <param name="date">start time</param>
        /// <returns></returns>
        public static bool WaitAndRefresh(int waitMax, int refreshTimeout, Func<DateTime, bool> boolFun, DateTime date)
        {
            Stopwatch timer = Stopwatch.StartNew();
            bool result;
            int half = waitMax / 2;
            bool sentOnce = false;
            while (!(result = boolFun.Invoke(date)) && timer.Elapsed.TotalMinutes < waitMax)
            {
                if (timer.Elapsed.TotalMinutes > half && !sentOnce)
                {
                    sendGenerateKA("0");
                    Report.detailOutput.WriteLine("sending KA");
                    sentOnce = true;
                }
                Thread.Sleep(TimeSpan.FromSeconds(refreshTimeout));
                driver.Navigate().Refresh();
            }
            if (result)
                return true;
            Report.detailOutput.WriteLine("timed out in portal, waited for {0}", waitMax);
            return false;
        }

        /// <summary>
        /// wait for bool condition to meet with leak type as argument
        /// refershing the website and sending KA automatically
        /// </summary>
        /// <param name="waitMax"></param>
        /// <param name="refreshTimeout"></param>
        /// <param name="boolFun"></param>
        /// <param name="date">start time</param>
        /// <param name="variable">leak type</param>
        /// <returns></returns>
        public static bool WaitAndRefresh(int waitMax, int refreshTimeout, Func<DateTime, DataBase.leakType, bool> boolFun, DateTime date, DataBase.leakType variable)
        {
            Stopwatch timer = Stopwatch.StartNew();
            bool result;
            int half = waitMax / 2;
            bool sentOnce = false;
            while (!(result = boolFun.Invoke(date, variable)) && timer.Elapsed.TotalMinutes < waitMax)
            {
                if (timer.Elapsed.TotalMinutes > half && !sentOnce)
                {
                    Report.detailOutput.WriteLine("sending KA");
                    sendGenerateKA("0");
                    sentOnce = true;
                }
                Thread.Sleep(TimeSpan.FromSeconds(refreshTimeout));
                driver.Navigate().Refresh();
            }
            if (result)
                return true;
            Report.detailOutput.WriteLine("timed out in portal, waited for {0}", waitMax);
            return false;

        }

        /// <summary>
        /// wait for bool condition to meet with string as argument
        /// refershing the website and sending KA automatically
        /// </summary>
        /// <param name="waitMax"></param>
        /// <param name="refreshTimeout"></param>
        /// <param name="boolFun"></param>
        /// <param name="date"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public static bool WaitAndRefresh(int waitMax, int refreshTimeout, Func<DateTime, string, bool> boolFun, DateTime date, string variable)
        {
            Stopwatch timer = Stopwatch.StartNew();
            bool result;
            int half = waitMax / 2;
            bool sentOnce = false;
            while (!(result = boolFun.Invoke(date, variable)) && timer.Elapsed.TotalMinutes < waitMax)
            {
                if (timer.Elapsed.TotalMinutes > half && !sentOnce)
                {
                    Report.detailOutput.WriteLine("sending KA");
                    sendGenerateKA("0");
                    sentOnce = true;
                }
                Thread.Sleep(TimeSpan.FromSeconds(refreshTimeout));
                driver.Navigate().Refresh();
            }
            if (result)
                return true;
            Report.detailOutput.WriteLine("timed out in portal, waited for {0}", waitMax);
            return false;
        }

        /// <summary>
        /// versio  download verificaction - 1. check request command fields 2. chekc response and event command fields
        /// basic checkup
        /// </summary>
        /// <param name="time">start of ceck time</param>
        /// <param name="version">version to check its upgrade</param>
        /// <returns></returns>
        public static bool versionDownloadVerPortal(DateTime time,string version)
        {
            string resName = "OP_RES_DBM_WORKSET_DNLD";
            string evtName = "OP_EVT_DBM_WORKSET_DNLD";
            string verField = "ServerFileName";

            if (!upgradeReqVer(version, time))
                return false;

            if (!checkCommandsPortalRE(resName, verField, version, time))
                return false;

            if (!checkCommandsPortalRE(evtName, verField, version, time))
                return false;

            return true;
        }

        /// <summary>
        /// verify delete policy in response event, after request event appear in log
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private static bool deletePolicyVerification(DateTime time)
        {
            string requestField = "PolicyId";
            string requestName = "OP_REQ_DELETE_POLICY";
            string responseName = "OP_RES_DELETE_POLICY";
            string policyId = "";
            // Uses the newest delete request since time and takes its PolicyId to find the
            // matching response.
            Dictionary<string, string> requestToCheck = getReqContentDict(requestName, time);
            if (requestToCheck == null)
                return false;
            // Without PolicyId the out value is null, so no response can match and the check
            // fails.
            if (!requestToCheck.TryGetValue(requestField, out policyId))
                Report.detailOutput.WriteLine("Couldn't extract policy id from request command");

            Dictionary<string, string> resToCheck = getResContentDict(responseName, requestField, policyId, time);
            if (resToCheck == null)
                return false;

            if (!isResponseZero(resToCheck))
            {
                // Response code 5 is also accepted, with a note in the report.
                if(isResponseFive(resToCheck))
                {
                    Report.detailOutput.WriteLine("policy deleted with response code 5 - exception with end time that passed");
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// checkCommand with response isZero- used for 
        /// </summary>
        /// <param name="commandName"></param>
        /// <param name="verFiled"></param>
        /// <param name="verValue"></param>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        private static bool checkCommandsPortalRE(string commandName, string verFiled,
            string verValue, DateTime startOfTest)
        {
            Dictionary<string, string> resDict = getResContentDict(commandName, verFiled, verValue, startOfTest);
            if (resDict != null)
            {
                if (isResponseZero(resDict))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// verify the version upgrade was requested by this test - check request command for the upgrade
        /// by comparing the new and old versions
        /// </summary>
        /// <param name="version">old version</param>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        private static bool upgradeReqVer(string version, DateTime startOfTest)
        {
            // Looks only at the first download request found since startOfTest.
            string reqCommandContent = getReqContent("OP_REQ_DBM_WORKSET_DNLD", startOfTest);
            if (reqCommandContent == null)
                return false;
            Dictionary<string, string> resDict = showToDictionary(reqCommandContent);
            string serverFileName;
            if (resDict.TryGetValue("ServerFileName", out serverFileName))
            {
                if (serverFileName.Contains(version))
                    return true;
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// delete policy verification - of both request and response command
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="policyID"></param>
        /// <returns></returns>
        public static bool deletePolicyCommandVer(DateTime startOfTest, string policyID)
        {
            string policyName = "PolicyId";
            string reqName = "OP_REQ_DELETE_POLICY";
            string resName = "OP_RES_DELETE_POLICY";

            Dictionary<string, string> reqDict = getReqContent(reqName, startOfTest, policyName, policyID);
            if (reqDict == null)
            {
                return false;
            }

            Dictionary<string, string> resDict = getResContentDict(resName, policyName, policyID, startOfTest);
            if (resDict == null)
            {
                return false;
            }

            // Every request field must appear in the response with the same value. Extra fields in
            // the response are allowed.
            if (compareDictionaries(reqDict, resDict))
            {
                if (isResponseZero(resDict))
                {
                    //---------- for summery-------------
                    Console.WriteLine("------------------- portal delete policy: pass -----------------------------");
                    //------ for detail-------
                    Report.detailOutput.WriteLine("portal delete policy: pass");
                    return true;
                }
                else
                {
                    //---------- for summery-------------
                    Console.WriteLine("------------------- portal delete policy: fail -----------------------------");

                    //-------- for detail--------
                    Report.detailOutput.WriteLine("portal delete policy: fail");
                    return false;
                }
            }
            else
            {
                //---------- for summery-------------
                Console.WriteLine("------------------- portal delete policy: fail -----------------------------");
                //-------- for detail--------
                Report.detailOutput.WriteLine("portal delete policy: fail");
                return false;
            }
        }

        /// <summary>
        /// policy set verification - response and request
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        public static bool policyVerPortal(DateTime startOfTest)
        {
            string policyName = "PolicyId";
            string setCommandReq = "OP_REQ_POLICY_SET";
            string setCommandRes = "OP_RES_POLICY_SET";
            string policyID = "";

            // The newest set-policy request since startOfTest decides which policy id is checked.
            string setCommand = getReqContent(setCommandReq, startOfTest);
            if (setCommand == null)
            {
                Report.detailOutput.WriteLine("no request for set policy");
                return false;
            }

            Dictionary<string, string> setCommandReqDict = showToDictionary(setCommand);
            // A request without PolicyId throws KeyNotFoundException here. currentPolicy is
            // updated before the response is checked, so it changes even when the check fails.
            policyID = setCommandReqDict[policyName];
            currentPolicy = policyID;

            Dictionary<string, string> setCommandResDict = getResContentDict(setCommandRes, policyName, policyID, startOfTest);
            if (setCommandResDict == null)
            {
                Report.detailOutput.WriteLine("no response for set policy");
                return false;
            }

            if (compareDictionaries(setCommandReqDict, setCommandResDict))
            {
                if (isResponseZero(setCommandResDict))
                {
                    //---------- for summery-------------
                    Console.WriteLine("------------------- portal set policy: pass -----------------------------");
                    //------ for detail-------
                    Report.detailOutput.WriteLine("portal set policy: pass");
                    return true;
                }
                else
                {
                    //---------- for summery-------------
                    Console.WriteLine("------------------- portal set policy: fail, response code isn' zero -----------------------------");

                    //-------- for detail--------
                    Report.detailOutput.WriteLine("portal set policy: fail, response code isn' zero");
                    return false;
                }
            }
            else
            {
                //---------- for summery-------------
                Console.WriteLine("------------------- portal set policy: fail, differences between request show fields and response show fields -----------------------------");
                //-------- for detail--------
                Report.detailOutput.WriteLine("portal set policy: fail, differences between request show fields and response show fields");
                return false;
            }
        }

        /// <summary>
        /// verfies no response is empty in commands page
        /// </summary>
        /// <returns></returns>
        public static bool noRespondeIsEmptyVer()
        {
            var tabtext = "No respond";
            IList<IWebElement> entries = getCommandList("request", tabtext);
            // A list that could not be read is null and fails the check. Only an empty tab passes.
            if (entries != null && entries.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// close valve verificaction - response and event commands    
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool closeValveVerificationPortal(DateTime startOfTest, string id)
        {
            string requestName = "OP_REQ_VLV_CLSVLV";
            string responceName = "OP_RES_VLV_CLSVLV";
            string evtName = "OP_EVT_VLV_CLSVLV";
            return OCVerification(requestName, responceName, evtName, startOfTest, id);          
        }

        /// <summary>
        /// only event verification, for open valve when request id different from
        /// changed id
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool openValveEventVerification(DateTime startOfTest, string id)
        {
            string evtName = "OP_EVT_VLV_OPNVLV";
            string idField = "OwnerId";

            Dictionary<string, string> evtDict = getResContentDict(evtName, idField, id, startOfTest);
            if (evtDict == null)
            {
                return false;
            }
            if (!isResponseZero(evtDict))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Event-only check, like openValveEventVerification, for the close valve event.
        /// </summary>
        public static bool closeValveEventVerification(DateTime startOfTest, string id)
        {
            string evtName = "OP_EVT_VLV_CLSVLV";
            string idField = "OwnerId";

            Dictionary<string, string> evtDict = getResContentDict(evtName, idField, id, startOfTest);
            if (evtDict == null)
            {
                return false;
            }
            if (!isResponseZero(evtDict))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// close valve event verification where owner id is close valve attempt number
        /// </summary>
        /// <param name="date"></param>
        /// <param name="attemptNumber"></param>
        /// <returns></returns>
        public static bool attemptToCloseVerPortal(DateTime date,string attemptNumber)
        {
            // Each attempt is matched by a fixed OwnerId: 1, 4 or 5. Attempt names are compared in
            // any letter case.
            string idNumber = "";
            if (attemptNumber.ToUpper().Equals("FIRST"))
            {
                idNumber = "1";
            }
            else if (attemptNumber.ToUpper().Equals("SECOND"))
            {
                idNumber = "4";
            }
            else if(attemptNumber.ToUpper().Equals("THIRD"))
            {
                idNumber = "5";
            }
            else
            {
                Report.detailOutput.WriteLine("not legal attempt number");
                return false;
            }
            return closeValveEventVerification(date, idNumber);
        }

        /// <summary>
        /// open valve verification - response and event command requests
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool openValveVerificationPortal(DateTime startOfTest, string id)
        {
            string commandName = "OP_REQ_VLV_OPNVLV";
            string responceName = "OP_RES_VLV_OPNVLV";
            string eventName = "OP_EVT_VLV_OPNVLV";
            return OCVerification(commandName, responceName, eventName, startOfTest, id);                    
        }

        /// <summary>
        /// verfication of open and close valve scenario 
        /// 1. check request command for change in owner id
        /// 2. check response and event that their command and owner id are different from first one in request command
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <param name="evt"></param>
        /// <param name="time"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static bool OCVerification(string request, string response, string evt, DateTime time, string id)
        {
            string idField = "OwnerId";
            //---------- request -----
            Dictionary<string, string> reqDict = getReqContent(request, time, idField, id);
            if (reqDict == null)
            {
                return false;
            }
            //-----------response -----
            Dictionary<string, string> resDict = getResContentDict(response, "ResponseCode.ResponseCode", "0", time);
            if (resDict == null)
            {
                return false;
            }
            //-----------event ------------
            Dictionary<string, string> evtDict = getResContentDict(evt, idField, id, time);
            if (evtDict == null)
            {
                return false;
            }
            if (compareDictionaries(reqDict, evtDict))
            {
                if (isResponseZero(evtDict))
                {
                    return true;
                }
                else
                    return false;

            }

            return false;
        }

        /// <summary>
        /// verification of clear leaks scenario
        /// 1. check request command for clear leaks command
        /// 2. check response command for response code zero
        /// 3. check event notificatin for each one of the leak types that leak notification = clear (0)
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static bool clearLeaksVerificationP(DateTime time)
        {

            string reqName = "OP_REQ_ALG_CLEAR_ALL_LEAKS";
            string resName = "OP_RES_ALG_CLEAR_ALL_LEAKS";
            string evtName = "OP_EVT_SMG_LEAKDETECT";
            string evtLeaklevel = "LeakNotificationLevel";

            string requestContent = getReqContent(reqName, time);
            if (requestContent == null)
                return false;

            Dictionary<string, string> resDict = getResContentDict(resName, "ResponseCode.ResponseCode", "0", time);
            if (resDict == null)
            {
                return false;
            }

            Dictionary<string, string> evtDict;
            string leakLevel;
            // LeakType values 0 to 5 must each have a leak event since time, and each of those
            // events must have notification level "0".
            for (int i = 0; i < 6; i++)
            {
                evtDict = getResContentDict(evtName, "LeakType", i.ToString(), time);
                if (evtDict == null)
                    return false;
                if (!evtDict.TryGetValue(evtLeaklevel, out leakLevel))
                {
                    return false;
                }
                else
                {
                    if (!leakLevel.Equals("0"))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// verfication delete valve error notification
        /// 1. check request command
        /// 2. check response command for response code zero
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        public static bool deleteVEverP(DateTime startOfTest)
        {
            string reqName = "OP_REQ_CLEAN_VALVE_ERROR";
            string resName = "OP_RES_CLEAN_VALVE_ERROR";

            // The request only has to exist. The response is found by response code 0.
            string resContent = getReqContent(reqName, startOfTest);
            if (resContent == null)
            {
                return false;
            }

            Dictionary<string, string> resDict = getResContentDict(resName, "ResponseCode.ResponseCode", "0", startOfTest);
            if (resDict == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// search for reset event in commands page and report its reason
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns>true if reset event appears</returns>
        public static bool resetEventSearch(DateTime startOfTest)
        {
            string evtName = "OP_EVT_SMG_RESET_ST";
            Dictionary<string, string> evtDict = getResContentDict(evtName, startOfTest);
            if (evtDict == null)
            {
                return false;
            }
            // The event must hold ResetReason, ResetLocation and WatchDogResetReson, or the
            // indexer throws KeyNotFoundException.
            Report.detailOutput.WriteLine("!!!!!!! Reset appears in portal !!!! - reset reason = {0}, reset location = {1}, watchdog = {2}",
                evtDict["ResetReason"], evtDict["ResetLocation"], evtDict["WatchDogResetReson"]);
            Report.mainOutput.WriteLine("!!!!!!! Reset appears in portal !!!! - reset reason = {0}, reset location = {1}, watchdog = {2}",
                evtDict["ResetReason"], evtDict["ResetLocation"], evtDict["WatchDogResetReson"]);
            return true;
        }

        /// <summary>
        /// verfication for enable command
        /// 1. check request command
        /// 2. check response command for response code zero
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        public static bool enableVerPortal(DateTime startOfTest)
        {
            string reqName = "OP_REQ_SMG_ENABLE";
            string resName = "OP_RES_SMG_ENABLE";

            string resContent = getReqContent(reqName, startOfTest);
            if (resContent == null)
            {
                return false;
            }

            Dictionary<string, string> resDict = getResContentDict(resName, "ResponseCode.ResponseCode", "0", startOfTest);
            if (resDict == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// verification for disable water system
        /// 1. check request command
        /// 2. check response command for response code zero
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        public static bool disableVerPortal(DateTime startOfTest)
        {
            string reqName = "OP_REQ_SMG_DISABLE";
            string resName = "OP_RES_SMG_DISABLE";

            string resContent = getReqContent(reqName, startOfTest);
            if (resContent == null)
            {
                return false;
            }

            Dictionary<string, string> resDict = getResContentDict(resName, "ResponseCode.ResponseCode", "0", startOfTest);
            if (resDict == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// verify reset command scenario
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        public static bool resetVerP(DateTime startOfTest)
        {
            string reqName = "OP_REQ_SMG_RESET";
            string resName = "OP_RES_SMG_RESET";
            string evtName = "OP_EVT_SMG_RESET_ST";

            string reqContent = getReqContent(reqName, startOfTest);
            if (reqContent == null)
                return false;

            Dictionary<string, string> resDict = getResContentDict(resName, "ResponseCode.ResponseCode", "0", startOfTest);
            if (resDict == null)
                return false;

            // Only the presence of a reset event since startOfTest is checked, not its content.
            string evtContent = getResContentString(evtName, startOfTest);
            if (evtContent == null)
                return false;

            return true;
        }

        /// <summary>
        /// verfication for set irrigation command
        /// 1. check request command
        /// 2. check response command for response code zero
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool setIrrigationVerPortal(DateTime startOfTest, string data)
        {
            string reqName = "OP_REQ_ALG_CNF_IRRIG_SYS_EXISTS_SET";
            string resName = "OP_RES_ALG_CNF_IRRIG_SYS_EXISTS_SET";
            // Both the request and the response must carry the same data value, and the response
            // code must be 0.
            Dictionary<string, string> reqDict = getReqContent(reqName, startOfTest, "data", data);
            if(reqDict==null)
            {
                return false;
            }

            Dictionary<string, string> resDict = getResContentDict(resName, "data", data, startOfTest);
            if(resDict==null)
            {
                return false;
            }

            if(!isResponseZero(resDict))
            {
                Report.detailOutput.WriteLine("response code isn't zero in {0}", resName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// verfication of leak type=warning scenario
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="leakT"></param>
        /// <returns></returns>
        public static bool warningVer(DateTime startOfTest,DataBase.leakType leakT)
        {
            string evtName = "OP_EVT_SMG_LEAKDETECT";
            string evtLevel = "LeakNotificationLevel";
            string evtType = "LeakType";

            string typeString = getLeakTypeOfEnum(leakT);
            if (typeString == null)
                return false;

            // Takes the first level 2 event found since startOfTest. When its LeakType differs,
            // the check fails, and WaitAndRefresh tries again after the next reload.
            Dictionary<string, string> evtDict = getResContentDict(evtName, evtLevel, "2", startOfTest);
            if (evtDict == null)
            {
                return false;
            }
            if (evtDict[evtType] != typeString)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// verfication of leak type=close scenario
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="leakT"></param>
        /// <returns></returns>
        public static bool closeThrVerification(DateTime startOfTest, DataBase.leakType leakT)
        {
            string evtName = "OP_EVT_SMG_LEAKDETECT";
            string evtLevel = "LeakNotificationLevel";
            string evtType = "LeakType";

            string typeString = getLeakTypeOfEnum(leakT);
            if (typeString == null)
                return false;

            // Same as warningVer, with notification level 3.
            Dictionary<string, string> evtDict = getResContentDict(evtName, evtLevel, "3", startOfTest);
            if (evtDict == null)
            {
                return false;
            }
            if (evtDict[evtType] != typeString)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// verfication of end of leak scenario
        /// </summary>
        /// <param name="time"></param>
        /// <param name="typeOfLeak"></param>
        /// <returns></returns>
        public static bool endOfLeakVerP(DateTime time, DataBase.leakType typeOfLeak)
        {
            string evtName = "OP_EVT_SMG_LEAKDETECT";
            string evtLevel = "LeakNotificationLevel";
            string evtType = "LeakType";

            string typeString = getLeakTypeOfEnum(typeOfLeak);
            if (typeString == null)
                return false;

            // Here the event is found by leak type, and its level must then be "0".
            Dictionary<string, string> evtDict = getResContentDict(evtName, evtType, typeString, time);
            if (evtDict == null)
            {
                return false;
            }
            string levelToCheck;
            if(!evtDict.TryGetValue(evtLevel,out levelToCheck))
            {
                return false;
            }
            if (!levelToCheck.Equals("0"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// verification of ignore notification scenario
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <param name="leakT"></param>
        /// <returns></returns>
        public static bool ignoreNotificationVer(DateTime startOfTest, DataBase.leakType leakT)
        {
            string evtName = "OP_EVT_SMG_LEAKDETECT";
            string evtLevel = "LeakNotificationLevel";
            string evtType = "LeakType";

            string typeString = getLeakTypeOfEnum(leakT);
            if (typeString == null)
                return false;

            // Same as warningVer, with notification level 4.
            Dictionary<string, string> evtDict = getResContentDict(evtName, evtLevel, "4", startOfTest);
            if (evtDict == null)
            {
                return false;
            }
            if (evtDict[evtType] != typeString)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// verfication keep alive command from WS
        /// </summary>
        /// <param name="startOfTest"></param>
        /// <returns></returns>
        public static bool keepAliveVerP(DateTime startOfTest)
        {
            string evtName = "OP_EVT_SMG_KEEPALV";
            string evtContent = getResContentString(evtName, startOfTest);
            if (evtContent == null) 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// get leak type matching string to test leak type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string getLeakTypeOfEnum(DataBase.leakType type)
        {
            string leakType = "";
            switch (type)
            {
                case DataBase.leakType.MAJOR:
                    leakType = "0";
                    break;
                case DataBase.leakType.MAJOR_JITTERY:
                    leakType = "0";
                    break;
                case DataBase.leakType.MODERATE_HIGH:
                    leakType = "1";
                    break;
                case DataBase.leakType.MODERATE_MEDIUM:
                    leakType = "1";
                    break;
                case DataBase.leakType.MODERATE_LOW:
                    leakType = "1";
                    break;
                case DataBase.leakType.MINOR_FAST_LSF:
                    leakType = "4";
                    break;
                case DataBase.leakType.MINOR_STAT_LSF:
                    leakType = "2";
                    break;
                case DataBase.leakType.MINOR_FAST_RPP:
                    leakType = "5";
                    break;
                case DataBase.leakType.MINOR_STAT_RPP:
                    leakType = "3";
                    break;
                case DataBase.leakType.NULL:
                    leakType = null;
                    break;
                default:
                    leakType = null;
                    break;
            }
            return leakType;
        }

        /// <summary>
        /// verific valve error notification in event notification tab
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool valveErrorEventVerP(DateTime date)
        {
            string evtName = "OP_EVT_VALVE_ERROR";

            // Passes when a valve error event since date has ValveError "1".
            Dictionary<string, string> evtDict = getResContentDict(evtName, "ValveError", "1", date);
            if (evtDict == null)
            {
                return false;
            }
            
            return true;

        }

        /// <summary>
        /// get version number from commands page
        /// </summary>
        /// <returns></returns>
        public static string getCurrentVersionNumber()
        {
            Dictionary<string,string> commandsHeader = getCommandsHeader();
            string version;
            if(commandsHeader != null && commandsHeader.TryGetValue("Version",out version))
            {
                return version;
            }
            return null;
        }

        /// <summary>
        /// checks that version number in commands page is equal to given version number
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool versionCheck(string version)
        {
            Dictionary<string, string> commandsHeader = getCommandsHeader();
            string versionInPortal;
            if (commandsHeader != null && commandsHeader.TryGetValue("Version", out versionInPortal))
            {
                // The version must match the Version header exactly, including letter case.
                if (version.Equals(versionInPortal))
                {
                    return true;
                }
                Report.detailOutput.WriteLine("version in portal commands page - {0} is different from expected version - {1}", versionInPortal, version);
            }
            else
            {
                Report.detailOutput.WriteLine("Couldn't extract version number from portal commands page");
            }
            return false;
        }

        /// <summary>
        /// open edit page
        /// </summary>
        /// <returns></returns>
        private static bool openEditPage()
        {
            int tryLimit = 0;
            int times = 4;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    driver.Navigate().GoToUrl(test_url);
                    driver.FindElement(By.LinkText("Edit")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.Name("commit")));
                    return true;
                }
                catch (NoSuchElementException)
                {
                    continue;
                }
                catch (WebDriverTimeoutException)
                {
                    continue;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// get all edit fields with their current values
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string,string> getEditFields()
        {
             if (!openEditPage())
                return null;
            Dictionary<string, string> editFields = new Dictionary<string, string>();
            string labelText="";
            string value="";
            // Only visible form groups are read, skipping any hidden group or group inside a
            // hidden div.
            IList<IWebElement> fields = driver.FindElements(By.XPath("//div[contains(@class, 'form-group') and not(contains(@class, 'hide')) and not(parent::div[@class='hide']) ]"));
            foreach (IWebElement cur in fields)
            {
                try
                {
                    //find label text for key
                    IWebElement labelElem = cur.FindElement(By.XPath(".//label[contains(@class, 'col-sm-3  control-label')]"));
                    // Labels are the keys. Two fields with the same label make Add throw
                    // ArgumentException, which none of these handlers catch.
                    labelText = labelElem.Text;
                    
                    //check if input element
                    try
                    {
                        IWebElement valuesComponent =
                            cur.FindElement(By.XPath(".//div[contains(@class, 'col-sm-9')]"));
                        try
                        {
                            IWebElement inputValueComponent =
                                valuesComponent.FindElement(By.XPath(".//*[contains(@class,  'form-control')]"));
                            string tagName = inputValueComponent.TagName;
                            // An input gives its value attribute, and a select gives its selected
                            // option's text. Other tags are skipped.
                            if (tagName.Contains("input"))
                            {
                                value = inputValueComponent.GetAttribute("value");
                                editFields.Add(labelText, value);
                            }
                            else if (tagName.Contains("select"))
                            {
                                SelectElement select = new SelectElement(inputValueComponent);
                                value = select.SelectedOption.Text;
                                editFields.Add(labelText, value);
                            }
                        }
                        catch (NoSuchElementException)
                        {
                            (bool radio, string val) = lookForRadioElem(cur);
                            if (radio)
                            {
                                value = val;
                                editFields.Add(labelText, value);
                            }
                        }
                    }
                    catch (NoSuchElementException)
                    {
                        // Groups without a col-sm-9 block are searched for radios in col-sm-8.
                        IWebElement element = cur.FindElement(By.XPath(".//div[contains(@class, 'col-sm-8')]"));
                        (bool isRadio, string valToUse) = lookForRadioElem(element);
                        if (isRadio)
                        {
                            value = valToUse;
                            editFields.Add(labelText, value);
                        }
                    }
                   // break if in node level 
                    if (labelText.Contains("Node"))
                    {
                        break;
                    }
                }
                catch (NoSuchElementException)
                {
                    // do nothing - not an element that we search for
                }
                catch(WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    return null;
                }
            }
            return editFields;
        }

        /// <summary>
        /// look for radio element in edit page
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static (bool,string) lookForRadioElem(IWebElement element)
        {
            // Returns the label text of the first radio whose input carries the checked attribute,
            // or (false, "") when none does.
            try
            {
               IList<IWebElement> radioInputs=element.FindElements(By.ClassName("radio-inline"));
               foreach(IWebElement cur in radioInputs)
                {
                    IWebElement curInput = cur.FindElement(By.XPath(".//input"));
                    if(isAttribtuePresent(curInput,"checked"))
                    {
                        return (true,cur.Text);
                    }                                   
                }
                return (false,"");
            }
            catch(NoSuchElementException)
            {
                return (false, "");
            }
            catch(WebDriverException)
            {
                Report.detailOutput.WriteLine("webDriverException");
                return (false, "");
            }
        }

        /// <summary>
        /// checks if attribute is present in element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        private static bool isAttribtuePresent(IWebElement element,string attribute)
        {
            bool result = false;
            try
            {
                // GetAttribute returns null when the attribute is absent, so any non-null value
                // counts as present.
                string value = element.GetAttribute(attribute);
                if (value!=null)
                {
                    result = true;
                }
            }
            catch (Exception) 
            {
                // do nothing - return false wtih cath
            }
            return result;
        }

        /// <summary>
        /// get product value s
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> getProductVal()
        {
            // Up to three tries. Missing elements and timeouts retry, and other
            // WebDriverExceptions return null at once.
            int tryLimit = 0;
            int times = 3;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    driver.Navigate().GoToUrl(test_url);

                    // open product conf 
                    driver.FindElement(By.LinkText("Product")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("Edit")));

                    wait.Until(ExpectedConditions.ElementExists(By.Id("conf_OP_REQ_ALG_CNF_PIPE_DIAMETER_CONFIG_SET")));

                    Dictionary<string, string> ProdDict = new Dictionary<string, string>();
                    IWebElement prodHeadline = driver.FindElement(By.Id("conf_OP_REQ_ALG_CNF_PIPE_DIAMETER_CONFIG_SET"));                        
                    // Only the text from the first "{" through the first "}" is kept. For Title
                    // {"a"=>"1"} note, that is {"a"=>"1"}. A nested object would be cut at its
                    // first closing brace.
                    string prodConf = prodHeadline.FindElement(By.XPath("./parent::*")).Text;
                    int index = prodConf.IndexOf("{");
                    if (index >= 0)
                    {
                        prodConf = prodConf.Substring(index);
                    }
                    index = prodConf.IndexOf("}");
                    if (index >= 0)
                    {
                        prodConf = prodConf.Substring(0, index + 1);

                    }
                    
                    ProdDict = showToDictionary(prodConf);
                    
                    return ProdDict;
                }
                catch (NoSuchElementException)
                {
                    continue;
                }
                catch (WebDriverTimeoutException)
                {
                    continue;
                }
                catch (WebDriverException)
                {
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);
                    return null;
                }
            }
               
            return null;
        }
       
        /// <summary>
        /// gets response content from commands page
        /// 1. get all response commands
        /// 2. iterate overt command response and match to input command name and date
        /// 3. check content of command for field name and value
        /// </summary>
        /// <param name="command"></param>
        /// <param name="verField"></param>
        /// <param name="verValue"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static Dictionary<string, string> getResContentDict(string command,string verField,
            string verValue, DateTime dateTime)
        {
            IList<IWebElement> commands = getCommandList("response", "All commands");
            if (commands == null)
                return null;
            IList<IWebElement> commandContentList;
            foreach (IWebElement cur in commands)
            {
                try
                {
                    commandContentList = cur.FindElements(By.TagName("td")); 
                }
                catch (StaleElementReferenceException)
                {
                    return null; // the table changed while it was read: the next try reads it anew
                }
                catch (NoSuchElementException)
                {
                    return null;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("webDriverException");
                    return null;
                }

                // A row with fewer than ten cells makes the indexing below throw
                // ArgumentOutOfRangeException.
                var commandName = commandContentList[1].Text;
                if (commandName.Equals(command))
                {
                    //the tenth entry in commands is time
                    DateTime curTime = DateTime.Parse(commandContentList[9].Text);
                    if (curTime >= dateTime)
                    {
                        String strContent;
                        try
                        {
                            strContent = commandContentList[2].FindElement(By.XPath(".//div[@class='command_content']")).GetAttribute("textContent");
                        }
                        catch (NoSuchElementException)
                        {
                            return null;
                        }
                        catch (WebDriverException)
                        {
                            Report.detailOutput.WriteLine("webDriverException");
                            return null;
                        }
                        Dictionary<string, string> dictContent = showToDictionary(strContent);
                        string field;
                        if (dictContent.TryGetValue(verField, out field))
                        {
                            if (field.Equals(verValue))
                            {
                                return dictContent;
                            }
                        }
                    }
                    else
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// gets response content from commands page
        /// 1. get all response commands
        /// 2. iterate overt command response and match to input command name and date
        /// 3. create content dictionary
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static Dictionary<string, string> getResContentDict(string command, DateTime dateTime)
        {
            IList<IWebElement> commands = getCommandList("response", "All commands");
            if (commands == null)
                return null;
            IList<IWebElement> commandContentList = null;
            foreach (IWebElement cur in commands)
            {
                try
                {
                    commandContentList = cur.FindElements(By.TagName("td"));
                }
                catch (NoSuchElementException)
                {
                    return null;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    return null;
                }

                var commandName = commandContentList[1].Text;
                if (commandName.Equals(command))
                {                
                    DateTime curTime = DateTime.Parse(commandContentList[9].Text);
                    if (curTime >= dateTime)
                    {
                        String strContent;
                        try
                        {
                            strContent = commandContentList[2].FindElement(By.XPath(".//div[@class='command_content']")).GetAttribute("textContent");
                        }
                        catch (NoSuchElementException)
                        {
                            return null;
                        }
                        catch (WebDriverException)
                        {
                            Report.detailOutput.WriteLine("webDriverException");
                            return null;
                        }
                        Dictionary<string, string> dictContent = showToDictionary(strContent);
                        return dictContent;
                        
                    }
                    else
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// gets response content from commands page
        /// 1. get all response commands
        /// 2. iterate overt command response and match to input command name and date
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string getResContentString(string command, DateTime dateTime)
        {
            IList<IWebElement> commands = getCommandList("response", "All commands");
            if (commands == null)
                return null;
            IList<IWebElement> commandContentList = null;
            foreach (IWebElement cur in commands)
            {
                try
                {
                    commandContentList = cur.FindElements(By.TagName("td"));
                }
                catch (NoSuchElementException)
                {
                    return null;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    return null;
                }

                var commandName = commandContentList[1].Text;
                if (commandName.Equals(command))
                {
                    DateTime curTime = DateTime.Parse(commandContentList[9].Text);
                    if (curTime >= dateTime)
                    {
                        String strContent;
                        try
                        {
                            strContent = commandContentList[2].FindElement(By.XPath(".//div[@class='command_content']")).GetAttribute("textContent");
                        }
                        catch (NoSuchElementException)
                        {
                            return null;
                        }
                        catch (WebDriverException)
                        {
                            Report.detailOutput.WriteLine("WebDriverException");
                            return null;
                        }

                        return strContent;                       
                    }
                    else
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// gets request content as a dictionary
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static Dictionary<string, string> getReqContentDict(string command, DateTime dateTime)
        {
            string command_content = getReqContent(command, dateTime);
            if (command_content == null)
                return null;
            Dictionary<string, string> command_dict = showToDictionary(command_content);
            return command_dict;           
        }

        /// <summary>
        /// gets request content from commands page
        /// 1. get all request commands
        /// 2. iterate overt command request and match to input command name and date
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string getReqContent(string command, DateTime dateTime)
        {
            IList<IWebElement> commands = getCommandList("request", "All commands");
            if (commands == null)
                return null;
            IList<IWebElement> commandContentList;
            foreach (IWebElement cur in commands)
            {
                try
                {
                    commandContentList = cur.FindElements(By.TagName("td"));
                }
                catch (NoSuchElementException)
                {
                    return null;
                }
                catch (WebDriverException)
                {
                    Report.detailOutput.WriteLine("WebDriverException");
                    return null;
                }

                var commandName = commandContentList[1].Text;
                if (commandName.Equals(command))
                {
                    //the tenth entry in commands is time
                    DateTime curTime = DateTime.Parse(commandContentList[9].Text);
                    if (curTime >= dateTime)
                    {
                        string content = null;
                        try
                        {
                            content = commandContentList[2].FindElement(By.XPath(".//div[@class='command_content']")).GetAttribute("textContent");
                        }
                        catch (NoSuchElementException)
                        {
                            return null;
                        }
                        catch (WebDriverException)
                        {
                            Report.detailOutput.WriteLine("WebDriverException");
                            return null;
                        }
                        return content;
                    }
                    else
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// gets request content from commands page
        /// 1. get all request commands
        /// 2. iterate overt command request and match to  input command name and date
        /// 3. check content of command for field name and value
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dateTime"></param>
        /// <param name="verField"></param>
        /// <param name="verValue"></param>
        /// <returns></returns>
        public static Dictionary<string, string> getReqContent(string command, DateTime dateTime, string verField, string verValue)
        {
            string reqContent = getReqContent(command, dateTime);
            if (reqContent == null)
                return null;
            Dictionary<string, string> commandDict = showToDictionary(reqContent);
            string field;
            if (commandDict.TryGetValue(verField, out field))
            {
                if (field.Equals(verValue))
                {
                    return commandDict;
                }
            }
            return null;
        }

        /// <summary>
        ///  gets command header from commands page (version number and timezone)
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> getCommandsHeader()
        {
            int tryLimit = 0;
            int times = 4;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    Dictionary<string, string> resDict = new Dictionary<string, string>();
                    driver.Navigate().GoToUrl(test_url);
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("Commands")));
                    driver.FindElement(By.LinkText("Commands")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("New")));
                    // The first table on the commands page holds the header. Header cells are
                    // paired with body cells by position.
                    IList<IWebElement> headerList = driver.FindElements(By.XPath("//table[@class='table table-striped table-bordered']"));
                    var headerTable = headerList[0];
                    IList<IWebElement> headerFields = headerTable.FindElements(By.XPath(".//thead//th"));
                    IList<IWebElement> headerVals = headerTable.FindElements(By.XPath(".//tbody//td"));
                    for (int i = 0; i < headerFields.Count; i++)
                    {
                        // Fewer body cells than header cells makes headerVals[i] throw
                        // ArgumentOutOfRangeException, and a repeated header makes Add throw
                        // ArgumentException. Neither is caught.
                        resDict.Add(headerFields[i].GetAttribute("textContent").Trim(), headerVals[i].GetAttribute("textContent").Trim());
                    }
                    return resDict;

                }
                catch (NoSuchElementException e)
                {
                    Console.WriteLine("exception is thrown {0}", e.Message);
                    Report.logOut.WriteLine("exception is thrown {0}", e.Message);
                    continue;
                }
                catch (WebDriverTimeoutException e)
                {
                    Console.WriteLine("exception is thrown {0}", e.Message);
                    Report.logOut.WriteLine("exception is thrown {0}", e.Message);
                    continue;
                }
                catch (WebDriverException)
                {
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(40);
                    driver.Navigate().GoToUrl(test_url);
                    continue;
                }
            }
            return null;
        }

        
        /// <summary>
        /// get list of commands from commandList from commandsPage
        /// </summary>
        /// <param name="commandType">command list type</param>
        /// <param name="tab">specific tab in command paeg (all command, no respond, in progress, max tries, fail)</param>
        /// <returns></returns>
        private static IList<IWebElement> getCommandList(string commandType, string tab)
        {
            int tryLimit = 0;
            int times = 4;
            while (tryLimit < times)
            {
                tryLimit++;
                try
                {
                    driver.Navigate().GoToUrl(test_url);
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("Commands")));
                    driver.FindElement(By.LinkText("Commands")).Click();
                    wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("New")));
                    // Any tab other than "All commands" is clicked. Its URL fragment is then
                    // waited for and the page reloaded before the rows are read.
                    if (!tab.Contains("All"))
                    {
                        driver.FindElement(By.LinkText(tab)).Click();
                        string urlFields;
                        // A tab containing "respond" maps to norespond, and one containing
                        // "progress" to inprogress. Every other tab is expected at max_retries.
                        if (tab.Contains("respond"))
                            urlFields = "norespond";
                        else if (tab.Contains("progress"))
                            urlFields = "inprogress";
                        else urlFields = "max_retries";
                        wait.Until(ExpectedConditions.UrlContains(urlFields));
                        driver.Navigate().Refresh();
                        wait.Until(ExpectedConditions.ElementIsVisible(By.LinkText("New")));
                    }

                    IList<IWebElement> commandsList = driver.FindElements(By.XPath("//table[@class='table table-striped table-bordered']/tbody"));

                    // The second table is the command list, and the first is the header that
                    // getCommandsHeader reads.
                    var commandsTable = commandsList[1];

                    IList<IWebElement> commandTableList = null;

                    // Response rows carry the red_border class and request rows blue_border. Any
                    // other commandType returns null without retrying.
                    if (commandType.Equals("response"))
                    {
                        commandTableList = commandsTable.FindElements(By.ClassName("red_border"));
                        
                    }
                    else if (commandType.Equals("request"))
                    {
                        commandTableList = commandsTable.FindElements(By.ClassName("blue_border"));  
                    }

                    return commandTableList;
                }
                catch (NoSuchElementException e)
                {
                    Console.WriteLine("exception is thrown {0}", e.Message);
                    Report.logOut.WriteLine("exception is thrown {0}", e.Message);
                    continue;
                }
                catch (WebDriverTimeoutException e)
                {
                    Console.WriteLine("exception is thrown {0}", e.Message);
                    Report.logOut.WriteLine("exception is thrown {0}", e.Message);
                    continue;
                }
                catch (WebDriverException)
                {
                    // Raises the driver's implicit wait to 60 seconds for every later lookup, not
                    // only here.
                    driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(60);
                    driver.Navigate().GoToUrl(test_url);
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// turns string of command content to dictionary
        /// </summary>
        /// <param name="commandContent"></param>
        /// <returns></returns>
        public static Dictionary<string, string> showToDictionary(string commandContent)
        {
            // Turns the portal's "=>" separators into JSON colons: {"a"=>"1"} becomes {"a":"1"}.
            // Every "=>" is replaced, including any inside values.
            string jsonContent = commandContent.Replace("=>", ":");
            // Values must be scalars to fit a string dictionary. Text that is not valid JSON makes
            // Newtonsoft throw.
            Dictionary<string, string> resDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonContent);
            return resDict;
        }

        /// <summary>
        /// compares dictionaries where its possible that dictionary 1 will be larger in size
        /// </summary>
        /// <param name="dict1"></param>
        /// <param name="dict2"></param>
        /// <returns></returns>
        public static bool compareDictionaries(Dictionary<string,string> dict1, Dictionary<string,string> dict2)
        {
            bool result = true;
            foreach (KeyValuePair<string, string> cur in dict1)
            {
                string key = cur.Key;
                string val2;
                if (dict2.TryGetValue(key, out val2))
                {
                    string val1 = dict1[key];
                    if (val1.Equals(val2))
                    {
                        continue;
                    }
                    else 
                    {
                        Console.WriteLine("Difference in field {0}: value before - {1}, value after - {2}", 
                            cur.Key, val1, val2);
                        result = false;
                    }
                    continue;
                }
                else
                {
                    Console.WriteLine("Difference in fields: no field after upgrade - {0}", cur.Key);
                    result = false;
                }

            }
            return result;
        }

        /// <summary>
        /// check if dictionary is not null and response code is five
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        private static bool isResponseFive(Dictionary<string, string> dict)
        {
            if (dict == null)
                return false;
            string code;
            if (dict.TryGetValue("ResponseCode.ResponseCode", out code))
            {
                if (code.Equals("5"))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// check if dictionary is not null and response code is zero
        ///  used for most verficator functions
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static bool isResponseZero(Dictionary<string,string> dict)
        {
            if (dict == null)
                return false;
            string code;
            if(dict.TryGetValue("ResponseCode.ResponseCode",out code))
            {
                if(code.Equals("0"))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// gets string what consists of content with matching field to command
        /// </summary>
        /// <param name="command"></param>
        /// <param name="verField"></param>
        /// <param name="verValue"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string getResContentString(string command, string verField,
        string verValue, DateTime dateTime)
        {
            IList<IWebElement> commands = getCommandList("response", "All commands");
            if (commands == null)
                return null;
            IList<IWebElement> commandContentList;
            foreach (IWebElement cur in commands)
            {
                commandContentList = cur.FindElements(By.TagName("td"));
                var commandName = commandContentList[1].Text;
                if (commandName.Equals(command))
                {
                    //the tenth entry in commands is time
                    DateTime curTime = DateTime.Parse(commandContentList[9].Text);
                    if (curTime >= dateTime)
                    {
                        String strContent = commandContentList[2].FindElement(By.XPath(".//div[@class='command_content']")).GetAttribute("textContent");
                        Dictionary<string, string> dictContent = showToDictionary(strContent);
                        string field;
                        if (dictContent.TryGetValue(verField, out field))
                        {
                            if (verValue.Equals(field))
                            {
                                return strContent;
                            }
                        }
                    }
                    else
                        return null;
                }
            }

            return null;
        }
    }
}
