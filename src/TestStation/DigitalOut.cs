/*
 * Drives one digital output line through a DAQmx task: init creates the task, the line channel and
 * the writer, and it must run before setOutput.
 */
using NationalInstruments.DAQmx;

namespace TestStation
{
    class DigitalOut : Output
    {
        private Task _digitalOutTask;
        private DOChannel _digitalOutput;
        private DigitalSingleChannelWriter _digitalWriter;

        public DigitalOut() : base()
        {
        }

        public override void init()
        {
            _digitalOutTask = new Task();
            _digitalOutput = _digitalOutTask.DOChannels.CreateChannel("Dev1/port0/line1", "do",ChannelLineGrouping.OneChannelForEachLine);
            _digitalWriter = new DigitalSingleChannelWriter(_digitalOutTask.Stream);
        }

        public override void setOutput(double data)
        {
            // Any positive value drives the line high, and zero or a negative value drives it low.
            _digitalWriter.WriteSingleSampleSingleLine(true, 0 < data);
        }
    }
}
