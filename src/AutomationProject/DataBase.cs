/*
 * Static shared data for the automation: connection and tester settings, tables that convert
 * hours, minutes and month numbers, option enums, leak types, and the text markers expected in
 * terminal output for each event. Every member is static, so all callers in the process read and
 * change the same values.
 */
using System.Collections.Generic;





// This class holds all the information that needs to be remembered from DB creation to alert

namespace AutomationProject
{
    public class DataBase
    {
        /// <summary>
        /// Null until assigned elsewhere; being static, one assignment is seen everywhere.
        /// </summary>
        public static string userName;
        public static string password;
        public static string testerName;
        public static string waterSystemUrl;

        /// <summary>
        /// Keys 0 to 23 map to {h / 4 + 1, h % 4 + 1}. For example, 13 gives 13 / 4 = 3, plus 1
        /// makes 4, and 13 % 4 = 1, plus 1 makes 2, which is {4, 2}.
        /// </summary>
        public static Dictionary<int, int[]> HoursDict = new Dictionary<int, int[]>()
        {
            { 0, new int[] { 1,1 } },
            { 1, new int[] { 1,2 } },
            { 2, new int[] { 1,3 } },
            { 3, new int[] { 1,4 } },
            { 4, new int[] { 2,1 } },
            { 5, new int[] { 2,2 } },
            { 6, new int[] { 2,3 } },
            { 7, new int[] { 2,4 } },
            { 8, new int[] { 3,1 } },
            { 9, new int[] { 3,2 } },
            { 10, new int[] { 3,3 } },
            { 11, new int[] { 3,4 } },
            { 12, new int[] { 4,1 } },
            { 13, new int[] { 4,2 } },
            { 14, new int[] { 4,3 } },
            { 15, new int[] { 4,4 } },
            { 16, new int[] { 5,1 } },
            { 17, new int[] { 5,2 } },
            { 18, new int[] { 5,3 } },
            { 19, new int[] { 5,4 } },
            { 20, new int[] { 6,1 } },
            { 21, new int[] { 6,2 } },
            { 22, new int[] { 6,3 } },
            { 23, new int[] { 6,4 } }
        };
        /// <summary>
        /// Only multiples of 5 are keys, so a minute such as 7 throws KeyNotFoundException on
        /// indexing. Each value is {m / 20 + 1, (m / 5) % 4 + 1}. For example, 35 gives 35 / 20 =
        /// 1, making 2, and 35 / 5 = 7, with 7 % 4 = 3, making 4, which is {2, 4}.
        /// </summary>
        public static Dictionary<int, int[]> MinutesDict = new Dictionary<int, int[]>()
        {
            { 0, new int[] { 1, 1} },
            { 5, new int[] { 1, 2} },
            { 10, new int[] { 1, 3} },
            { 15, new int[] { 1, 4} },
            { 20, new int[] { 2, 1} },
            { 25, new int[] { 2, 2} },
            { 30, new int[] { 2, 3} },
            { 35, new int[] { 2, 4} },
            { 40, new int[] { 3, 1} },
            { 45, new int[] { 3, 2} },
            { 50, new int[] { 3, 3} },
            { 55, new int[] { 3, 4} }
        };
        /// <summary>
        /// Keyed 1 to 12, the same range as DateTime.Month.
        /// </summary>
        public static Dictionary<int, string> MonthDict = new Dictionary<int, string>()
        {
            { 1, "Jan" },
            { 2, "Feb" },
            { 3, "Mar" },
            { 4, "Apr" },
            { 5, "May" },
            { 6, "Jun" },
            { 7, "Jul" },
            { 8, "Aug" },
            { 9, "Sep" },
            { 10, "Oct" },
            { 11, "Nov" },
            { 12, "Dec" }
        };
        /// <summary>
        /// Starts at SUNDAY = 0, the same order as System.DayOfWeek, so casting between the two
        /// maps day by day.
        /// </summary>
        public enum dayOfWeek
        {
            SUNDAY, MONDAY, TUESDAY, WEDNESDAY, THURSDAY, FRIDAY, SATURDAY
        }

        public enum autoShutoff
        {
            ENABLED, DISABLED
        }
        public enum detectionModeEnum
        {
            FIXED, ADAPTIVE
        }

        public enum closeValveBool
        {
            YES, NO, DOESNTMATTER
        }
        public enum algoMode
        {
            // EVENT_BASED == each event is saved, we cant have two leak events simultunously
            // CUMULATIVE == events are saved in buckets, 
            EVENT_BASED, CUMULATIVE
        }

        /// <summary>
        /// Maps an event name to text expected in the terminal output. Several lists are empty, so
        /// those events have no fixed marker here.
        /// </summary>
        public static Dictionary<string, List<string>> terminalValid = new Dictionary<string, List<string>>()
        {
            { "firstAttemptToClose", new List<string> {"Close the valve due to leak"} },
            { "secondAttemptToClose", new List<string> {"First attempt to close the valve failed - Retry"} },
            { "thirdAttemptToClose", new List<string> {"Second attempt to close the valve has failed"} },
            { "valveError", new List<string> {"Third attempt to close the valve has failed - Valve Error"} },
            { "openValve", new List<string> {"VALVE_STATUS_OPEN"} },
            { "closeValve", new List<string> {"VALVE_STATUS_CLOSE"} },
            { "warningThreshold", new List<string> () },
            { "closeThreshold", new List<string> () },
            { "ignoreReminder", new List<string> {"30 Minutes After Ignore"} },
            { "endOfleak", new List<string> () },
            { "keepAlive", new List<string> {"Sending Keep-Alive message"} },
            { "ignoreMode", new List<string> { "Ignoring high flow" } },

        };

        /// <summary>
        /// Both dictionaries start empty and are shared process-wide.
        /// </summary>
        public static Dictionary<string,string> editDictionary = new Dictionary<string, string>();
        public static Dictionary<string,string> pipeConfigDictionary = new Dictionary<string, string>();
        /// <summary>
        /// NULL is first, so it has value 0 and is default(leakType). injectWaterFlow parses these
        /// member names case-sensitively.
        /// </summary>
        public enum leakType
        {
            NULL,
            MAJOR,
            MAJOR_JITTERY,
            MODERATE_HIGH,
            MODERATE_MEDIUM,
            MODERATE_LOW,
            MINOR_STAT_LSF,
            MINOR_STAT_RPP,
            MINOR_FAST_LSF,
            MINOR_FAST_RPP
        }

        /// <summary>
        /// OPEN is 0 and CLOSE is 1, which is why valveChange also accepts "0" and "1".
        /// </summary>
        public enum valveAction
        {
            OPEN, CLOSE
        }

    }
}
