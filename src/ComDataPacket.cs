/*
 * Splits text arriving on a serial port into packets framed by an optional start string, an
 * optional stop string and an optional fixed size. Each packet's text, without its markers, is
 * passed to OnPacket. Received text builds up in a buffer, and procesarBuffer is run again and
 * again until no complete packet remains. On Mono a background thread does the reading instead of
 * the DataReceived event. OnPacket is invoked without a null check, so it needs a handler before
 * the first packet completes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;


namespace PELVOTO
{
    class ComDataPacket
    {
        public delegate void dataPacket(string Str);
        public event dataPacket OnPacket;

        private SerialPort comPort;
        /// <summary>
        /// Unconsumed received text. Text before the next start marker stays until a packet after
        /// it is removed.
        /// </summary>
        private string buffer = "";

        private string startString = "";
        private string stopString = "";
        private int size = 0;

        public ComDataPacket(SerialPort port)
        {
            comPort = port;
            comPort.DataReceived += new SerialDataReceivedEventHandler(comPort_DataReceived);
            // Mono's SerialPort never raises DataReceived, so there a background thread reads the
            // open port when it has bytes.
            if (Type.GetType("Mono.Runtime") != null)
                new Thread(PollPort) { IsBackground = true }.Start();
        }

        private void PollPort()
        {
            while (true)
            {
                try
                {
                    if (comPort.IsOpen && comPort.BytesToRead > 0)
                    {
                        comPort_DataReceived(comPort, null);
                        // Reads again at once without sleeping while data keeps arriving.
                        continue;
                    }
                }
                catch (Exception) { }
                // Port errors are ignored and the loop never ends. The thread is a background one,
                // so it does not keep the process alive.
                Thread.Sleep(20);
            }
        }

        //Leemos el puerto cuando salte el evento
        private void comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            buffer += comPort.ReadExisting();

            while (procesarBuffer()) ;
        }

        /// <summary>
        /// Takes at most one packet from the front of the buffer and returns true if it did, so the
        /// caller loops. Example: start "&lt;", stop "&gt;", buffer "xx&lt;AB&gt;yy" gives start 3,
        /// stop 5, length 2, packet "AB", and the buffer becomes "yy".
        /// </summary>
        private bool procesarBuffer()
        {
            int start_pos = 0;
            int stop_pos;
            int dataLength = 0;

            if (startString != "")
            {
                start_pos = buffer.IndexOf(startString);
                if (start_pos >= 0)
                {
                    start_pos += startString.Length;
                }
            }

            // With no stop string and a Size of 0, dataLength stays 0, so no packet is ever
            // produced. A stop string that is not found gives -1 and also leaves dataLength at 0.
            stop_pos = buffer.Length - 1;
            if (start_pos >= 0 && stopString != "")
            {
                stop_pos = buffer.IndexOf(stopString, start_pos);
                if (stop_pos >= 0)
                {
                    dataLength = stop_pos - start_pos;
                    stop_pos += stopString.Length;
                }
            }

            // Size caps the packet length, and when no stop marker closed the packet it alone
            // defines it. Example: start "$", no stop, Size 4, buffer "$ABCDxyz" gives "ABCD". With
            // fewer than Size characters after the start, it waits for more data.
            if (size > 0 && start_pos >= 0)
            {
                if (dataLength == 0 || dataLength > size)
                {
                    dataLength = size;
                    stop_pos = start_pos + dataLength;
                    if (stop_pos > buffer.Length)
                        dataLength = 0;
                }
            }

            if (start_pos >= 0 && dataLength > 0)
            {
                string dataStr = buffer.Substring(start_pos, dataLength);
                OnPacket(dataStr);

                if (stop_pos < buffer.Length)
                {
                    // Removing from 0 also drops any text that came before the start marker.
                    buffer = buffer.Remove(0, stop_pos);
                }
                else
                {
                    buffer = "";
                }
                return true;
            }
            return false;
        }



        public string StartString
        {
            get
            {
                return startString;
            }
            set
            {
                startString = value;
            }
        }

        public string StopString
        {
            get
            {
                return stopString;
            }
            set
            {
                stopString = value;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }
    }
}
