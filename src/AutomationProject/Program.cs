/*
 * Runs one pass of the scenario tests, and cleans up and exits early if setup fails. The finally
 * block closes the report writers, serial port and browser even when the run throws.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using Newtonsoft.Json;
using OpenQA.Selenium.Support.Extensions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AutomationProject
{
    class Program
    {
        static async Task Main(string[] args)
        {
            ScenarioController sc = new ScenarioController();
            bool set = await sc.init();
            if (!set)
            {
                sc.closeAll();
                Environment.Exit(0);
            }
            int count = 0;
            try
            {
            // The bound of 1 gives exactly one pass over the scenario file; raising it repeats the
            // whole file with the same setup.
            while (count<1)
            {
            await sc.TextParser();
            count++;
            Console.WriteLine("count = {0}", count);
            Report.detailOutput.WriteLine("count = {0}", count);
            }
            }
            finally
            {
                sc.closeAll();
            }
            Console.WriteLine("Done!");
            Environment.Exit(0);
        }
    }
}
