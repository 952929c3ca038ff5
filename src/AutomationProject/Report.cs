/*
 * Holds three shared report writers that open in append mode when the class is first used. They
 * live under data/report, two directories above the working directory, with today's date in each
 * file name, so runs on the same day add to the same files.
 */
using AutomationProject;
using System;
using System.IO;

namespace AutomationProject
{
    class Report
    {
        static string path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.FullName;
        public static TextWriter detailOutput = new StreamWriter(Path.Combine(path, "data", "report", string.Format("detailOutput_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd"))), true);
        public static TextWriter mainOutput = new StreamWriter(Path.Combine(path, "data", "report", string.Format("mainOutput_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd"))), true);
        public static TextWriter logOut = new StreamWriter(Path.Combine(path, "data", "report", string.Format("logs_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd"))), true);
    }
}
