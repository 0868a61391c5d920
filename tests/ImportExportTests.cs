/*
 * Tests that export the animal table to a semicolon-separated text file or to AsigCIAs.xml, and
 * then import those files back. They check the file names, the header, the row order, whether the
 * database is emptied, and the defaults that an XML round trip restores. Each test builds a Farm
 * with a reader and sets TipoFichero to choose the format. It saves the config before Start, then
 * drives the window's buttons. Choose answers the file picker that the text import opens.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace PELVOTO.Tests
{
    public class ImportExportTests
    {
        /// <summary>One animal, as another program may write it: no whitespace between the elements.</summary>
        internal const string CompactAsigCias = "<?xml version=\"1.0\" encoding=\"utf-8\"?><asigcias xmlns=\"http://xyz.com/2006/asigcias\">"
            + "<animal c_especie_id=\"02\" c_iden_anim=\"ES000123456701\"><c_raza_id>11</c_raza_id><c_sexo_id>01</c_sexo_id>"
            + "<f_nacimiento>2025-03-04</f_nacimiento><c_expl_iden>ES110120000007</c_expl_iden><f_identific>2025-05-06</f_identific>"
            + "<c_iden_elec>8100b500075bccbd</c_iden_elec><c_tipo_iden_id>01</c_tipo_iden_id><c_veterinario>Eva</c_veterinario></animal></asigcias>";

        /// <summary>A started farm whose files go as XML, with CompactAsigCias in its folder.</summary>
        internal static Farm CompactAsigCiasFarm()
        {
            // The config is saved and the XML file is written before Start, so the started window
            // already sees both.
            Farm farm = new Farm().WithReader();
            farm.Config.TipoFichero = "xml";
            farm.Config.Save();
            File.WriteAllText(Path.Combine(farm.Folder, "AsigCIAs.xml"), CompactAsigCias);
            farm.Start();
            return farm;
        }

        /// <summary>
        /// This is also the header line of the text export, and the tests check it against the
        /// file's first line.
        /// </summary>
        static readonly string[] Columns = { "ID", "Iden_elec", "Pais", "NumExplo", "FNaci", "FId", "Espe", "Espe_ID", "Dupli", "Raza", "Tipo_Iden", "Tec", "Cr", "Sexo", "Cebo" };

        /// <summary>Two animals, the second of an earlier farm code, so that it comes first in the export.</summary>
        static Farm TwoAnimals(string fich)
        {
            Farm farm = new Farm().WithReader();
            farm.Config.TipoFichero = fich;
            farm.Config.Save();
            BaseDatosWin db = Harness.OpenDatabase();
            DataRow first = Harness.AddAnimal(db.TablaDatosAnimal, "000123456701", "Ana");
            first["Iden_elec"] = "8100b500075bccbd";
            DataRow second = Harness.AddAnimal(db.TablaDatosAnimal, "000123456702", "Eva");
            second["Iden_elec"] = "8100b500075bccbe";
            // ES011... sorts before the ES041... that AddAnimal sets on the first row, so the
            // export writes this row first.
            second["NumExplo"] = "ES011230000001";
            second["Sexo"] = "01";
            // Both rows are saved before Start, so the window loads them when it opens.
            db.Update();
            farm.Start();
            return farm;
        }

        /// <summary>
        /// The returned handler runs on the picker form. It passes the listed names to listed when
        /// given, selects file and presses bAceptar.
        /// </summary>
        static Action<Form> Choose(string file, Action<string[]> listed = null)
        {
            return f =>
            {
                ListBox list = Ui.Field<ListBox>(f, "lbFicheros");
                if (listed != null)
                    listed(list.Items.Cast<string>().ToArray());
                list.SelectedItem = file;
                Ui.Field<Button>(f, "bAceptar").PerformClick();
            };
        }

        [Fact]
        public void Export_txt_writes_the_records_in_order_empties_on_Yes_and_imports_back()
        {
            using (Farm farm = TwoAnimals("txt"))
            {
                string[] before = Harness.Rows(Columns);

                // Click returns the texts of the message boxes it answered; answering Yes here
                // empties the database after the export.
                Assert.Equal(new[] { "EXPORTACIÓN CORRECTA. ¿DESEA ELIMINAR TODOS LOS REGISTROS DE LA BASE DE DATOS?" },
                    farm.Click("btnExportarRegistros", DialogResult.Yes));

                string file = Directory.GetFiles(farm.Folder, "*_datos_animales.txt").Single();
                Assert.Matches(@"^\d{8}_\d{6}_datos_animales\.txt$", Path.GetFileName(file));
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(string.Join(";", Columns), lines[0]);
                // Rows are sorted by ID, but the file is sorted by farm code, so the second animal
                // comes first.
                Assert.Equal(new[] { before[1], before[0] }, lines.Skip(1).ToArray());
                Assert.Empty(Harness.Rows("ID"));

                farm.Click("btnImportarRegistros", Choose(Path.GetFileName(file)));
                // The import restores every column, which is shown by the joined strings being
                // equal to what they were before the export.
                Assert.Equal(before, Harness.Rows(Columns));
            }
        }

        [Fact]
        public void Export_txt_refuses_a_second_file_within_the_same_second()
        {
            using (Farm farm = TwoAnimals("txt"))
            {
                // Files for now, now + 1 s and now + 2 s still collide with the export's
                // timestamped name if the clock ticks before the click.
                for (int s = 0; s < 3; s++)
                    File.WriteAllText(Path.Combine(farm.Folder, DateTime.Now.AddSeconds(s).ToString("yyyyMMdd_HHmmss") + "_datos_animales.txt"), "");

                Assert.Equal(new[] { "EL FICHERO YA EXISTE. INTÉNTELO DENTRO DE UN SEGUNDO" }, farm.Click("btnExportarRegistros"));
                // The refused export deletes nothing: both rows are still there.
                Assert.Equal(2, Harness.Rows("ID").Length);
            }
        }

        [Fact]
        public void Import_txt_lists_both_kinds_of_file_and_adds_only_the_new_IDs()
        {
            using (Farm farm = TwoAnimals("txt"))
            {
                // ID 701 already exists with Tec Ana, and ID 703 is new. After the import, 701
                // still has Ana, so existing IDs are not overwritten.
                File.WriteAllLines(Path.Combine(farm.Folder, "40001_p.txt"), new[]
                {
                    string.Join(";", Columns),
                    "000123456701;8100b500075bccbd;0724;ES410910000001;2026-01-01;2026-01-01;02;02;0;10;02;Luis;;02;0",
                    "000123456703;c100b500075bccbd;0724;ES410910000001;2026-01-01;2026-01-01;02;02;1;11;02;Luis;;01;0",
                });
                File.WriteAllText(Path.Combine(farm.Folder, "20260101_120000_datos_animales.txt"), string.Join(";", Columns));
                string[] listed = null;

                farm.Click("btnImportarRegistros", Choose("40001_p.txt", l => listed = l));

                // Both an export-style name and the reader's _p file are listed, in this order.
                Assert.Equal(new[] { "20260101_120000_datos_animales.txt", "40001_p.txt" }, listed);
                Assert.Equal(new[] { "000123456701;Ana", "000123456702;Eva", "000123456703;Luis" }, Harness.Rows("ID", "Tec"));
                // The label shows the selected position and then the row count.
                Assert.Equal("1/3", farm.Text("lbRecordCount"));
            }
        }

        [Fact]
        public void Export_xml_writes_AsigCIAs_and_its_import_adds_the_animals_with_the_defaults()
        {
            using (Farm farm = TwoAnimals("xml"))
            {
                // Cr and Cebo are left out because the XML does not carry them; they come back as
                // the defaults checked below.
                string[] carried = { "ID", "Iden_elec", "Pais", "NumExplo", "FNaci", "FId", "Espe", "Espe_ID", "Dupli", "Raza", "Tipo_Iden", "Tec", "Sexo" };
                string[] before = Harness.Rows(carried);

                farm.Click("btnExportarRegistros");

                XNamespace ns = "http://xyz.com/2006/asigcias";
                XElement animal = XDocument.Load(Path.Combine(farm.Folder, "AsigCIAs.xml")).Root.Elements(ns + "animal").First();
                Assert.Equal("02", (string)animal.Attribute("c_especie_id"));
                Assert.Equal("ES000123456701", (string)animal.Attribute("c_iden_anim"));
                Assert.Equal(new[] { "c_raza_id=10", "c_sexo_id=02", "f_nacimiento=2026-01-01", "c_expl_iden=ES041230000001",
                    "f_identific=2026-02-01", "c_iden_elec=8100b500075bccbd", "c_tipo_iden_id=02", "c_veterinario=Ana", "x_reidentif=3" },
                    animal.Elements().Select(e => e.Name.LocalName + "=" + e.Value).ToArray());

                // Toolbar button 7, answered Yes, leaves the table empty, as the next assertion
                // checks.
                farm.Toolbar(7, DialogResult.Yes);
                Assert.Empty(Harness.Rows("ID"));
                // The XML import opens no picker; it reads AsigCIAs.xml straight from the folder.
                farm.Click("btnImportarRegistros");

                Assert.Equal(new[] { "000123456701;;0", "000123456702;;0" }, Harness.Rows("ID", "Cr", "Cebo"));
                string[] after = Harness.Rows(carried);
                // Dupli went out as x_reidentif=3 but comes back as 0. In a row, "...;02;3;10;..."
                // becomes "...;02;0;10;...", and no other carried field is a lone 3.
                Assert.Equal(before.Select(r => r.Replace(";3;", ";0;")), after);
            }
        }

        [Fact]
        public void Import_xml_reads_every_field_of_a_file_without_whitespace()
        {
            using (Farm farm = CompactAsigCiasFarm())
            {
                // A successful import shows no message box.
                Assert.Empty(farm.Click("btnImportarRegistros"));

                // The "ES" prefix of c_iden_anim is dropped, so ES000123456701 is stored as ID
                // 000123456701.
                Assert.Equal(new[] { "000123456701;11;01;2025-03-04;ES110120000007;2025-05-06;8100b500075bccbd;01;Eva" },
                    Harness.Rows("ID", "Raza", "Sexo", "FNaci", "NumExplo", "FId", "Iden_elec", "Tipo_Iden", "Tec"));
            }
        }

        [Fact]
        public void Export_xml_writes_each_schema_field_that_the_table_holds()
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "ID", "Pais", "Espe_ID", "Raza", "Tec" })
                table.Columns.Add(column);
            table.Rows.Add("000123456701", "0724", "02", "10", "Ana");
            string folder = Harness.NewFolder();

            // The table has only ID, Pais, Espe_ID, Raza and Tec; Raza becomes c_raza_id and Tec
            // becomes c_veterinario, and the other three give no child element.
            ImportExport.Export2Xml(folder, table);

            XElement animal = XDocument.Load(Path.Combine(folder, "AsigCIAs.xml")).Root.Elements().Single();
            Assert.Equal(new[] { "c_raza_id=10", "c_veterinario=Ana" }, animal.Elements().Select(e => e.Name.LocalName + "=" + e.Value).ToArray());
        }
    }
}
