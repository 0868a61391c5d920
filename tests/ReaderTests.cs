/*
 * Tests of the tag reader side: connecting on the configured port, downloading the held readings
 * into the raw, parsed and error files, clearing the reader, setting its clock, and live readings
 * that add or select animals. They also cover the parsing helpers in Info and ComDataPacket. Most
 * tests give WithReader the readings the reader should hold, start the Farm, click the window's
 * buttons, and then inspect labels, files in the farm folder and the database. Private members are
 * reached through Ui.Field and Ui.Call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PELVOTO.Tests
{
    public class ReaderTests
    {
        // Tags of country 724 (ES), species 02, duplicate 0, IDs 123456701 to 123456703, as the reader reports them.
        const string Tag1 = "bd33dae000ad0081", Tag2 = "7d33dae000ad0081", Tag3 = "fd33dae000ad0081";

        /// <summary>
        /// This is the window's own RF4000, so the tests query the same connection that the window
        /// uses.
        /// </summary>
        static RF4000 Lector(Farm farm)
        {
            return Ui.Field<RF4000>(farm.Form, "lector");
        }

        static int HeldReadings(Farm farm)
        {
            // The count starts at -1, so a call that returns true without setting it cannot pass
            // as an empty reader.
            int count = -1;
            Assert.True(Lector(farm).GetRecordCount(ref count));
            return count;
        }

        static void Download(Farm farm)
        {
            farm.Click("btnLeer");
            // The download runs while the test waits; btnLeer's Tag going back to "0" marks the
            // end of the download, whether it finished or was aborted.
            Ui.WaitFor(() => (string)Ui.Field<Button>(farm.Form, "btnLeer").Tag == "0");
        }

        [Fact]
        public void Connect_follows_the_port_and_the_port_chosen_on_the_icon_is_saved()
        {
            using (Farm farm = new Farm().WithReader())
            {
                // With a port that cannot open, Start shows exactly one message box, answered OK,
                // and the status reads Desconectado.
                farm.Config.Port = "/dev/ttyUSB-missing";
                farm.Config.Save();
                Assert.Single(farm.Start(DialogResult.OK));
                Assert.Equal("Desconectado", farm.Text("txtStatus"));
                Assert.True(Ui.Field<PictureBox>(farm.Form, "picDes").Visible);

                // Clicking the disconnected icon twice, with the right port chosen between the
                // clicks, leaves that port in the saved config.
                Ui.Call(farm.Form, "picDes_Click", null, EventArgs.Empty);
                Ui.Field<ComboBox>(farm.Form, "cbPuerto").SelectedItem = farm.Port;
                Ui.Call(farm.Form, "picDes_Click", null, EventArgs.Empty);
                Assert.Equal(farm.Port, farm.SavedConfig().Port);

                // Toolbar button 6 then connects on the saved port, which swaps the disconnected
                // icon for the connected one.
                farm.Toolbar(6);
                Assert.Equal("Conectado", farm.Text("txtStatus"));
                Assert.True(Ui.Field<PictureBox>(farm.Form, "picCnx").Visible);
                Assert.False(Ui.Field<PictureBox>(farm.Form, "picDes").Visible);
            }
        }

        [Fact]
        public void Download_writes_the_three_files_imports_them_and_empties_the_reader()
        {
            // Only the first reading carries the extra part after a space; the raw file must keep
            // it as the reader returned it.
            using (Farm farm = new Farm().WithReader(Tag1 + " 011226093000", Tag2, Tag3))
            {
                // ImportarAuto makes the download fill the database, and BorrarRegistros makes it
                // empty the reader; the last two assertions check each.
                farm.Config.ImportarAuto = true;
                farm.Config.BorrarRegistros = true;
                farm.Config.Save();
                farm.Start();

                Download(farm);

                Assert.Equal("3", farm.Text("lbTotal"));
                string[] raw = File.ReadAllLines(Path.Combine(farm.Folder, "40001.txt"));
                Assert.Equal("0;0000011226093000" + Tag1, raw[1]);
                string[] records = File.ReadAllLines(Path.Combine(farm.Folder, "40001_p.txt"));
                // One header line plus one line per reading.
                Assert.Equal(4, records.Length);
                // Besides what comes from the tag, such as the ID and Iden_elec, the line holds
                // NumExplo, dates, Tec and Raza that the tag does not carry.
                Assert.Equal("000123456701;8100b500075bccbd;0724;ES410910000001;2026-01-01;2026-01-01;02;02;0;10;02;Ana;;02;0", records[1]);
                Assert.Empty(File.ReadAllLines(Path.Combine(farm.Folder, "40001_err.txt")));
                Assert.Equal(3, Harness.OpenDatabase().TablaDatosAnimal.Rows.Count);
                Assert.Equal(0, HeldReadings(farm));
            }
        }

        [Fact]
        public void Download_puts_a_reading_that_does_not_split_in_err_and_a_second_click_aborts()
        {
            // Sixty readings make the download last long enough for a second click. The first
            // reading cannot be split and must end up in the error file.
            string[] many = new string[60];
            for (int i = 0; i < many.Length; i++)
                many[i] = Tag1;
            many[0] = "ZZZZZZZZZZZZZZZZ";
            using (Farm farm = new Farm().WithReader(many))
            {
                farm.Start();
                farm.Click("btnLeer");
                // Waiting until progress starts makes the second click land mid-download, where it
                // aborts.
                Ui.WaitFor(() => Ui.Field<ProgressBar>(farm.Form, "pbDescarga").Value > 0);
                farm.Click("btnLeer");
                Ui.WaitFor(() => (string)Ui.Field<Button>(farm.Form, "btnLeer").Tag == "0");

                Assert.Equal("Descarga no completada", farm.Text("txtStatus"));
                Assert.StartsWith("0;0000", File.ReadAllLines(Path.Combine(farm.Folder, "40001_err.txt"))[0]);
                // After the header, the parsed file holds some readings but not all 59 good ones.
                Assert.InRange(File.ReadAllLines(Path.Combine(farm.Folder, "40001_p.txt")).Length, 2, 59);
            }
        }

        [Fact]
        public void Borrar_empties_the_reader()
        {
            using (Farm farm = new Farm().WithReader(Tag1, Tag2))
            {
                farm.Start();
                farm.Click("btnBorrar", DialogResult.Yes);
                Assert.Equal("OK borrado de registros", farm.Text("txtStatus"));
                Assert.Equal(0, HeldReadings(farm));
            }
        }

        [Fact]
        public void Fecha_Hora_sets_the_readers_clock_to_now()
        {
            // The culture is set for the whole thread, so it is restored in finally even when an
            // assertion fails.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A culture whose date order differs from the reader's.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                using (Farm farm = new Farm().WithReader())
                {
                    farm.Start();
                    // The clock is first set to a far date, so only btnFechHor can bring it back
                    // within a minute of now.
                    Assert.True(Lector(farm).SetTime(new DateTime(2020, 5, 6, 7, 8, 9)));
                    DateTime clock = DateTime.MinValue;
                    Assert.True(Lector(farm).GetTime(ref clock));
                    Assert.Equal(new DateTime(2020, 5, 6), clock.Date);

                    farm.Click("btnFechHor");

                    Assert.True(Lector(farm).GetTime(ref clock));
                    Assert.InRange(clock, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                    Assert.Equal("OK al actualizar FECHA-HORA", farm.Text("txtStatus"));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void A_live_reading_adds_a_new_tag_and_selects_a_known_one_with_a_beep()
        {
            using (Farm farm = new Farm().WithReader())
            {
                farm.Start();
                farm.Read(Tag1);
                Assert.Empty(Ui.WaitFor(() => farm.Text("lbRecordCount") == "1/1"));
                // The ID box shows the country code and the ID joined by a hyphen.
                Assert.Equal("0724-000123456701", farm.Text("txtI_ID"));
                farm.Read(Tag2);
                Assert.Empty(Ui.WaitFor(() => farm.Text("lbRecordCount") == "2/2"));

                // A known tag adds no row; it only moves the selection back to the first animal.
                farm.Read(Tag1);
                Assert.Empty(Ui.WaitFor(() => farm.Text("lbRecordCount") == "1/2"));

                System.Data.DataRow row = Harness.Find(farm, "000123456701");
                // Dupli is compared as the int 0, while the other fields are strings.
                Assert.Equal(new object[] { "8100b500075bccbd", "0724", "02", 0, "ES410910000001", "Ana", "10", "02" },
                    new[] { row["Iden_elec"], row["Pais"], row["Espe"], row["Dupli"], row["NumExplo"], row["Tec"], row["Raza"], row["Espe_ID"] });
            }
        }

        [Fact]
        public void The_reader_answers_false_on_an_ERROR_reply()
        {
            using (Farm farm = new Farm().WithReader(Tag1))
            {
                // This is a second RF4000 on the same port; the window is never started, and
                // Connected is set by hand so that GetRecord sends requests.
                RF4000 lector = new RF4000(null, farm.Port);
                lector.Connected = true;
                string record = "";
                Assert.True(lector.GetRecord(0, ref record));
                Assert.Equal("0000", record.Substring(0, 4));
                // Index 1 is past the only reading, and the reply is ERROR, so GetRecord returns
                // false.
                Assert.False(lector.GetRecord(1, ref record));
                lector.Connected = false;
            }
        }

        [Fact]
        public void Info_splits_a_record_and_its_tag_code()
        {
            ulong full = 0, id = 0;
            int index = 0, country = 0, animal = 0, dupli = 0, species = 0, reserved = 0;
            DateTime date = DateTime.MinValue;

            // The 16 characters before the tag give index 7 and the date and time, and the tag
            // gives the ID, country, species and code that the assertion lists.
            Assert.True(Info.SplitRecord("0007311226235958" + Tag1, ref full, ref index, ref date, ref id, ref country, ref animal, ref dupli, ref species, ref reserved));
            Assert.Equal(new object[] { 7, new DateTime(2026, 12, 31, 23, 59, 58), 123456701UL, 724, 1, 0, 2, 0, 0x8100b500075bccbdUL },
                new object[] { index, date, id, country, animal, dupli, species, reserved, full });
            Assert.Equal(Tag1, Info.InvertCode("8100b500075bccbd"));

            // A date part that is not a valid date makes the record's date fall back to today.
            Info.SplitRecord("0001999999999999" + Tag1, ref full, ref index, ref date, ref id, ref country, ref animal, ref dupli, ref species, ref reserved);
            Assert.Equal(DateTime.Today, date);
            // A reading that is not hex cannot be split, so the method returns false.
            Assert.False(Info.SplitRealTimeRecord("ZZZZZZZZZZZZZZZZ", ref full, ref id, ref country, ref animal, ref dupli, ref species, ref reserved));
        }

        /// <summary>
        /// The packet reader sits on a SerialPort that is never opened. The test writes the text
        /// straight into its private buffer and then calls procesarBuffer while it returns true, at
        /// most five times, so the loop always ends.
        /// </summary>
        static List<string> Packets(string start, string stop, int size, string received)
        {
            ComDataPacket packet = new ComDataPacket(new SerialPort()) { StartString = start, StopString = stop, Size = size };
            List<string> seen = new List<string>();
            packet.OnPacket += seen.Add;
            typeof(ComDataPacket).GetField("buffer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(packet, received);
            for (int i = 0; i < 5 && (bool)Ui.Call(packet, "procesarBuffer"); i++) ;
            return seen;
        }

        [Fact]
        public void ComDataPacket_takes_each_packet_once_and_waits_for_a_short_one()
        {
            // Packets are split by the stop string or by a fixed size, each taken once. A start
            // string followed by fewer than four characters gives no packet yet.
            Assert.Equal(new[] { "A", "B" }, Packets("", "\u0003", 0, "A\u0003B\u0003"));
            Assert.Equal(new[] { "A", "B" }, Packets("", "", 1, "AB"));
            Assert.Empty(Packets("\u0002", "", 4, "\u0002AB"));
        }
    }
}
