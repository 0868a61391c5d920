/*
 * Holds the program's settings as strings and flags with built-in defaults, loads them from an XML
 * file in the constructor and writes them back to the same file with Save. The constructor looks
 * at the first node it reads: a file that starts with an XML declaration goes through
 * ReadConfigNew, and anything else goes through ReadConfigOld. Both readers match element names
 * without regard to case, so the mixed-case tags that Save writes are read back. Settings missing
 * from the file keep their field defaults. FillDefault copies several of the values into a row
 * whose column names match the DatosAnimal table built in BaseDatosCE.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Text;

namespace PELVOTO
{


	public class AppConfig
	{
		/// <summary>
		/// This is the path given to the constructor, and Save overwrites this same file.
		/// </summary>
		private string filename;

		public string Width
		{
			get { return width; }
			set { width = value; }
		}

		public string Height
		{
			get { return height; }
			set { height = value; }
		}

		public string Port
		{
			get { return port; }
			set { port = value; }
		}

		public string Logo
		{
			get { return logo; }
			set { logo = value; }
		}

		public bool BorrarRegistros
		{
			get { return borrarRegistros; }
			set { borrarRegistros = value; }
		}

		public bool ImportarAuto
		{
			get { return importarAuto; }
			set { importarAuto = value; }
		}

		public string TipoFichero
		{
			get { return tipoFichero; }
			set { tipoFichero = value; }
		}

		public bool FormatExplotacion
		{
			// True only when tipoFichero is txt in any letter case, so "TXT" gives true; any other
			// value, such as "xml", gives false.
			get { return (tipoFichero.ToLower() == "txt"); }
		}

		public string NombreExplotacion
		{
			get { return nombreExplotacion; }
			set { nombreExplotacion = value; }
		}

		public string FechaNacimiento
		{
			get { return fechaNacimiento; }
			set { fechaNacimiento = value; }
		}

		public string FechaIdentificacion
		{
			get { return fechaIdentificacion; }
			set { fechaIdentificacion = value; }
		}

		public string IdExplotacion
		{
			get { return idExplotacion; }
			set { idExplotacion = value; }
		}

		public string Tecnico
		{
			get { return tecnico; }
			set { tecnico = value; }
		}

		public string PathBaseDatos
		{
			// A path to a directory that does not exist reads back as an empty string, but the
			// field keeps the stored text. Save writes the field, so that text stays in the file.
			get { return Directory.Exists(pathBaseDatos) ? pathBaseDatos : ""; }
			set { pathBaseDatos = value; }
		}

		public string SqlServerName
		{
			get { return sqlServerName; }
			set { sqlServerName = value; }
		}

		public string SqlUserId
		{
			get { return sqlUserId; }
			set { sqlUserId = value; }
		}

		public string SqlPassword
		{
			get { return sqlPassword; }
			set { sqlPassword = value; }
		}

		public string C_especie_id
		{
			get { return c_especie_id; }
			set { c_especie_id = value; }
		}

		public string C_raza_id
		{
			get { return c_raza_id; }
			set { c_raza_id = value; }
		}

		public string C_tipo_iden
		{
			get { return c_tipo_iden; }
			set { c_tipo_iden = value; }
		}

		public string Sexo
		{
			get { return sexo; }
			set { sexo = value; }
		}

		public string Cebo
		{
			get { return cebo; }
			set { }
		}

		#region Datos de la configuración

		private string width = "800";
		private string height = "600";
		private string port = "COM5";
		private string logo = "";
		private bool borrarRegistros = false;
		private bool importarAuto = false;
		private string tipoFichero = "txt";
		private string nombreExplotacion = "";
		/// <summary>
		/// Both dates default to today's date as text in year-month-day form with dashes.
		/// </summary>
		private string fechaNacimiento = DateTime.Today.ToString("yyyy-MM-dd");
		private string fechaIdentificacion = DateTime.Today.ToString("yyyy-MM-dd");
		private string idExplotacion = "";
		private string tecnico = "";
		private string pathBaseDatos = "";
		private string sqlServerName = "(local)";
		private string sqlUserId = "sa";
		private string sqlPassword = "<sql-password>";
		private string c_especie_id = "";
		private string c_raza_id = "";
		private string c_tipo_iden = "02";
		private string sexo = "02";
		private string cebo = "0";

		#endregion

		/// <summary>
		/// Any failure shows a warning and leaves the object usable. This includes a missing file,
		/// malformed XML or a bad bool value. Values read before the failure are kept and the rest
		/// stay at their defaults. A later Save creates the file anew.
		/// </summary>
		public AppConfig(string fichero)
		{
			StreamReader fichConfig = null;
			XmlTextReader xmlConfig = null;

			filename = fichero;

			try
			{
				fichConfig = File.OpenText(fichero);
				xmlConfig = new XmlTextReader(fichConfig);
				// Only the first node is read here. Its type picks the reader, and the chosen
				// method continues from this position.
				xmlConfig.Read();

				// Save writes a declaration through WriteStartDocument, so files it produced take
				// this branch.
				if (xmlConfig.NodeType == XmlNodeType.XmlDeclaration)
				{
					ReadConfigNew(xmlConfig);
				}
				else
				{
					ReadConfigOld(xmlConfig);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Error loading configuration", MessageBoxButtons.OK, MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1);
			}
			finally
			{
				// These closes run whether or not reading failed. Either reader may still be null
				// when File.OpenText threw.
				if (xmlConfig != null)
					xmlConfig.Close();
				if (fichConfig != null)
					fichConfig.Close();
			}
		}


		/// <summary>
		/// Walks every node but acts on elements only, taking their text with ReadString. Unknown
		/// element names are ignored, and when a name repeats, the last value wins.
		/// </summary>
		private void ReadConfigOld(XmlTextReader xmlReader)
		{
			xmlReader.MoveToContent();

			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlReader.Name.ToLower())
					{

						case "width": Width = xmlReader.ReadString(); break;
						case "height": Height = xmlReader.ReadString(); break;
						case "puerto": Port = xmlReader.ReadString(); break;
						case "logo": Logo = xmlReader.ReadString(); break;
						// bool.Parse accepts True or False in any letter case, which matches what
						// Save writes. Any other text throws and ends loading through the
						// constructor's catch.
						case "leerborrar": BorrarRegistros = bool.Parse(xmlReader.ReadString()); break;
						case "importarauto": ImportarAuto = bool.Parse(xmlReader.ReadString()); break;
						case "fich": TipoFichero = xmlReader.ReadString(); break;
						case "explo": NombreExplotacion = xmlReader.ReadString(); break;
						case "idex": IdExplotacion = xmlReader.ReadString(); break;
						case "fnaci": FechaNacimiento = xmlReader.ReadString(); break;
						case "fid": FechaIdentificacion = xmlReader.ReadString(); break;
						case "c_especie_id": C_especie_id = xmlReader.ReadString(); break;
						case "c_raza_id": C_raza_id = xmlReader.ReadString(); break;
						case "c_tipo_iden": C_tipo_iden = xmlReader.ReadString(); break;
						case "sexo": Sexo = xmlReader.ReadString(); break;
						case "tec": Tecnico = xmlReader.ReadString(); break;
						case "mserver": SqlServerName = xmlReader.ReadString(); break;
						case "muserid": SqlUserId = xmlReader.ReadString(); break;
						case "mpassw": SqlPassword = xmlReader.ReadString(); break;
						case "pathbasedatos": PathBaseDatos = xmlReader.ReadString(); break;
					}
				}
			}
		}


		/// <summary>
		/// Switches on the name of every node, not only elements. ReadElementString consumes an
		/// element through its end tag and leaves the reader on the following node. In Save's
		/// indented output that node is whitespace, so the loop's next Read lands on the next
		/// element.
		/// </summary>
		private void ReadConfigNew(XmlTextReader xmlReader)
		{
			xmlReader.MoveToContent();

			while (xmlReader.Read())
			{
				switch (xmlReader.Name.ToLower())
				{
					case "width": Width = xmlReader.ReadElementString(); break;
					case "height": Height = xmlReader.ReadElementString(); break;
					case "puerto": Port = xmlReader.ReadElementString(); break;
					case "logo": Logo = xmlReader.ReadElementString(); break;
					case "leerborrar": BorrarRegistros = bool.Parse(xmlReader.ReadElementString()); break;
					case "importarauto": ImportarAuto = bool.Parse(xmlReader.ReadElementString()); break;
					case "fich": TipoFichero = xmlReader.ReadElementString(); break;
					case "explo": NombreExplotacion = xmlReader.ReadElementString(); break;
					case "idex": IdExplotacion = xmlReader.ReadElementString(); break;
					case "fnaci": FechaNacimiento = xmlReader.ReadElementString(); break;
					case "fid": FechaIdentificacion = xmlReader.ReadElementString(); break;
					case "c_especie_id": C_especie_id = xmlReader.ReadElementString(); break;
					case "c_raza_id": C_raza_id = xmlReader.ReadElementString(); break;
					case "c_tipo_iden": C_tipo_iden = xmlReader.ReadElementString(); break;
					case "sexo": Sexo = xmlReader.ReadElementString(); break;
					case "tec": Tecnico = xmlReader.ReadElementString(); break;
					case "mserver": SqlServerName = xmlReader.ReadElementString(); break;
					case "muserid": SqlUserId = xmlReader.ReadElementString(); break;
					case "mpassw": SqlPassword = xmlReader.ReadElementString(); break;
					case "pathbasedatos": PathBaseDatos = xmlReader.ReadElementString(); break;
				}
			}
		}


		public void Save()
		{
			// The writer is created before the try, so a failure to open the file reaches the
			// caller instead of showing the message box.
			XmlTextWriter xmlWriter = new XmlTextWriter(filename, Encoding.UTF8);

			try
			{
				xmlWriter.Formatting = Formatting.Indented;
				xmlWriter.WriteStartDocument();
				// Writes a configuracion root holding one datos element with one child per
				// setting; cebo is not written.
				xmlWriter.WriteStartElement("configuracion");

				xmlWriter.WriteStartElement("datos");

				xmlWriter.WriteElementString("Width", width);
				xmlWriter.WriteElementString("Height", height);
				xmlWriter.WriteElementString("puerto", port);
				xmlWriter.WriteElementString("logo", logo);
				// Booleans are written as True or False, which the readers turn back into values
				// with bool.Parse.
				xmlWriter.WriteElementString("leerborrar", String.Format("{0}", borrarRegistros));
				xmlWriter.WriteElementString("importarauto", String.Format("{0}", importarAuto));
				xmlWriter.WriteElementString("fich", tipoFichero);
				xmlWriter.WriteElementString("explo", nombreExplotacion);
				xmlWriter.WriteElementString("idex", idExplotacion);
				xmlWriter.WriteElementString("fnaci", fechaNacimiento);
				xmlWriter.WriteElementString("fid", fechaIdentificacion);
				xmlWriter.WriteElementString("c_especie_id", c_especie_id);
				xmlWriter.WriteElementString("c_raza_id", c_raza_id);
				xmlWriter.WriteElementString("c_tipo_iden", c_tipo_iden);
				xmlWriter.WriteElementString("sexo", sexo);
				xmlWriter.WriteElementString("tec", tecnico);
				xmlWriter.WriteElementString("mserver", sqlServerName);
				xmlWriter.WriteElementString("muserid", sqlUserId);
				xmlWriter.WriteElementString("mpassw", sqlPassword);
				// This writes the raw field, not the PathBaseDatos getter, so a path to a missing
				// directory is still saved.
				xmlWriter.WriteElementString("pathBaseDatos", pathBaseDatos);

				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
				xmlWriter.Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Configuración", MessageBoxButtons.OK, MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
			}
			finally
			{
				if (xmlWriter != null)
					xmlWriter.Close();
			}
		}


		// Rellena los datos predeterminados de explotación del registro de datos de un animal
		public void FillDefault(DataRow fila)
		{
			// Some column names here differ in case from the table, such as espe_ID against
			// Espe_ID. DataRow lookup by name falls back to a case-insensitive match, so these
			// names still resolve.
			fila["espe_ID"] = c_especie_id;
			fila["numExplo"] = idExplotacion;
			fila["fnaci"] = fechaNacimiento;
			fila["fid"] = fechaIdentificacion;
			fila["raza"] = c_raza_id;
			fila["tipo_iden"] = c_tipo_iden;
			fila["Tec"] = tecnico;
			fila["Cr"] = "";		// Origen del cromo
			fila["Sexo"] = sexo;
			fila["Cebo"] = cebo;
		}

		// Rellena los datos predeterminados de explotación del registro de datos de un animal
		public void FillDefault(DataRowView fila)
		{
			// Makes the same assignments as the DataRow overload, for a row reached through a
			// DataView. Both lists must change together when a column is added.
			fila["espe_ID"] = c_especie_id;
			fila["numExplo"] = idExplotacion;
			fila["fnaci"] = fechaNacimiento;
			fila["fid"] = fechaIdentificacion;
			fila["raza"] = c_raza_id;
			fila["tipo_iden"] = c_tipo_iden;
			fila["Tec"] = tecnico;
			fila["Cr"] = "";		// Origen del cromo
			fila["Sexo"] = sexo;
			fila["Cebo"] = cebo;
		}

	}
}
