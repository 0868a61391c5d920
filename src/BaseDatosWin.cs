/*
 * Keeps one SQL Server table of animal records in an in-memory DataSet and writes edits back to
 * it. The constructor makes the database if it is missing and opens one long-lived connection. It
 * then creates the table, ignoring an existing one, builds the adapter's commands and fills the
 * DataSet. The order matters: Connect needs the database, CreateTable and InitCommands need the
 * connection, and LoadData needs the adapter. Callers edit the rows of TablaDatosAnimal and call
 * Update to save inserts, edits and deletes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

namespace PELVOTO
{
	internal class BaseDatosWin
	{
		private const string DB_E_DUPLICATETABLEID = "80040E3F";
	
		

		/// <summary>
		/// Login details kept so CreateDatabase and Connect can build their connection strings from
		/// them.
		/// </summary>
		private string dbServer;
		private string dbDatabase;
		private string dbUser;
		private string dbPassword;

		/// <summary>
		/// The single connection opened by Connect and kept open for the object's life; every
		/// command and the adapter run on it.
		/// </summary>
		private SqlConnection cnx;

		private SqlDataAdapter daTabla;
		/// <summary>
		/// Holds the DatosAnimal table filled by LoadData; its pending row changes are what Update
		/// sends.
		/// </summary>
		private DataSet dsTabla;


		public BaseDatosWin(string server, string database, string user, string password)
		{
			dbServer = server;
			dbDatabase = database;
			dbUser = user;
			dbPassword = password;

            dsTabla = new DataSet(database);
			
			// Passing false keeps an existing database and its data; the database is only created
			// when absent.
			CreateDatabase(database, false);
			// Must follow CreateDatabase, because this connection string names the database
			// directly and would fail if it did not yet exist.
			Connect();

			// An existing table is kept as it is, with its rows, because CreateTable ignores the
			// already-exists error. Its columns are not compared with this list, which is why the
			// missing-Cebo case is handled when loading.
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
                "Cebo Int"
                );

			// Builds the adapter on cnx, so it must run after Connect and before LoadData.
			InitCommands();
			
			try
			{
				LoadData();
			}
			catch (SqlException ex)
			{
				// Error 207 is an invalid column name. When it names Cebo, the table lacks that
				// column and is dropped, recreated and loaded again, which discards all existing
				// rows. Any other error is passed on.
				if (ex.Number == 207 && ex.Message.IndexOf("Cebo") >= 0)
				{	// Una actualizacion del programa con un campo añadido en la tabla DatosAnimal, borramos y creamos la tabla con el nuevo campo
					DeleteTable("DatosAnimal");
					// This column list must match the one above and the columns named in
					// InitCommands' SQL and parameters.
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
						"Cebo Int"
						);
					// The first Fill failed, so this is the load that fills dsTabla, now from the
					// empty recreated table.
					LoadData();
				}
				else
					throw;
			}
		}

		/// <summary>
		/// Connects to master, because the target database may not exist yet. Exceptions are passed
		/// on to the caller after the connection is closed.
		/// </summary>
		private void CreateDatabase(string dbName, bool dropExistent)
		{
			SqlConnection localCnx = new SqlConnection(string.Format("server={0};user id={1};password={2};Database=master;", dbServer, dbUser, dbPassword));
			try
			{
				
				SqlCommand cmd = localCnx.CreateCommand();

				localCnx.Open();

				// The name is escaped twice: quotes are doubled for the N'...' literal and ']' is
				// doubled for the bracketed identifier. Example: O'Hara]x becomes N'O''Hara]x' and
				// [O'Hara]]x]. A null name becomes an empty string.
				string nameLiteral = (dbName ?? "").Replace("'", "''");
				string nameIdent = (dbName ?? "").Replace("]", "]]");
				
				if (dropExistent)
				{
					cmd.CommandText = "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = N'" + nameLiteral + "') DROP DATABASE [" + nameIdent + "]";
					cmd.ExecuteNonQuery();
				}
             
				cmd.CommandText = "IF NOT EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = N'"+ nameLiteral +"') CREATE DATABASE [" + nameIdent + "]";
				cmd.ExecuteNonQuery();
				
			}
			finally
			{
				localCnx.Close();				
			}
		}
		
		
		private void Connect()
		{
			// The placeholders are out of argument order: {1} is the database, {2} the user and
			// {3} the password.
			cnx = new SqlConnection(string.Format("server={0};user id={2};password={3};Database={1};",dbServer, dbDatabase, dbUser, dbPassword));
			cnx.Open();
		}

		/// <summary>
		/// Joins the column definitions with ", " into one CREATE TABLE. Example: ("T", "A Int", "B
		/// Int") gives "CREATE TABLE T(A Int, B Int)". An empty campos array makes campos[0] throw
		/// IndexOutOfRangeException, which the catch does not handle.
		/// </summary>
		private void CreateTable(string tabla, params object[] campos)
		{
			string createTable="";
			int i=0;
            try
            {
                for (i = 0; i < campos.Length - 1; i++)
                {
                    createTable += campos[i] + ", ";
                }
                // After the loop i is the last index, so the last definition is added without a
                // trailing comma.
                createTable += campos[i];


                SqlCommand cmdCreaTabla = cnx.CreateCommand();
                cmdCreaTabla.CommandText = "CREATE TABLE " + tabla + "(" + createTable + ")";
                
                cmdCreaTabla.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                // 2714: la tabla ya existe
                if (ex.Number != 2714)
                    ShowErrors(ex);   
            }

		}


		/// <summary>
		/// Errors are not caught here; in the constructor they escape to the caller before the
		/// table is recreated.
		/// </summary>
		private void DeleteTable(string tabla)
		{
			
			SqlCommand cmdDeleteTable = cnx.CreateCommand();
			cmdDeleteTable.CommandText = "DROP TABLE " + tabla;
			cmdDeleteTable.ExecuteNonQuery();

		}
		
		/// <summary>
		/// Shows one message box for each SqlError in the exception. The number is printed in
		/// hexadecimal, so error 208 appears as "D0".
		/// </summary>
		private void ShowErrors(SqlException e)
		{
			SqlErrorCollection validateErrors = e.Errors;
			StringBuilder errorMessages = new StringBuilder();
            
			foreach (SqlError error in validateErrors)
			{
				errorMessages.Append("\n Error Code: " + error.Number.ToString("X"));
				errorMessages.Append("\n Message   : " + error.Message);
				errorMessages.Append("\n Source    : " + error.Source);
				MessageBox.Show(errorMessages.ToString());
				// Clearing the builder makes each box show only its own error and not the ones
				// before it.
				errorMessages.Remove(0, errorMessages.Length);
			}	
		}

		
		
		private void InitCommands()
		{
            // RTrim strips the trailing blanks that NChar columns pad to their full width, so
            // in-memory values are the short strings. Dupli and Cebo are Int and are read as they
            // are.
            daTabla = new SqlDataAdapter("SELECT RTrim(ID) As ID, RTrim(Iden_elec) As Iden_elec, RTrim(Pais) As Pais, RTrim(NumExplo) As NumExplo, RTrim(FNaci) As FNaci, RTrim(FId) As FId, RTrim(Espe) As Espe, RTrim(Espe_ID) As Espe_ID, Dupli, RTrim(Raza) As Raza, RTrim(Tipo_Iden) As Tipo_Iden, RTrim(Tec) As Tec, RTrim(Cr) As Cr, RTrim(Sexo) As Sexo, Cebo FROM DatosAnimal ORDER BY ID", cnx);
            daTabla.InsertCommand = new SqlCommand("INSERT INTO DatosAnimal (ID, Iden_elec, Pais, NumExplo, FNaci, FId, Espe, Espe_ID, Dupli, Raza, Tipo_Iden, Tec, Cr, Sexo, Cebo) VALUES(@ID, @Iden_elec, @Pais, @NumExplo, @FNaci, @FId, @Espe, @Espe_ID, @Dupli, @Raza, @Tipo_Iden, @Tec, @Cr, @Sexo, @Cebo)", cnx);


            daTabla.InsertCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.NChar, 12, "ID"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Iden_elec", SqlDbType.NChar, 20, "Iden_elec"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Pais", SqlDbType.NChar, 20, "Pais"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@NumExplo", SqlDbType.NChar, 20, "NumExplo"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@FNaci", SqlDbType.NChar, 20, "FNaci"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@FId", SqlDbType.NChar, 20, "FId"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Espe", SqlDbType.NChar, 2, "Espe"));
            daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Espe_ID", SqlDbType.NChar, 2, "Espe_ID"));
            // For Int parameters the size 0 is ignored, as the type has a fixed width.
            daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Dupli", SqlDbType.Int, 0, "Dupli"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Raza", SqlDbType.NChar, 20, "Raza"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Tipo_Iden", SqlDbType.NChar, 20, "Tipo_Iden"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Tec", SqlDbType.NChar, 20, "Tec"));
            daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Cr", SqlDbType.NChar, 20, "Cr"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Sexo", SqlDbType.NChar, 20, "Sexo"));
			daTabla.InsertCommand.Parameters.Add(new SqlParameter("@Cebo", SqlDbType.Int, 0, "Cebo"));

			// ID, Iden_elec and Pais are not in the SET list, so edits to them in a modified row
			// are not saved. The row is found by the ID value that the row currently holds.
			daTabla.UpdateCommand = new SqlCommand("UPDATE DatosAnimal SET NumExplo = @NumExplo, FNaci = @FNaci, FId = @FId, Espe = @Espe, "
				+ "Espe_ID = @Espe_ID, Dupli = @Dupli, Raza = @Raza, Tipo_Iden = @Tipo_Iden, Tec = @Tec, Cr = @Cr, Sexo = @Sexo, "
                + "Cebo = @Cebo WHERE (ID = @ID)", cnx);
            daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@NumExplo", SqlDbType.NChar, 20, "NumExplo"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@FNaci", SqlDbType.NChar, 20, "FNaci"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@FId", SqlDbType.NChar, 20, "FId"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Espe", SqlDbType.NChar, 2, "Espe"));
            daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Espe_ID", SqlDbType.NChar, 2, "Espe_ID"));
            daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Dupli", SqlDbType.Int, 0, "Dupli"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Raza", SqlDbType.NChar, 20, "Raza"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Tipo_Iden", SqlDbType.NChar, 20, "Tipo_Iden"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Tec", SqlDbType.NChar, 20, "Tec"));
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Cr", SqlDbType.NChar, 20, "Cr"));
            daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Sexo", SqlDbType.NChar, 20, "Sexo")); 
			daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@Cebo", SqlDbType.Int, 0, "Cebo"));
            daTabla.UpdateCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.NChar, 12, "ID"));

			// Deleted rows are removed by ID alone.
			daTabla.DeleteCommand = new SqlCommand("DELETE FROM DatosAnimal WHERE (ID = @ID)", cnx);
			daTabla.DeleteCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.NChar, 12, "ID"));
			
			daTabla.TableMappings.AddRange(new System.Data.Common.DataTableMapping[]
    			{new System.Data.Common.DataTableMapping("Table", "DATOSANIMAL", new System.Data.Common.DataColumnMapping[]
					{new System.Data.Common.DataColumnMapping("ID", "ID"),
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
                    new System.Data.Common.DataColumnMapping("Cebo", "Cebo") })});

			
			// Filled rows are marked Unchanged, so loading alone sends nothing back on Update.
			// After Update saves a row, its change is accepted so it is not sent again.
			daTabla.AcceptChangesDuringFill = true;
			daTabla.AcceptChangesDuringUpdate = true;
		}

		
		/// <summary>
		/// Fills the DatosAnimal table in dsTabla, then adds a computed column, the key and the
		/// view settings.
		/// </summary>
		private void LoadData()
		{
             daTabla.Fill(dsTabla, "DatosAnimal");
						

			// Formatted_ID is an expression column joining Pais and ID with ';'. Example: Pais
			// "ES" and ID "123" give "ES;123". It is computed in memory and is not in any adapter
			// command. The Contains check stops it from being added twice when the table is loaded
			// again.
			if(!dsTabla.Tables["DatosAnimal"].Columns.Contains("Formatted_ID"))
            {
                dsTabla.Tables["DatosAnimal"].Columns.Add("Formatted_ID", typeof(string), "Pais + ';' + ID");
            }
			
            // With ID as the key, Rows.Find works by ID and a second row with the same ID is
            // rejected in memory before it reaches the database.
            dsTabla.Tables["DatosAnimal"].PrimaryKey = new DataColumn[] {(dsTabla.Tables["DatosAnimal"].Columns["ID"])};
            dsTabla.Tables["DatosAnimal"].DefaultView.Sort = "ID";
            // CurrentRows hides deleted rows from the default view until Update removes them.
            dsTabla.Tables["DatosAnimal"].DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
			
		}

		
		/// <summary>
		/// This is the live table, not a copy; changes made to its rows are what Update saves.
		/// </summary>
		public DataTable TablaDatosAnimal
		{
			get { return dsTabla.Tables["DatosAnimal"]; }
		}

		/// <summary>
		/// Returns true when all pending inserts, edits and deletes were saved.
		/// </summary>
		public bool Update()
		{
			try{
                // A SqlException stops the update, is shown, not rethrown, and gives false. Rows
                // already saved are accepted, and the failing row and any after it stay pending.
                daTabla.Update(dsTabla, "DatosAnimal");
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message, "Update", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                return false;
            }
            return true;
		}
		
	}
}
