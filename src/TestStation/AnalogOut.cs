/*
 * Drives one analog output line as a 0–10 V DAQmx voltage channel: init creates the task, the
 * channel and the writer, and it must run before setOutput, whose writer is null until then.
 */
using NationalInstruments.DAQmx;

namespace TestStation
{
    class AnalogOut : Output
    {
        private AOChannel _analogOutChannel0;
        private AnalogSingleChannelWriter _analogWriter = null;
        private Task _analogOutTask = null;

        public AnalogOut() : base()
        {
        }

        public override void init()
        {
            _analogOutTask = new Task();

            _analogOutChannel0 = _analogOutTask.AOChannels.CreateVoltageChannel("Dev1/ao1", "analogOutChannel0", 0, 10, AOVoltageUnits.Volts);
            _analogWriter = new AnalogSingleChannelWriter(_analogOutTask.Stream);
        }

        public override void setOutput(double data)
        {
            // Auto-start is on, so each call writes one sample to the line straight away.
            _analogWriter.WriteSingleSample(true, data);
        }
    }
}
