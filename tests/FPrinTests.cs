using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PELVOTO.Tests
{
    public class FPrinTests
    {
        /// <summary>
        /// Only the control's Text changes; a data binding on it is not pushed to the record.
        /// </summary>
        static void Set(Form form, string control, string text)
        {
            Ui.Field<Control>(form, control).Text = text;
        }

        /// <summary>Types into a record field and leaves it, which writes the value to the record.</summary>
        static void Edit(Form form, string control, string text)
        {
            Set(form, control, text);
            // This takes the control's first binding and throws if the control has none; without
            // the push, Guardar finds no edit to save.
            Ui.Field<Control>(form, control).DataBindings[0].WriteValue();
        }

        static void Guardar(Form form)
        {
            // Used on the FConfigu dialog, whose Guardar checks the fields before saving
            // Configu.xml.
            Ui.Field<Button>(form, "btnGuardar").PerformClick();
        }

        [Fact]
        public void Start_with_a_valid_configuration_opens_the_main_window_with_its_counter()
        {
            using (Farm farm = new Farm().WithReader())
            {
                // No window is shown during the start, and the counter reads 0/0 because Farm
                // dropped BDSGAG.
                Assert.Empty(farm.Start());
                Assert.True(farm.Form.Visible);
                Assert.Equal("0/0", farm.Text("lbRecordCount"));
            }
        }

        [Fact]
        public void Start_without_the_database_shows_why_and_closes_the_window()
        {
            using (Farm farm = new Farm().WithReader())
            {
                // Nothing listens on port 1 of localhost, so the database cannot be reached at the
                // start.
                farm.Config.SqlServerName = "localhost,1";
                farm.Config.Save();

                Assert.Single(farm.Start(DialogResult.OK));
                Assert.False(farm.Form.Visible);
            }
        }

        [Fact]
        public void Start_and_Configure_read_data_files_that_another_reader_holds_open()
        {
            using (Farm farm = new Farm().WithReader())
            {
                // Each file is held open for reading with FileShare.Read, so the program's own
                // open succeeds only if it asks for read access alone.
                FileStream[] held = new[] { "Co_Especie.xml", "Co_Razas.xml", "Co_Tipo_Cias.xml", "municipiosAndalucia.xml" }
                    .Select(f => new FileStream(Path.Combine(farm.Folder, f), FileMode.Open, FileAccess.Read, FileShare.Read)).ToArray();
                try
                {
                    Assert.Empty(farm.Start());
                    int tipos = 0;
                    // Button 5 opens FConfigu, and this action runs inside it. seen[0] is
                    // "FConfigu" and seen[1] is the message that Guardar shows.
                    var seen = farm.Toolbar(5, (Action<Form>)(f =>
                    {
                        tipos = Ui.Field<ComboBox>(f, "cmbCias").Items.Count;
                        Set(f, "txtIDEx", "ES999990000001");
                        Guardar(f);
                        f.Close();
                    }));

                    // The count of company types comes from Co_Tipo_Cias.xml, which is held open.
                    Assert.Equal(3, tipos);
                    // The five digits after "ES" in the farm code, 99999, appear in the refusal.
                    Assert.Equal("NO SE ENCUENTRA LA PAREJA MUNICIPIO - PROVINCIA EN LA BASE DE DATOS: 99999", seen[1]);
                }
                finally
                {
                    // The streams are closed whatever the outcome, so the files are not left
                    // locked.
                    foreach (FileStream f in held)
                        f.Close();
                }
            }
        }

        [Fact]
        public void Start_with_an_invalid_configuration_shows_why_and_opens_FConfigu()
        {
            using (Farm farm = new Farm(valid: false).WithReader())
            {
                // With valid false, Farm leaves the farm fields unset. The start's message is
                // answered OK and then FConfigu is answered Cancel, in that order.
                Assert.Equal(new[] { "\"NUM. EXPLO.\" NO VÁLIDO", "FConfigu" }, farm.Start(DialogResult.OK, DialogResult.Cancel));
            }
        }

        [Fact]
        public void Configure_saves_every_field_and_the_breeds_follow_the_species()
        {
            using (Farm farm = new Farm().WithReader())
            {
                farm.Start();
                Array breeds = null;
                farm.Toolbar(5, (Action<Form>)(f =>
                {
                    Set(f, "txtEx", "El Encinar");
                    Set(f, "txtIDEx", "ES110120000007");
                    Set(f, "txtTec", "Luis");
                    Ui.Field<DateTimePicker>(f, "dtFechaNaci").Value = new DateTime(2025, 3, 4);
                    Ui.Field<DateTimePicker>(f, "dtFechaID").Value = new DateTime(2025, 5, 6);
                    Ui.Field<RadioButton>(f, "rbMacho").Checked = true;
                    // The species is set before the breeds list is read and a breed is chosen, so
                    // breeds holds the list for species "01".
                    Ui.Field<ComboBox>(f, "cmbEspecies").SelectedValue = "01";
                    breeds = (Array)Ui.Field<ComboBox>(f, "cmbRazas").DataSource;
                    Ui.Field<ComboBox>(f, "cmbRazas").SelectedValue = "02";
                    Ui.Field<ComboBox>(f, "cmbCias").SelectedValue = "01";
                    Guardar(f);
                }));

                AppConfig saved = farm.SavedConfig();
                // The dates are saved as year-month-day, and rbMacho saves Sexo as "01".
                Assert.Equal(new[] { "El Encinar", "ES110120000007", "Luis", "2025-03-04", "2025-05-06", "01", "01", "02", "01" },
                    new[] { saved.NombreExplotacion, saved.IdExplotacion, saved.Tecnico, saved.FechaNacimiento,
                        saved.FechaIdentificacion, saved.Sexo, saved.C_especie_id, saved.C_raza_id, saved.C_tipo_iden });
                Assert.Equal(2, breeds.Length);
            }
        }

        [Fact]
        public void Configure_refuses_a_farm_code_out_of_the_list_and_an_empty_Tecnico()
        {
            using (Farm farm = new Farm().WithReader())
            {
                farm.Start();
                var seen = farm.Toolbar(5, (Action<Form>)(f =>
                {
                    // The first Guardar is refused for the farm code. The second is refused for
                    // the empty Tecnico, after the code is made valid.
                    Set(f, "txtIDEx", "ES999990000001");
                    Guardar(f);
                    Set(f, "txtIDEx", "ES410910000001");
                    Set(f, "txtTec", "");
                    Guardar(f);
                    f.Close();
                }));

                Assert.Equal(new[] { "FConfigu", "NO SE ENCUENTRA LA PAREJA MUNICIPIO - PROVINCIA EN LA BASE DE DATOS: 99999",
                    "\"NUM. EXPLO.\" NO VÁLIDO", "\"TÉCNICO\" NO VÁLIDO" }, seen);
                // Both values are the ones Farm wrote, so neither refused Guardar saved anything.
                Assert.Equal("ES410910000001", farm.SavedConfig().IdExplotacion);
                Assert.Equal("Ana", farm.SavedConfig().Tecnico);
            }
        }

        [Fact]
        public void About_opens_FAbout_with_its_text()
        {
            using (Farm farm = new Farm().WithReader())
            {
                farm.Start();
                string text = null;
                Assert.Equal(new[] { "FAbout" }, farm.Toolbar(4, (Action<Form>)(f => { text = Ui.Field<Label>(f, "label3").Text; f.Close(); })));
                Assert.Contains("animales", text);
            }
        }
    
        /// <summary>
        /// A new BaseDatosWin reads BDSGAG again, so the asserts see what was written rather than
        /// the form's table.
        /// </summary>
        static DataTable Saved()
        {
            return Harness.OpenDatabase().TablaDatosAnimal;
        }

        [Fact]
        public void Records_Anterior_and_Siguiente_move_and_Guardar_writes_the_edits()
        {
            using (Farm farm = new Farm().WithAnimals("000000000001", "000000000002", "000000000003").WithReader())
            {
                farm.Start();
                Assert.Equal("1/3", farm.Text("lbRecordCount"));
                farm.Toolbar(2);
                // A third Siguiente on the last record leaves the counter at 3/3.
                farm.Toolbar(2);
                farm.Toolbar(2);
                Assert.Equal("3/3", farm.Text("lbRecordCount"));
                farm.Toolbar(1);
                Assert.Equal("2/3", farm.Text("lbRecordCount"));
                Edit(farm.Form, "txtI_Tec", "Luis");

                // Button 0 asks before saving, and Yes lets it write the edited record to BDSGAG.
                farm.Toolbar(0, DialogResult.Yes);

                Assert.Equal("Luis", Saved().Rows.Find("000000000002")["Tec"]);
            }
        }

        [Fact]
        public void Guardar_refuses_a_record_with_an_empty_Tecnico()
        {
            using (Farm farm = new Farm().WithAnimals("000000000001").WithReader())
            {
                farm.Start();
                Edit(farm.Form, "txtI_Tec", "");

                // Yes confirms the save and OK answers the refusal. The refusal text is the
                // record's ID, a newline and the reason.
                var seen = farm.Toolbar(0, DialogResult.Yes, DialogResult.OK);

                Assert.Equal("000000000001\nEl campo \"Técnico\" está vacío", seen[1]);
            }
        }

        [Fact]
        public void Borrar_deletes_the_current_record_and_Vaciar_empties_the_database()
        {
            using (Farm farm = new Farm().WithAnimals("000000000001", "000000000002", "000000000003").WithReader())
            {
                farm.Start();
                farm.Toolbar(2);

                // With the second record current, Borrar and Yes remove 000000000002, and the
                // counter becomes 2 of 2.
                farm.Toolbar(3, DialogResult.Yes);
                Assert.Equal(new[] { "000000000001", "000000000003" }, Harness.Rows("ID"));
                Assert.Equal("2/2", farm.Text("lbRecordCount"));

                // Button 7 with Yes removes every saved record, and the counter falls to 0/0.
                farm.Toolbar(7, DialogResult.Yes);
                Assert.Empty(Harness.Rows("ID"));
                Assert.Equal("0/0", farm.Text("lbRecordCount"));
            }
        }

        [Fact]
        public void Closing_with_unsaved_changes_asks_and_Cancel_stays_and_Yes_saves()
        {
            using (Farm farm = new Farm().WithAnimals("000000000001").WithReader())
            {
                farm.Start();
                Edit(farm.Form, "txtI_Tec", "Luis");
                // The closing handler is called directly with a fresh CancelEventArgs, so the form
                // is not really closed and the Cancel flag it sets can be read.
                System.ComponentModel.CancelEventArgs closing = new System.ComponentModel.CancelEventArgs();

                // Cancel on the question keeps the window open by setting closing.Cancel.
                var seen = Ui.Run(() => Ui.Call(farm.Form, "FPrin_Closing", farm.Form, closing), DialogResult.Cancel);
                Assert.Equal(new[] { "¿DESEA GUARDAR LOS CAMBIOS REALIZADOS EN LA BASE DE DATOS?" }, seen);
                Assert.True(closing.Cancel);

                closing = new System.ComponentModel.CancelEventArgs();
                // Yes saves the edit and leaves Cancel unset, so the window may close.
                Ui.Run(() => Ui.Call(farm.Form, "FPrin_Closing", farm.Form, closing), DialogResult.Yes);
                Assert.False(closing.Cancel);
                Assert.Equal("Luis", Saved().Rows[0]["Tec"]);
            }
        }

        [Fact]
        public void A_save_that_fails_is_told_by_the_import_and_Yes_on_closing_stays_open()
        {
            using (Farm farm = ImportExportTests.CompactAsigCiasFarm())
            {
                // Another program has saved the same animal in the meantime.
                Harness.Sql("BDSGAG", "INSERT INTO DatosAnimal (ID, Tec) VALUES ('000123456701', 'Luis')");

                // The row put into BDSGAG outside the store makes the import's save fail, which
                // shows one window and this status text.
                Assert.Single(farm.Click("btnImportarRegistros"));
                Assert.Equal("Error Importación de Ficheros XML", farm.Text("txtStFich"));

                CancelEventArgs closing = new CancelEventArgs();
                // Yes on the closing question leads to a second window, and Cancel stays set, so a
                // save that fails keeps the window open.
                Assert.Equal(2, Ui.Run(() => Ui.Call(farm.Form, "FPrin_Closing", farm.Form, closing), DialogResult.Yes).Count);
                Assert.True(closing.Cancel);
            }
        }

    }
}
