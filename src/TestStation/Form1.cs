/*
 * Replays the water flow recording of one leak type on a background thread started at load,
 * through a digital or an analog output. Each round re-reads the recording with FileParser,
 * replaces the Output when the mode no longer matches its type, and holds every value for its
 * recorded time. The Stop button, closing the window and press_stop all call stopPlaying, which
 * sets the shared stop event and waits for the thread to drive the output to 0 and end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AutomationProject;

namespace TestStation
{
    /// <summary>
    /// the test station window: plays the leak type's water flow recording through the outputs
    /// </summary>
    public class Form1 : Form
    {
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.CheckBox analogOutput;
        private System.Windows.Forms.Label leakLabel;
        private System.ComponentModel.IContainer components = null;

        private DataBase.leakType leakType;
        private Thread playThread;
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private volatile bool isDigital = true;
        private Output output;

        public Form1(DataBase.leakType leakType)
        {
            this.leakType = leakType;
            InitializeComponent();
        }

        /// <summary>
        /// the loader - starts playing the recording
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            playThread = new Thread(play);
            playThread.IsBackground = true;
            playThread.Start();
        }

        /// <summary>
        /// plays the recording again and again until stopped, each value held for its time
        /// </summary>
        private void play()
        {
            // The recording sits two levels above the current directory: with the current
            // directory X/bin/Debug the file is X/data/waterFlow/<leak type>.bin.
            string path = Directory.GetParent(Directory.GetCurrentDirectory()).Parent.FullName;
            string fileName = Path.Combine(path, "data", "waterFlow", leakType.ToString() + ".bin");
            FileParser parser = new FileParser();
            while (!stopEvent.WaitOne(0))
            {
                // The flag is read once, so the parsing and the output chosen agree for the whole
                // round even if the checkbox changes meanwhile.
                bool digital = isDigital;
                List<Tuple<UInt32, double>> timeValues = parser.GetTimeValues(fileName, digital);
                if (timeValues == null)
                {
                    break;
                }
                // The old output is set to 0 before it is replaced, so it does not keep driving
                // flow.
                if (output == null || (output is DigitalOut) != digital)
                {
                    output?.setOutput(0);
                    output = digital ? (Output)new DigitalOut() : new AnalogOut();
                    output.init();
                }
                foreach (var timeValue in timeValues)
                {
                    output.setOutput(timeValue.Item2);
                    // Waiting on the event holds the value for Item1 milliseconds but returns true
                    // at once on stop, which ends this loop and then the outer one.
                    if (stopEvent.WaitOne((int)timeValue.Item1))
                    {
                        break;
                    }
                }
            }
            if (output != null)
            {
                output.setOutput(0);
            }
        }

        /// <summary>
        /// stops the water flow and closes the window, from any thread
        /// </summary>
        public void press_stop()
        {
            stopPlaying();
            // Close must run on the UI thread, so it is posted; without a window handle nothing is
            // closed.
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(Close));
            }
        }

        private void stopPlaying()
        {
            stopEvent.Set();
            if (playThread != null)
            {
                // Join waits until the output is back at 0; a second call, as from FormClosed
                // after the Stop button, returns at once because the thread has ended.
                playThread.Join();
            }
        }

        /// <summary>
        /// closing the window, by its close button too, stops the water flow
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            stopPlaying();
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            stopPlaying();
            this.Close();
        }

        /// <summary>
        /// analog output (flow generator) instead of digital pulses, from the next round
        /// </summary>
        private void analogOutput_CheckedChanged(object sender, EventArgs e)
        {
            isDigital = !analogOutput.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.stopButton = new System.Windows.Forms.Button();
            this.analogOutput = new System.Windows.Forms.CheckBox();
            this.leakLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(120, 120);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(171, 49);
            this.stopButton.TabIndex = 0;
            this.stopButton.Text = "Stop";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // analogOutput
            // 
            this.analogOutput.AutoSize = true;
            this.analogOutput.Location = new System.Drawing.Point(40, 70);
            this.analogOutput.Name = "analogOutput";
            this.analogOutput.Size = new System.Drawing.Size(150, 24);
            this.analogOutput.TabIndex = 1;
            this.analogOutput.Text = "Analog output";
            this.analogOutput.UseVisualStyleBackColor = true;
            this.analogOutput.CheckedChanged += new System.EventHandler(this.analogOutput_CheckedChanged);
            // 
            // leakLabel
            // 
            this.leakLabel.AutoSize = true;
            this.leakLabel.Location = new System.Drawing.Point(40, 30);
            this.leakLabel.Name = "leakLabel";
            this.leakLabel.Size = new System.Drawing.Size(200, 20);
            this.leakLabel.TabIndex = 2;
            this.leakLabel.Text = "Water flow: " + leakType.ToString();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 200);
            this.Controls.Add(this.leakLabel);
            this.Controls.Add(this.analogOutput);
            this.Controls.Add(this.stopButton);
            this.Name = "Form1";
            this.Text = "Test Station";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
