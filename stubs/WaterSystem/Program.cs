// Stand-in for the two outside systems the program tests through (../../../shared/water-system.md):
// the water system's web portal (HTTP, driven by Selenium) and the leak device behind it, whose
// serial console is reached over a loopback TCP port (socat links it to a pty named COM4) and
// whose water meter is fed by the NI-DAQmx stand-in's UDP datagrams. Every answer is computed from
// what it is sent: forms, commands, pulses. Settings come from environment variables.
using System;
using System.Threading;

namespace WaterSystem
{
    static class Settings
    {
        public static int PortalPort = Int("PORTAL_PORT", 8080);
        public static string User = Environment.GetEnvironmentVariable("PORTAL_USER") ?? "tester@water.test";
        public static string Password = Environment.GetEnvironmentVariable("PORTAL_PASSWORD") ?? "water";
        public static int ConsolePort = Int("CONSOLE_PORT", 9751);
        public static int DaqPort = Int("DAQ_PORT", 9750);
        public static int BufferSeconds = Int("BUFFER_SECONDS", 60);

        private static int Int(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }
    }

    static class Program
    {
        static void Main()
        {
            var device = new Device();
            device.Start();
            new Portal(device).Start();
            Console.WriteLine("water system: portal http://127.0.0.1:{0}/water_systems/1, console tcp {1}, pulses udp {2}, buffer {3} s",
                Settings.PortalPort, Settings.ConsolePort, Settings.DaqPort, Settings.BufferSeconds);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
