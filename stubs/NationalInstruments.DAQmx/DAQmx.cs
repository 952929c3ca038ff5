// Stand-in for the NI-DAQmx driver and its card (a device, not served here): only the members
// that TestStation.AnalogOut and DigitalOut use. Each written sample leaves as a UDP datagram
// "<physical channel> <value>" to 127.0.0.1, port DAQ_PORT (default 9750): the pulse input of
// the water-system stand-in (stubs/WaterSystem).
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace NationalInstruments.DAQmx
{
    public enum AOVoltageUnits { Volts }

    public enum ChannelLineGrouping { OneChannelForEachLine }

    public class Task
    {
        internal string physicalChannel;

        public Task()
        {
            AOChannels = new AOChannelCollection(this);
            DOChannels = new DOChannelCollection(this);
            Stream = new DaqStream(this);
        }

        public AOChannelCollection AOChannels { get; }
        public DOChannelCollection DOChannels { get; }
        public DaqStream Stream { get; }
    }

    public class AOChannel
    {
    }

    public class DOChannel
    {
    }

    public class AOChannelCollection
    {
        private readonly Task task;
        internal AOChannelCollection(Task task) { this.task = task; }

        public AOChannel CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel,
            double minimumValue, double maximumValue, AOVoltageUnits units)
        {
            // This stub keeps only the channel name and ignores the range and units, which the
            // real driver applies; a second channel created on the same task replaces the first
            // instead of being added to it.
            task.physicalChannel = physicalChannelName;
            return new AOChannel();
        }
    }

    public class DOChannelCollection
    {
        private readonly Task task;
        internal DOChannelCollection(Task task) { this.task = task; }

        public DOChannel CreateChannel(string lines, string nameToAssignChannel, ChannelLineGrouping grouping)
        {
            task.physicalChannel = lines;
            return new DOChannel();
        }
    }

    public class DaqStream
    {
        private readonly Task task;
        private readonly UdpClient udp = new UdpClient();
        private readonly int port;

        internal DaqStream(Task task)
        {
            this.task = task;
            port = int.TryParse(Environment.GetEnvironmentVariable("DAQ_PORT"), out int p) ? p : 9750;
        }

        internal void Send(string value)
        {
            byte[] datagram = Encoding.ASCII.GetBytes(task.physicalChannel + " " + value);
            udp.Send(datagram, datagram.Length, "127.0.0.1", port);
        }
    }

    public class AnalogSingleChannelWriter
    {
        private readonly DaqStream stream;
        public AnalogSingleChannelWriter(DaqStream stream) { this.stream = stream; }

        /// <summary>
        /// In this stub, autoStart is ignored and every sample is sent immediately as one datagram,
        /// whereas the driver starts the task automatically only when autoStart is true.
        /// </summary>
        public void WriteSingleSample(bool autoStart, double data)
        {
            stream.Send(data.ToString(CultureInfo.InvariantCulture));
        }
    }

    public class DigitalSingleChannelWriter
    {
        private readonly DaqStream stream;
        public DigitalSingleChannelWriter(DaqStream stream) { this.stream = stream; }

        public void WriteSingleSampleSingleLine(bool autoStart, bool data)
        {
            stream.Send(data ? "1" : "0");
        }
    }
}
