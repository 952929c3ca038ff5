/*
 * Checks the station's recording parser and its flow playback from the outside, by reading the
 * ASCII datagrams the program sends over UDP. WithDaq points the program at a loopback listener
 * through the DAQ_PORT environment variable. It hands the test body a list that a background
 * thread fills, and the body reads that list only under a lock on it. The playback tests start a
 * flow through BuildingBlocksController, then check that stopping it or closing the station window
 * leaves the digital line at 0 and that no more datagrams arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using TestStation;

namespace AutomationProject.Tests
{
    /// <summary>
    /// NUnit runs fixtures that carry an Order attribute ahead of unordered ones, lower numbers
    /// first.
    /// </summary>
    [Order(1)]
    public class TestStationTests
    {
        /// <summary>
        /// Recordings are found from Setup.Root, which the one-time setup fills in, so the path
        /// does not depend on the working directory that setup changes.
        /// </summary>
        private static string Recording(string leak) => Path.Combine(Setup.Root, "data", "waterFlow", leak + ".bin");

        [Test]
        public void FileParserDigitalGivesOneMillisecondPulsesBetweenIntervals()
        {
            List<Tuple<uint, double>> values = new FileParser().GetTimeValues(Recording("MAJOR"), true);
            Assert.That(values.Count, Is.EqualTo(80));  // a pulse and an interval for each of the 40 recorded intervals
            Assert.That(values[0], Is.EqualTo(Tuple.Create(1u, 3.3)));
            Assert.That(values[1], Is.EqualTo(Tuple.Create(100u, 0.0)));  // 205/2048 s
        }

        [Test]
        public void FileParserAnalogTurnsEachIntervalIntoTheGeneratorVoltage()
        {
            // Analog mode yields one value per recorded interval, half as many as digital mode's
            // pulse-and-interval pairs.
            List<Tuple<uint, double>> values = new FileParser().GetTimeValues(Recording("MODERATE_LOW"), false);
            Assert.That(values.Count, Is.EqualTo(40));
            Assert.That(values[0].Item1, Is.EqualTo(500u));
            Assert.That(values[0].Item2, Is.EqualTo(0.0019 * (3600 / 0.5 * 0.049) + 0.5).Within(1e-9));
        }

        // the DAQ stand-in's datagrams, "<channel> <value>", received while body runs
        private static void WithDaq(Action<List<string>> body)
        {
            // Binding to port 0 lets the system pick a free port, which is then read back from the
            // socket and passed on through DAQ_PORT.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Kept so the finally block can put the variable back; a null previous value
                // removes the variable again.
                string previous = Environment.GetEnvironmentVariable("DAQ_PORT");
                Environment.SetEnvironmentVariable("DAQ_PORT", ((IPEndPoint)listener.Client.LocalEndPoint).Port.ToString());
                var received = new List<string>();
                // A background thread does not keep the test process alive if it is still blocked
                // in Receive.
                var reader = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // Receive blocks until the listener is disposed at the end of the using block,
                    // which makes it throw and ends the thread quietly.
                    try { while (true) { string d = Encoding.ASCII.GetString(listener.Receive(ref from)); lock (received) received.Add(d); } }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true };
                reader.Start();
                try
                {
                    body(received);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DAQ_PORT", previous);
                }
            }
        }

        [Test]
        public void InjectWaterFlowPlaysPulsesIntoTheDaqUntilStopWaterFlow()
        {
            WithDaq(received =>
            {
                var bb = new BuildingBlocksController();
                var args = new Dictionary<string, object> { { "step", "injectWaterFlow" }, { "leakType", "MAJOR" } };
                Assert.That(bb.InvokeMethod("injectWaterFlow", args).Result, Is.True);
                int pulses;
                // Only the line-high datagrams count as pulses.
                lock (received) pulses = received.Count(d => d == "Dev1/port0/line1 1");
                Assert.That(pulses, Is.GreaterThan(20));  // ten a second, five seconds
                Assert.That(bb.InvokeMethod("stopWaterFlow", new Dictionary<string, object>()).Result, Is.True);
                lock (received) { Assert.That(received.Last(), Is.EqualTo("Dev1/port0/line1 0")); pulses = received.Count; }
                // A second with no new datagrams shows that playback really ended, rather than
                // just setting the line low once.
                Thread.Sleep(1000);
                lock (received) Assert.That(received.Count, Is.EqualTo(pulses));
            });
        }

        // the station window's own controls: switching to the flow generator and back, then its close button
        [Test]
        public void StationWindowLeavesNoOutputDrivingWhenSwitchedOrClosed()
        {
            WithDaq(received =>
            {
                var bb = new BuildingBlocksController();
                var args = new Dictionary<string, object> { { "step", "injectWaterFlow" }, { "leakType", "MAJOR" } };
                Assert.That(bb.InvokeMethod("injectWaterFlow", args).Result, Is.True);
                try
                {
                    // Single throws unless exactly one station window is open.
                    Form1 station = Application.OpenForms.OfType<Form1>().Single();
                    var analog = (CheckBox)station.Controls["analogOutput"];
                    // Looks only at datagrams from index from onward, so output sent before a
                    // switch does not count.
                    Func<string, int, bool> sentAfter = (channel, from) => { lock (received) return received.Skip(from).Any(d => d.StartsWith(channel)); };
                    int mark;
                    lock (received) mark = received.Count;
                    // The change goes through Invoke so it runs on the window's own thread; the
                    // next assertion polls every 100 ms for up to 10 s.
                    station.Invoke(new Action(() => analog.Checked = true));
                    Assert.That(() => sentAfter("Dev1/ao1", mark), Is.True.After(10000, 100));
                    lock (received) mark = received.Count;
                    station.Invoke(new Action(() => analog.Checked = false));
                    Assert.That(() => sentAfter("Dev1/port0/line1", mark), Is.True.After(10000, 100));
                    lock (received) Assert.That(received.Last(d => d.StartsWith("Dev1/ao1")), Is.EqualTo("Dev1/ao1 0"));  // the generator is off again
                    station.Invoke(new Action(station.Close));  // the title bar's close button
                    Thread.Sleep(500);
                    // Half a second is allowed for the close to take effect before checking that
                    // the line was left at 0.
                    lock (received) { Assert.That(received.Last(), Is.EqualTo("Dev1/port0/line1 0")); mark = received.Count; }
                    Thread.Sleep(1000);
                    lock (received) Assert.That(received.Count, Is.EqualTo(mark));
                }
                finally
                {
                    // Runs even after a failed assertion, so no playback outlives this test; Wait
                    // blocks without reading the result.
                    bb.InvokeMethod("stopWaterFlow", new Dictionary<string, object>()).Wait();
                }
            });
        }
    }
}
