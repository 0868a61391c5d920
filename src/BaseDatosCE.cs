/*
 * Keeps animal records in a SQL Server Compact database file and mirrors them in a DataSet. The
 * constructor creates the file if needed and opens the connection kept in cnx. It then issues
 * CREATE TABLE, prepares one data adapter with select, insert, update and delete commands, and
 * fills the DatosAnimal table. This order matters, because InitCommands and LoadData use the open
 * connection. Callers edit rows of TablaDatosAnimal and call Update, which sends the changes back
 * through the same adapter.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace PELVOTO
{
	internal class BaseDatosCE
	{
		/// <summary>
		/// CreateTable compares an error's HResult, written in hex, against this value and ignores
		/// errors that match.
		/// </summary>
		private const string DB_E_DUPLICATETABLEID = "80040E3F";
		private string dbFile;
		private SqlCeConnection cnx;

		private SqlCeDataAdapter daTabla;
		/// <summary>
		/// Holds the one DatosAnimal table that LoadData fills and Update writes back.
		/// </summary>
		DataSet dsTabla;

		public BaseDatosCE(string appPath, string dbName)
		{
			// For appPath C:\App and dbName Datos this gives C:\App\Datos.sdf. A trailing
			// backslash on appPath would put two backslashes in a row.
			dbFile = appPath + @"\" + dbName + ".sdf";
			dsTabla = new DataSet(dbName);
			CreateDatabase();
			Connect();

			// This runs on every start. When the table already exists, the CREATE fails with the
			// duplicate-table code, CreateTable ignores it, and the stored rows are kept.
			CreateTable("DatosAnimal",
						"ID NChar(12) PRIMARY KEY",
						"Iden_elec NChar(20) ",
						"Pais NChar(20) ",
						"NumExplo NChar(20) ",
						"FNaci NChar(20) ",
						"FId NChar(20) ",
						"Espe NChar(2) ",
						"Espe_ID NChar(2) ",
						"Dupli Int",
						"Raza NChar(20)",
						"Tipo_Iden NChar(20)",
						"Tec NChar(20)",
						"Cr NChar(20)",
						"Sexo NChar(20)",
						"Cebo Int");
			InitCommands();
			try
			{
				LoadData();
			}
			catch (SqlCeException exc)
			{
				// An error that names Cebo is taken to mean the existing table has no Cebo column.
				// In that case the database file is deleted, created again and the table is rebuilt
				// empty, so every stored record is lost. Any other error is passed on.
				if (exc.Message.IndexOf("Cebo") >= 0)
				{ //Al no tener el parámetro Cebo, asumimos que se tiene la versión antigua de la BBDD
					// The rebuild only happens when the file exists. Otherwise the exception is
					// swallowed here and nothing more is done.
					if (File.Exists(dbFile))
					{
						// The connection is closed first; after the file is created again, Connect
						// opens a new one.
						cnx.Close();
						File.Delete(dbFile);
						CreateDatabase();
						Connect();
						CreateTable("DatosAnimal",
										"ID NChar(12) PRIMARY KEY",
										"Iden_elec NChar(20) ",
										"Pais NChar(20) ",
										"NumExplo NChar(20) ",
										"FNaci NChar(20) ",
										"FId NChar(20) ",
										"Espe NChar(2) ",
										"Espe_ID NChar(2) ",
										"Dupli Int",
										"Raza NChar(20)",
										"Tipo_Iden NChar(20)",
										"Tec NChar(20)",
										"Cr NChar(20)",
										"Sexo NChar(20)",
										"Cebo Int");
						LoadData();
					}
				}
				else
					throw;
			}
		}

		/// <summary>
		/// An empty database file is created only when none exists, so an existing file and its
		/// data are left alone.
		/// </summary>
		private void CreateDatabase()
		{
			if (!File.Exists(dbFile))
			{
				using (SqlCeEngine eng = new SqlCeEngine("Data Source = " + dbFile))
					eng.CreateDatabase();
			}
		}

		private void Connect()
		{
			// This assigns a new connection to cnx. The retry path in the constructor closes the
			// old one before calling this.
			cnx = new SqlCeConnection("Data Source = " + dbFile);
			cnx.Open();
		}

		/// <summary>
		/// Joins the column definitions with commas into one CREATE TABLE statement. For table T
		/// and fields "A Int" and "B Int", the loop adds "A Int, ", the last step adds "B Int", and
		/// the result is CREATE TABLE T(A Int, B Int). With no fields, campos[0] throws
		/// IndexOutOfRangeException, which the catch does not handle.
		/// </summary>
		private void CreateTable(string tabla, params object[] campos)
		{
			string sCampos = "";
			int i = 0;

			try
			{
				for (i = 0; i < campos.Length - 1; i++)
					sCampos += campos[i] + ", ";
				sCampos += campos[i];

				SqlCeCommand cmd = cnx.CreateCommand();

				cmd.CommandText = "CREATE TABLE " + tabla + "(" + sCampos + ")";
				cmd.ExecuteNonQuery();
			}
			catch (SqlCeException e)
			{
				// Any SqlCeException other than the duplicate-table code is shown and then
				// swallowed, so the constructor carries on.
				if (e.HResult.ToString("X") != DB_E_DUPLICATETABLEID)
					ShowErrors(e);
			}
		}

		/// <summary>
		/// Builds one report per error in the collection and shows each report in its own message
		/// box. Numeric parameters equal to zero and empty string parameters are left out. The
		/// builder is cleared after each box so the reports do not pile up.
		/// </summary>
		private void ShowErrors(SqlCeException e)
		{
			SqlCeErrorCollection eCol = e.Errors;
			StringBuilder sb = new StringBuilder();

			foreach (SqlCeError err in eCol)
			{
				sb.Append("\n Error Code: " + err.HResult.ToString("X"));
				sb.Append("\n Message   : " + err.Message);
				sb.Append("\n Minor Err.: " + err.NativeError);
				sb.Append("\n Source    : " + err.Source);

				foreach (int numPar in err.NumericErrorParameters)
				{
					if (0 != numPar)
						sb.Append("\n Num. Par. : " + numPar);
				}
				foreach (string errPar in err.ErrorParameters)
				{
					if (string.Empty != errPar)
						sb.Append("\n Err. Par. : " + errPar);
				}
				MessageBox.Show(sb.ToString());
				sb.Remove(0, sb.Length);
			}
		}

		private void InitCommands()
		{
			// Command for Select
			daTabla = new SqlCeDataAdapter("SELECT RTrim(ID) As ID, RTrim(Iden_elec) As Iden_elec, RTrim(Pais) As Pais, RTrim(NumExplo) As NumExplo, RTrim(FNaci) As FNaci, RTrim(FId) As FId, RTrim(Espe) As Espe, RTrim(Espe_ID) As Espe_ID, Dupli, RTrim(Raza) As Raza, RTrim(Tipo_Iden) As Tipo_Iden, RTrim(Tec) As Tec, RTrim(Cr) As Cr, RTrim(Sexo) As Sexo, Cebo FROM DatosAnimal ORDER BY ID", cnx);

			// Command for Insert
			daTabla.InsertCommand = new SqlCeCommand("INSERT INTO DatosAnimal (ID, Iden_elec, Pais, NumExplo, FNaci, FId, Espe, Espe_ID, Dupli, Raza, Tipo_Iden, Tec, Cr, Sexo, Cebo) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", cnx);
			// Parameters are positional: each ? is bound in the order the parameters were added,
			// so this list must follow the column order of the INSERT text. Each parameter is
			// sized like its column and reads the DataRow column of the same name.
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("ID", SqlDbType.NChar, 12, "ID"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Iden_elec", SqlDbType.NChar, 20, "Iden_elec"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Pais", SqlDbType.NChar, 20, "Pais"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("NumExplo", SqlDbType.NChar, 20, "NumExplo"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("FNaci", SqlDbType.NChar, 20, "FNaci"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("FId", SqlDbType.NChar, 20, "FId"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Espe", SqlDbType.NChar, 2, "Espe"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Espe_ID", SqlDbType.NChar, 2, "Espe_ID"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Dupli", SqlDbType.Int, 0, "Dupli"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Raza", SqlDbType.NChar, 20, "Raza"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Tipo_Iden", SqlDbType.NChar, 20, "Tipo_Iden"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Tec", SqlDbType.NChar, 20, "Tec"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Cr", SqlDbType.NChar, 20, "Cr"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Sexo", SqlDbType.NChar, 20, "Sexo"));
			daTabla.InsertCommand.Parameters.Add(new SqlCeParameter("Cebo", SqlDbType.Int, 0, "Cebo"));

			// Command for Update
			daTabla.UpdateCommand = new SqlCeCommand("UPDATE DatosAnimal SET NumExplo = ?, FNaci = ?, FId = ?, Espe = ?, Espe_ID = ?, Dupli = ?, Raza = ?, Tipo_Iden = ?, Tec = ?, Cr = ?, Sexo = ?, Cebo = ? WHERE (ID = ?)", cnx);
			// Order follows the ? marks: the twelve SET values come first, then ID last for the
			// WHERE clause. Iden_elec and Pais are not in the SET list, so changes to them are not
			// stored by Update.
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("NumExplo", SqlDbType.NChar, 20, "NumExplo"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("FNaci", SqlDbType.NChar, 20, "FNaci"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("FId", SqlDbType.NChar, 20, "FId"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Espe", SqlDbType.NChar, 2, "Espe"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Espe_ID", SqlDbType.NChar, 2, "Espe_ID"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Dupli", SqlDbType.Int, 0, "Dupli"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Raza", SqlDbType.NChar, 20, "Raza"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Tipo_Iden", SqlDbType.NChar, 20, "Tipo_Iden"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Tec", SqlDbType.NChar, 20, "Tec"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Cr", SqlDbType.NChar, 20, "Cr"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Sexo", SqlDbType.NChar, 20, "Sexo"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("Cebo", SqlDbType.Int, 0, "Cebo"));
			daTabla.UpdateCommand.Parameters.Add(new SqlCeParameter("ID", SqlDbType.NChar, 12, "ID"));

			// Command for Delete
			daTabla.DeleteCommand = new SqlCeCommand("DELETE FROM DatosAnimal WHERE (ID = ?)", cnx);
			// Deletes the database row whose ID matches the deleted DataRow's ID.
			daTabla.DeleteCommand.Parameters.Add(new SqlCeParameter("ID", SqlDbType.NChar, 12, "ID"));


			daTabla.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
			new System.Data.Common.DataTableMapping("Table", "DATOSANIMAL", new System.Data.Common.DataColumnMapping[] {
				new System.Data.Common.DataColumnMapping("ID", "ID"),
				new System.Data.Common.DataColumnMapping("Iden_elec", "Iden_elec"),
				new System.Data.Common.DataColumnMapping("Pais", "Pais"),
				new System.Data.Common.DataColumnMapping("NumExplo", "NumExplo"),
				new System.Data.Common.DataColumnMapping("FNaci", "FNaci"),
				new System.Data.Common.DataColumnMapping("FId", "FId"),
				new System.Data.Common.DataColumnMapping("Espe", "Espe"),
				new System.Data.Common.DataColumnMapping("Espe_ID", "Espe_ID"),
				new System.Data.Common.DataColumnMapping("Dupli", "Dupli"),
				new System.Data.Common.DataColumnMapping("Raza", "Raza"),
				new System.Data.Common.DataColumnMapping("Tipo_Iden", "Tipo_Iden"),
				new System.Data.Common.DataColumnMapping("Tec", "Tec"),
				new System.Data.Common.DataColumnMapping("Cr", "Cr"),
				new System.Data.Common.DataColumnMapping("Sexo", "Sexo"),
				new System.Data.Common.DataColumnMapping("Cebo", "Cebo")})});

			// Rows start as Unchanged after Fill. After a successful Update each row that was sent
			// is accepted, so the next Update sends only newer changes.
			daTabla.AcceptChangesDuringFill = true;
			daTabla.AcceptChangesDuringUpdate = true;
		}

		public void LoadData()
		{
			// The SELECT trims the padding of the fixed-width NChar columns with RTrim. A value
			// stored as "AB" in an NChar(20) column therefore comes back without its trailing
			// spaces.
			daTabla.Fill(dsTabla, "DatosAnimal");

			// LoadData can run more than once on the same DataSet, and adding this column a second
			// time would throw, so the code checks for it first.
			if (dsTabla.Tables["DatosAnimal"].Columns.Contains("Formatted_ID") == false)
			{
				// This is a computed column: Pais "P1" and ID "42" give "P1;42". It is not part of
				// any adapter command, so it is never written to the database.
				dsTabla.Tables["DatosAnimal"].Columns.Add("Formatted_ID", typeof(string), "Pais + ';' + ID");
			}

			// With ID as the key, a later Fill updates rows whose ID already exists instead of
			// adding copies.
			dsTabla.Tables["DatosAnimal"].PrimaryKey = new DataColumn[] { dsTabla.Tables["DatosAnimal"].Columns["ID"] };
			dsTabla.Tables["DatosAnimal"].DefaultView.Sort = "ID";
			// The default view hides deleted rows while they wait for Update.
			dsTabla.Tables["DatosAnimal"].DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
		}

		public DataTable TablaDatosAnimal
		{
			// Returns null when no DatosAnimal table has been filled yet.
			get { return dsTabla.Tables["DatosAnimal"]; }
		}

		public void Update()
		{
			try
			{
				// Sends the table's pending inserts, updates and deletes through the commands
				// built in InitCommands. Only SqlCeException is caught and shown; any other
				// exception reaches the caller.
				daTabla.Update(dsTabla, "DatosAnimal");
			}
			catch (SqlCeException exc)
			{
				MessageBox.Show(exc.Message, "Update", MessageBoxButtons.OK, MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
			}
		}
	}
}
