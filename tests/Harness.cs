/*
 * Helpers shared by the tests: a fresh temporary folder per call, connections to the BDSGAG
 * database on the server named by SQLSERVER, raw SQL runs, and reads of the animal table as
 * strings that compare easily. Every helper uses the same database name, and the assembly turns
 * off parallel test runs so tests that share it do not interleave.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELVOTO.Tests
{
    /// <summary>Folders, the SQL Server stand-in (SQLSERVER, by default localhost,14330) and records.</summary>
    static class Harness
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("SQLSERVER") ?? "localhost,14330";

        public static string NewFolder()
        {
            // The "N" format gives the GUID as 32 hex digits with no hyphens, so each call gets
            // its own folder; nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "pelvoto-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static BaseDatosWin OpenDatabase()
        {
            return new BaseDatosWin(Server, "BDSGAG", "sa", "");
        }

        public static void DropDatabase()
        {
            // This runs against master because a connection to BDSGAG itself would keep that
            // database in use; IF EXISTS makes dropping an absent database do nothing.
            Sql("master", "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = N'BDSGAG') DROP DATABASE [BDSGAG]");
        }

        public static void Sql(string database, params string[] statements)
        {
            // One connection runs every statement in the order given; a statement that throws
            // stops the ones after it.
            using (SqlConnection cnx = new SqlConnection("server=" + Server + ";user id=sa;password=;Database=" + database))
            {
                cnx.Open();
                foreach (string sql in statements)
                    new SqlCommand(sql, cnx).ExecuteNonQuery();
            }
        }

        /// <summary>The saved records, ordered by ID, each as its fields joined with ';'.</summary>
        public static string[] Rows(params string[] fields)
        {
            // An empty filter selects all rows, sorted by ID. A new BaseDatosWin is opened on each
            // call, so this reads what was saved rather than the window's unsaved rows.
            return OpenDatabase().TablaDatosAnimal.Select("", "ID").Select(r => string.Join(";", fields.Select(f => r[f].ToString()))).ToArray();
        }

        /// <summary>The record with this ID in the table that the window shows.</summary>
        public static DataRow Find(Farm farm, string id)
        {
            // This reaches the window's private dbData, so it sees unsaved edits; Rows.Find works
            // only if ID is the table's primary key.
            return Ui.Field<BaseDatosWin>(farm.Form, "dbData").TablaDatosAnimal.Rows.Find(id);
        }

        /// <summary>
        /// The row is only added to the table; callers override fields and call Update to save it.
        /// </summary>
        public static DataRow AddAnimal(DataTable table, string id, string tec)
        {
            DataRow row = table.NewRow();
            row["ID"] = id; row["Iden_elec"] = "bd33dae000ad0081"; row["Pais"] = "0724"; row["NumExplo"] = "ES041230000001";
            row["FNaci"] = "2026-01-01"; row["FId"] = "2026-02-01"; row["Espe"] = "02"; row["Espe_ID"] = "02";
            row["Dupli"] = 3; row["Raza"] = "10"; row["Tipo_Iden"] = "02"; row["Tec"] = tec; row["Cr"] = "";
            row["Sexo"] = "02"; row["Cebo"] = 0;
            table.Rows.Add(row);
            return row;
        }
    }
}
