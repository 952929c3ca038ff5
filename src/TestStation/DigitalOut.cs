using NationalInstruments.DAQmx;

namespace TestStation
{
    class DigitalOut : Output
    {
        private Task _digitalgOutTask;
        private DOChannel _digitalOutput;
        private DigitalSingleChannelWriter _digitalWriterwr;

        public DigitalOut() : base()
        {
        }

        public override void init()
        {
            _digitalgOutTask = new Task();
            _digitalOutput = _digitalgOutTask.DOChannels.CreateChannel("Dev1/port0/line1", "do",ChannelLineGrouping.OneChannelForEachLine);
            _digitalWriterwr = new DigitalSingleChannelWriter(_digitalgOutTask.Stream);
        }

        public override void setOutput(double data)
        {
            _digitalWriterwr.WriteSingleSampleSingleLine(true, 0 < data);
        }
    }
}
