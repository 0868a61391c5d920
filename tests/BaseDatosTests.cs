/*
 * Checks the two animal stores, BaseDatosCE on a Datos.sdf file in a folder and BaseDatosWin on
 * the BDSGAG database that Harness reaches. Each store is checked for keeping what Update wrote
 * for a new instance to read, and for rebuilding a DatosAnimal table that lacks Cebo. A load error
 * of any other kind must reach the caller. BaseDatosWin tests drop BDSGAG first, so each starts
 * from the table that OpenDatabase creates.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

namespace PELVOTO.Tests
{
    public class BaseDatosTests
    {
        /// <summary>
        /// An older DatosAnimal layout with no Cebo column; the rebuild tests load it, and one test
        /// swaps its Sexo column for Cebo.
        /// </summary>
        const string OldTable = "CREATE TABLE DatosAnimal(ID NChar(12) PRIMARY KEY, Iden_elec NChar(20), Pais NChar(20), "
            + "NumExplo NChar(20), FNaci NChar(20), FId NChar(20), Espe NChar(2), Espe_ID NChar(2), Dupli Int, "
            + "Raza NChar(20), Tipo_Iden NChar(20), Tec NChar(20), Cr NChar(20), Sexo NChar(20))";

        /// <summary>A folder whose Datos.sdf has run these statements.</summary>
        static string StoreFolder(params string[] statements)
        {
            string folder = Harness.NewFolder();
            string file = Path.Combine(folder, "Datos.sdf");
            new SqlCeEngine("Data Source = " + file).CreateDatabase();
            // The using closes this connection before the folder is returned, so the store under
            // test opens the file on its own.
            using (SqlCeConnection cnx = new SqlCeConnection("Data Source = " + file))
            {
                cnx.Open();
                // Each statement runs as a non-query, so a failing one throws a SqlCeException out
                // of StoreFolder itself.
                foreach (string sql in statements)
                    new SqlCeCommand(sql, cnx).ExecuteNonQuery();
            }
            return folder;
        }

        [Fact]
        public void BaseDatosCE_keeps_a_record_for_the_next_store_on_the_same_folder()
        {
            string folder = Harness.NewFolder();
            BaseDatosCE store = new BaseDatosCE(folder, "Datos");
            Harness.AddAnimal(store.TablaDatosAnimal, "000000000001", "Ana");
            store.Update();

            DataTable again = new BaseDatosCE(folder, "Datos").TablaDatosAnimal;

            Assert.Equal("Ana", again.Rows.Find("000000000001")["Tec"]);
            Assert.Equal("0724;000000000001", again.Rows[0]["Formatted_ID"]);
        }

        [Fact]
        public void BaseDatosCE_rebuilds_an_old_table_without_Cebo()
        {
            // The old row is not carried over: after the rebuild the table has Cebo but no rows.
            string folder = StoreFolder(OldTable, "INSERT INTO DatosAnimal (ID) VALUES ('000000000001')");

            BaseDatosCE store = new BaseDatosCE(folder, "Datos");

            Assert.Equal(0, store.TablaDatosAnimal.Rows.Count);
            Assert.True(store.TablaDatosAnimal.Columns.Contains("Cebo"));
        }

        [Fact]
        public void Both_stores_pass_on_a_load_error_that_is_not_a_missing_Cebo()
        {
            // The table now has Cebo but no Sexo, so loading fails for a reason other than a
            // missing Cebo.
            string noSexo = OldTable.Replace("Sexo NChar(20)", "Cebo Int");
            string folder = StoreFolder(noSexo);
            Assert.Throws<SqlCeException>(() => new BaseDatosCE(folder, "Datos"));

            // OpenDatabase on a dropped BDSGAG creates a current table, which the next line
            // replaces with the Sexo-less layout.
            Harness.DropDatabase();
            Harness.OpenDatabase();
            Harness.Sql("BDSGAG", "DROP TABLE DatosAnimal", noSexo);
            // SQL Server error number 207 is an invalid column name, here the missing Sexo.
            Assert.Equal(207, Assert.Throws<SqlException>(() => Harness.OpenDatabase()).Number);
        }

        [Fact]
        public void BaseDatosWin_creates_BDSGAG_and_a_second_one_sees_what_Update_saved()
        {
            Harness.DropDatabase();
            BaseDatosWin first = Harness.OpenDatabase();
            Harness.AddAnimal(first.TablaDatosAnimal, "000000000001", "Ana");
            Harness.AddAnimal(first.TablaDatosAnimal, "000000000002", "Eva");
            first.Update();
            // One change and one deletion between two Updates check that Update writes
            // modifications and deletions, not only inserts.
            first.TablaDatosAnimal.Rows.Find("000000000001")["Tec"] = "Luis";
            first.TablaDatosAnimal.Rows.Find("000000000002").Delete();
            first.Update();

            DataTable seen = Harness.OpenDatabase().TablaDatosAnimal;

            Assert.Equal(1, seen.Rows.Count);
            Assert.Equal("Luis", seen.Rows[0]["Tec"]);
            Assert.Equal(3, seen.Rows[0]["Dupli"]);
        }

        [Fact]
        public void BaseDatosWin_rebuilds_an_old_table_without_Cebo()
        {
            Harness.DropDatabase();
            Harness.OpenDatabase();
            Harness.Sql("BDSGAG", "DROP TABLE DatosAnimal", OldTable, "INSERT INTO DatosAnimal (ID) VALUES ('000000000001')");

            BaseDatosWin db = Harness.OpenDatabase();

            Assert.Equal(0, db.TablaDatosAnimal.Rows.Count);
            Assert.True(db.TablaDatosAnimal.Columns.Contains("Cebo"));
        }
    }
}
