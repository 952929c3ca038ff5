/*
 * Turns a binary file of 48-bit timing values into a list of (milliseconds, voltage) pairs.
 * GetTimeValues opens the file, skips an 18-byte preamble, then keeps reading while a whole 6-byte
 * value remains. The helpers share one reader and a byte position kept by hand, so they must run
 * in that order. Failures are shown in message boxes, and null is returned if the file cannot be
 * opened or is shorter than the preamble.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TestStation
{
    class FileParser
    {
        private const int NUM_OF_PREAMBLE_UNUSED_BYTES = 18;
        /// <summary>
        /// Three 16-bit words make up each value.
        /// </summary>
        private const int NUM_OF_BYTES_PER_TIME_VALUE = 6;

        private string _filePath = null;
        private long _fileLength = 0; //[Bytes]
        private long _fileCurrentPos = 0; //[Bytes]
        BinaryReader _br;


        private bool OpenFile()
        {
            try
            {
                _br = new BinaryReader(new FileStream(_filePath, FileMode.Open, FileAccess.Read));
                _fileLength = new FileInfo(_filePath).Length;
                _fileCurrentPos = 0;
                return true;
            }
            catch(IOException e)
            {
                MessageBox.Show("\n Cannot open file.\n" + "Error message: " + e.Message + "\n\n" +
                    "Details:\n\n" + e.StackTrace);
                _filePath = null;
                return false;
            }
        }

        private bool SkipUnusedPreamble()
        {
            try
            {
                // For example, a 10-byte file fails, since 0 + 18 > 10.
                if (_fileCurrentPos + NUM_OF_PREAMBLE_UNUSED_BYTES > _fileLength)
                {
                    MessageBox.Show("Too Small File");
                    return false;
                }
                _br.ReadBytes(NUM_OF_PREAMBLE_UNUSED_BYTES);
                _fileCurrentPos += NUM_OF_PREAMBLE_UNUSED_BYTES;
                return true;
            }
            catch (IOException e)
            {
                MessageBox.Show("\n Failed skipping the unused preamble." + "\n" + "Error message: " + 
                     e.Message + "\n\n" + "Details:\n\n" + e.StackTrace);
                return false;
            }
        }

        private UInt32 ReadNextTimeValue()
        {
            double totalValue = 0;
            try
            {
                // BinaryReader reads the words little-endian, and they are placed at shifts of 0,
                // 16 and 32, lowest word first.
                for (int i = 0; i < 3; i++)
                {
                    int numberOfBitsToShift = i * 8 * 2;

                    double value = (UInt64)_br.ReadUInt16() << numberOfBitsToShift;
                    totalValue += value;
                }
            }
            catch (IOException e)
            {
                // On a read error the sum gathered so far is still scaled and returned.
                MessageBox.Show("\n" + "Error message: " + e.Message + "\n\n" + "Details:\n\n" + e.StackTrace);
            }

            // For example, words 2048, 0, 0 give 2048 * 1000 / 2048 = 1000 ms; the cast drops any
            // fraction.
            totalValue = totalValue * 1000 / (2*1024);
            return (UInt32)totalValue; //Every value is [ms] 
        }

        public List<Tuple<UInt32, double>> GetTimeValues(string filePath, bool isDigital)
        {
            // init vars
            _filePath = filePath;
            List<Tuple<UInt32, double>> timeValuesList = new List<Tuple<UInt32, double>>();

            // Opening for reading the binary file
            if (!OpenFile())
            {
                return null;
            }

            // Get rid of unnecessary information at the start of the file
            if (!SkipUnusedPreamble())
            {
                _br.Close();
                return null;
            }

            UInt32 timeValueMs;
            double voltageValue = 0;

            // Entries alternate between a fixed 1 ms at 3.3 V, which reads nothing, and a 0 V
            // entry whose time is read from the file. Every pulse is therefore followed by an
            // interval, and the position moves only after a read.
            if (isDigital)
            {
                while (_fileCurrentPos + NUM_OF_BYTES_PER_TIME_VALUE <= _fileLength)
                {
                    timeValueMs = voltageValue > 0 ? ReadNextTimeValue() : (UInt32)1; // Ms

                    voltageValue = voltageValue > 0 ? 0 : 3.3;

                    timeValuesList.Add(new Tuple<UInt32, double>(timeValueMs, voltageValue));
                    _fileCurrentPos += voltageValue > 0 ? 0 : NUM_OF_BYTES_PER_TIME_VALUE; // the pulse reads nothing, the interval after it reads its value
                }
            }
            else
            {
                while (_fileCurrentPos + NUM_OF_BYTES_PER_TIME_VALUE <= _fileLength)
                {
                    timeValueMs = ReadNextTimeValue(); // Ms


                    // A zero time maps to 0 V instead of dividing by zero; for example, 100 ms
                    // gives 3600 / 0.1 * 0.049 = 1764, then 0.0019 * 1764 + 0.5 ≈ 3.85 V.
                    if (timeValueMs != 0)
                    {
                        // frequnuecy = 3600 / 0.1[sec] * 0.049[revoultion]
                        voltageValue = 3600 / ((double)timeValueMs / 1000) * 0.049;

                        // Voltage = (frequency * 0.0019) + 0.5
                        voltageValue = 0.0019 * voltageValue + 0.5;

                        timeValuesList.Add(new Tuple<UInt32, double>(timeValueMs, voltageValue));
                        _fileCurrentPos += NUM_OF_BYTES_PER_TIME_VALUE;
                    }
                    else
                    {
                        // frequnuecy = 0
                        voltageValue = 0;

                        timeValuesList.Add(new Tuple<UInt32, double>(timeValueMs, voltageValue));
                        _fileCurrentPos += NUM_OF_BYTES_PER_TIME_VALUE;
                    }
                }
            }


                // The reader is closed here, so each call reopens the file from the start.
                _br.Close();
            return timeValuesList;
        }
    }
}
