/*
 * Drives a device over a serial port with ASCII commands of the form "?NRFnn" plus arguments,
 * framed by STX (0x02) and ETX (0x03). Each command method sends one frame through SendCmd, which
 * waits up to 5 seconds on an AutoResetEvent. dataPacket_OnPacket parses each framed reply, stores
 * the function number, OK flag and payload in shared fields, and sets that event. Replies with
 * function 99 are live readings and go to the parent form or to OnRealTimeRecord instead.
 * StartGettingRecords reads the record count and then fetches records one by one on a worker
 * thread, reporting either through a parent's IRecordProgress methods marshalled with BeginInvoke
 * or through plain events.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;
using System.Globalization;

namespace PELVOTO
{
    class RF4000
    {
        #region Miembros

        /// <summary>
        /// Receives live readings directly when it implements IRecordProgress and is a Control;
        /// otherwise the OnRealTimeRecord event is used.
        /// </summary>
        object parent;
        System.IO.Ports.SerialPort comPort;
        ComDataPacket dataPacket;
        /// <summary>
        /// Reset by SendCmd before each write and set by the packet handler once a reply or a parse
        /// failure is stored.
        /// </summary>
        AutoResetEvent evRcv;
        /// <summary>
        /// Result of the last reply, read by the command methods after the wait: rcvOk is true for
        /// OK replies, and rcvData holds the payload, the error text or an exception message.
        /// </summary>
        bool rcvOk;
        string rcvData;
        int funcion;
        /// <summary>
        /// Polled only by the event-based download loop; StartGettingRecords clears it before
        /// starting that loop.
        /// </summary>
        bool isAborting;

        #endregion

        #region Eventos

        /// <summary>
        /// These delegate types also wrap IRecordProgress methods so they can be passed to
        /// Control.BeginInvoke.
        /// </summary>
        public delegate void beginEvent(int counter);
        public delegate void newRecordEvent(int index, string record, bool last);
        public delegate void errorEvent(string error);
        public delegate void endEvent(bool completed);
        public delegate void realTimeEvent(string record);

        public event beginEvent OnBegin;
        public event newRecordEvent OnNewRecord;
        public event errorEvent OnError;
        public event endEvent OnEnd;
        public event realTimeEvent OnRealTimeRecord;

        #endregion

        #region Métodos públicos

        /// <summary>
        /// The port is not opened here; setting Connected to true opens it.
        /// </summary>
        public RF4000(object parent, string port)
        {
            this.parent = parent;
            this.comPort = new SerialPort(port);
            this.comPort.Handshake = Handshake.None;
            // A write blocked for more than 5 seconds throws, and SendCmd turns that into false.
            this.comPort.WriteTimeout = 5000;
            this.dataPacket = new ComDataPacket(this.comPort);
            this.dataPacket.StartString = "\x02";
            this.dataPacket.StopString = "\x03";
            this.dataPacket.OnPacket += new ComDataPacket.dataPacket(this.dataPacket_OnPacket);
            this.evRcv = new AutoResetEvent(false);
        }

        /// <summary>
        /// Example: "?NRF03OK0012" stores function 3, rcvOk true and data "0012". "?NRF04ERRORbusy"
        /// stores rcvOk false and rcvData "busy". A frame matching neither form sets nothing, so a
        /// waiting command times out.
        /// </summary>
        private void dataPacket_OnPacket(string Str)
        {
            try
            {
                // Paquete recibido tiene que comenzar con ?NRF
                // y tener una longitud mínima de 8 (con funcion OK)
                // o de 11 + longitud de mensaje (con funcion ERROR)
                if (Str.Length >= 8 && Str.Substring(0, 4) == "?NRF")
                {
                    // The function number of the reply is kept so callers can check it matches the
                    // command they sent, since a stale or unsolicited packet may arrive. A live
                    // reading keeps its number and data apart, so a reply is not overwritten.
                    int funcion = int.Parse(Str.Substring(4, 2));
                    // A non-numeric function field makes int.Parse throw, and the catch below
                    // wakes the waiter with rcvOk false.
                    if (funcion != 99)
                        this.funcion = funcion;
                    if (Str.Substring(6, 2) == "OK")
                    {
                        string data = "";
                        if (Str.Length > 8)
                        {
                            data = Str.Substring(8, Str.Length - 8);
                        }
                        if (funcion == 99)
                        {
                            // Ciclo de punteo en real time
                            if (this.parent is IRecordProgress && this.parent is Control)
                            {
                                IRecordProgress irp = this.parent as IRecordProgress;
                                Control c = this.parent as Control;
                                // BeginInvoke queues the call on the control's UI thread and does
                                // not wait for it, so this thread is never held up by the form.
                                if (c.InvokeRequired)
                                {
                                    c.BeginInvoke(new realTimeEvent(irp.DoRealTimeRecord), new object[] { data });
                                }
                                else
                                {
                                    irp.DoRealTimeRecord(data);
                                }
                            }
                            else if (this.OnRealTimeRecord != null)
                            {
                                this.OnRealTimeRecord(data);
                            }
                        }
                        else
                        {
                            // Data and flag are written before Set, so the woken command method
                            // sees both.
                            this.rcvData = data;
                            this.rcvOk = true;
                            this.evRcv.Set();
                        }
                    }
                    else if (Str.Length >= 11 && Str.Substring(6, 5) == "ERROR")
                    {
                        this.rcvOk = false;
                        if (Str.Length > 11)
                        {
                            this.rcvData = Str.Substring(11, Str.Length - 11);
                        }
                        this.evRcv.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception message becomes the reply data, so a caller such as GetVersion can
                // receive it as text.
                this.rcvOk = false;
                this.rcvData = e.Message;
                this.evRcv.Set();
            }
        }

        /// <summary>
        /// Chooses a reporting path. A sender that is both IRecordProgress and a Control gets a
        /// thread-pool worker that is stopped through IsAborting. Any other sender gets a new
        /// thread that raises the events and is stopped through Abort.
        /// </summary>
        public void StartGettingRecords(object sender)
        {
            if (sender is IRecordProgress && sender is Control)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.getRecordsThread), sender as IRecordProgress);
            }
            else
            {
                Thread tr = new Thread(new ThreadStart(this.getRecordsThread));
                this.isAborting = false;
                tr.Start();
            }
        }

        /// <summary>
        /// i starts at 1 so that a failed count query ends with DoEnd(false), because counter stays
        /// 0. If counter is 3 and all records arrive, i ends at 3 and DoEnd gets true. If fetching
        /// stops at record 1, DoEnd gets false.
        /// </summary>
        private void getRecordsThread(object sender)
        {
            int counter = 0;
            string rcvRecord = "";
            int i = 1;

            IRecordProgress irp = sender as IRecordProgress;
            Control c = sender as Control;
            if (this.GetRecordCount(ref counter))
            {
                // Calls from a worker thread are queued through BeginInvoke, so the form receives
                // begin, records and end in the order they were queued.
                if (c.InvokeRequired)
                {
                    c.BeginInvoke(new beginEvent(irp.DoBegin), new object[] { counter });
                }
                else
                {
                    irp.DoBegin(counter);
                }
                for (i = 0; i < counter; i++)
                {
                    // Abort is checked only between records, so a GetRecord already waiting can
                    // still take up to 5 seconds.
                    if (irp.IsAborting)
                    {
                        break;
                    }
                    if (this.GetRecord(i, ref rcvRecord))
                    {
                        if (c.InvokeRequired)
                        {
                            // The last flag is true only for index counter - 1, for example index
                            // 2 when counter is 3.
                            c.BeginInvoke(new newRecordEvent(irp.DoNewRecord), new object[] { i, rcvRecord, (i == counter - 1) });
                        }
                        else
                        {
                            irp.DoNewRecord(i, rcvRecord, (i == counter - 1));
                        }
                    }
                    else
                    {
                        if (c.InvokeRequired)
                        {
                            c.BeginInvoke(new errorEvent(irp.DoError), new object[] { "Error getting record no. " + i.ToString() });
                        }
                        else
                        {
                            irp.DoError("Error getting record no. " + i.ToString());
                        }
                        break;   // Fin por error
                    }
                }
            }
            if (c.InvokeRequired)
            {
                c.BeginInvoke(new endEvent(irp.DoEnd), new object[] { (i == counter) });
            }
            else
            {
                irp.DoEnd(i == counter);
            }
        }

        /// <summary>
        /// Same loop and result rule as the IRecordProgress version, but the events run on this
        /// worker thread, so handlers that touch controls must marshal the calls themselves.
        /// </summary>
        private void getRecordsThread()
        {
            int counter = 0;
            string rcvRecord = "";
            int i = 1;

            if (this.GetRecordCount(ref counter))
            {
                if (this.OnBegin != null)
                {
                    this.OnBegin(counter);
                }
                for (i = 0; i < counter; i++)
                {
                    if (this.isAborting)
                    {
                        break;
                    }
                    if (this.GetRecord(i, ref rcvRecord))
                    {
                        if (this.OnNewRecord != null)
                        {
                            this.OnNewRecord(i, rcvRecord, (i == counter - 1));
                        }
                    }
                    else
                    {
                        if (this.OnError != null)
                        {
                            this.OnError("Error getting record no. " + i.ToString());
                        }
                        break;   // Fin por error
                    }
                }
            }
            if (this.OnEnd != null)
            {
                this.OnEnd(i == counter);
            }
        }
        /// <summary>
        /// Affects only a download started without an IRecordProgress control, and takes effect
        /// before the next record is requested.
        /// </summary>
        public void Abort()
        {
            this.isAborting = true;
        }

        /// <summary>
        /// Opens or closes the port only when the state actually changes; opening a missing or busy
        /// port throws to the caller.
        /// </summary>
        public bool Connected
        {
            get { return this.comPort.IsOpen; }
            set
            {
                if (this.comPort.IsOpen != value)
                {
                    if (value)
                    {
                        this.comPort.Open();
                    }
                    else
                    {
                        this.comPort.Close();
                    }
                }
            }
        }

        /// <summary>
        /// SerialPort refuses a new name while the port is open, so set Connected to false first.
        /// </summary>
        public string Port
        {
            get { return this.comPort.PortName; }
            set { this.comPort.PortName = value; }
        }

        /// <summary>
        /// Clears the previous result and the event before writing, so old data can't be taken for
        /// this reply. Returns true when any reply was signalled within 5 seconds, so callers must
        /// still check funcion and rcvOk.
        /// </summary>
        private bool SendCmd(string cmd)
        {
            this.rcvOk = false;
            this.rcvData = "";
            this.evRcv.Reset();
            try
            {
                this.comPort.Write(cmd);
                return this.evRcv.WaitOne(5000, false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// data is assigned whenever a function-0 reply arrives, so on an ERROR reply it holds the
        /// error text while the method returns false.
        /// </summary>
        public bool GetVersion(ref string data)
        {
            if (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF00" + "\x03") && this.funcion == 0)
            {
                data = this.rcvData;
                return this.rcvOk;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// The device gets ddMMyyHHmmss followed by a two-digit weekday: Monday to Saturday keep
        /// .NET's values 01 to 06, and Sunday, which is 0 in .NET, is sent as 07. A Wednesday
        /// therefore ends in "03".
        /// </summary>
        public bool SetTime(DateTime hora)
        {
            if (this.comPort.IsOpen)
            {
                string dia = hora.ToString("ddMMyyHHmmss");
                if (hora.DayOfWeek == DayOfWeek.Sunday)
                {
                    dia = dia + "07";
                }
                else
                {
                    dia = dia + ((int)hora.DayOfWeek).ToString("00");
                }
                if (this.SendCmd("\x02" + "?NRF01" + dia + "\x03") && this.funcion == 1)
                {
                    return this.rcvOk;
                }
            }
            return false;
        }

        public bool GetTime(ref DateTime hora)
        {
            if (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF02" + "\x03") && this.funcion == 2)
            {
                try
                {
                    // Reshapes ddMMyyHHmmss into dd/MM/yy HH:mm:ss and reads it in that order,
                    // whatever the current culture. A short reply throws and returns false.
                    this.rcvData = this.rcvData.Substring(0, 2) + "/" + this.rcvData.Substring(2, 2) + "/" + this.rcvData.Substring(4, 2) + " " + this.rcvData.Substring(6, 2) + ":" + this.rcvData.Substring(8, 2) + ":" + this.rcvData.Substring(10, 2);
                    // rcvData is overwritten with the reshaped text; the two-digit year is
                    // expanded by the invariant culture's calendar window.
                    hora = DateTime.ParseExact(this.rcvData, "dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture);
                    return this.rcvOk;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The payload must be a decimal number; leading zeros are accepted, so "0012" gives 12. An
        /// error reply's text normally fails to parse and returns false.
        /// </summary>
        public bool GetRecordCount(ref int counter)
        {
            if (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF03" + "\x03") && this.funcion == 3)
            {
                try
                {
                    counter = int.Parse(this.rcvData);
                    return this.rcvOk;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the port is open, a reply arrived, it was for function 5 and it was OK.
        /// </summary>
        public bool ResetRecordCount()
        {
            return (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF05" + "\x03") && this.funcion == 5 &&
                this.rcvOk);
        }

        /// <summary>
        /// The index is padded to four digits, so 7 is sent as "0007"; values above 9999 are sent
        /// with more digits.
        /// </summary>
        public bool GetRecord(int index, ref string record)
        {
            if (this.comPort.IsOpen)
            {
                string idx = index.ToString("0000");
                if (this.SendCmd("\x02" + "?NRF04" + idx + "\x03") && this.funcion == 4)
                {
                    record = this.rcvData;
                    return this.rcvOk;
                }
            }
            return false;
        }

        /// <summary>
        /// The payload is read as hexadecimal, so "1A2B" gives 6699.
        /// </summary>
        public bool GetSerial(ref int serial)
        {
            if (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF08" + "\x03") && this.funcion == 8)
            {
                try
                {
                    serial = int.Parse(this.rcvData, NumberStyles.HexNumber);
                    return this.rcvOk;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The serial is written as plain decimal digits, so 6699 is sent as "6699".
        /// </summary>
        public bool SetSerial(int serial)
        {
            return (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF09" + serial.ToString() + "\x03") && this.funcion == 9 &&
                this.rcvOk);
        }

        /// <summary>
        /// The label text is placed between the command and ETX unchanged; success needs a
        /// function-7 OK reply.
        /// </summary>
        public bool SetWhiteLabel(string whiteLabel)
        {
            return (this.comPort.IsOpen &&
                this.SendCmd("\x02" + "?NRF07" + whiteLabel + "\x03") && this.funcion == 7 &&
                this.rcvOk);
        }

        #endregion
    }
}
