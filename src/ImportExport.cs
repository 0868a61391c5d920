/*
 * Moves animal records between a DataTable and two formats: semicolon-separated text with a header
 * line, and AsigCIAs.xml in the application folder. Text export writes the columns accepted by
 * IsExportableColumn, and text import maps values back through the header by name. XML export
 * writes one animal element per row, with two attributes and up to nine child elements in a fixed
 * order chosen through the ToAsigCias overloads; XML import reads those element names back and
 * derives ID, country, species and duplicates from the electronic id.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Xml;
using System.Text;

namespace PELVOTO
{
	/// <summary>
	/// Descripción breve de ImportExport.
	/// </summary>
	class ImportExport
	{
		public static bool Export2Txt(string appPath, DataTable tabla)
		{
			// El fichero lo construye la propia aplicacion pues la entrada en el diálogo ya contine 
			// el nombre del fichero y lo compruebo yo aquí con el fin de comprobar si existe previamente

			// construcción de la vista
			DataView view=new DataView(tabla);
			// CurrentRows keeps unchanged, added and modified rows and leaves out deleted ones.
			view.RowStateFilter=DataViewRowState.CurrentRows;
			view.Sort="NumExplo, Iden_elec";

			// generación del nombre
			DateTime t=DateTime.Now;
			// The name carries the date and the time to the second, so two exports within the same
			// second get the same name, which the check below rejects.
			String fichero=String.Format("{0}\\{1:yyyyMMdd}_{1:HHmmss}_datos_animales.txt", appPath, t);

			// comprobación de que no existe
			if (File.Exists(fichero))
			{
				MessageBox.Show("EL FICHERO YA EXISTE. INTÉNTELO DENTRO DE UN SEGUNDO","ATENCIÓN",
					MessageBoxButtons.OK,MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1);
				return false;
			}

			// creación del stream
			StreamWriter sw=File.CreateText(fichero);

			// generación de la cabecera
			string[] nombres=new string[tabla.Columns.Count];
			// numcols counts the exportable columns and nombres holds their names in table order,
			// so every data line uses the same columns as the header.
			int numcols=0;
			string linea="";

			for (int i=0; i<tabla.Columns.Count; i++)
			{
				if (IsExportableColumn(tabla.Columns[i].ColumnName))
				{
					// The separator goes only between names, so there is no leading or trailing
					// semicolon; for columns ID, Foo and Pais with Foo not exportable the header
					// reads ID;Pais.
					if (linea!="")
						linea+=";";
					linea+=tabla.Columns[i].ColumnName;
					nombres[numcols++]=tabla.Columns[i].ColumnName;
				}
			}
			sw.WriteLine(linea);

			// generación de las líneas de datos
			for (int r=0; r<view.Count; r++)
			{
				linea="";
				for(int c=0; c<numcols; c++)
				{
					if (linea!="")
						linea+=";";
					// Each value becomes text through string concatenation, so a DBNull value
					// becomes an empty field.
					linea+=view[r][nombres[c]];
				}
				sw.WriteLine(linea);
			}

			sw.Close();
			return true;
		}


		public static void Export2Xml(string appPath, DataTable tabla)
		{
			// reader
			DataTableReader dtr=tabla.CreateDataReader();
			ISOCountryDictionary isocd=new ISOCountryDictionary(appPath);
                        
			string ruta=appPath + @"\AsigCIAs.xml";
			XmlTextWriter xml=new XmlTextWriter(ruta, Encoding.UTF8);

			xml.Formatting = Formatting.Indented;

			xml.WriteStartDocument();
			xml.WriteStartElement("asigcias");
			xml.WriteAttributeString("xmlns", "http://xyz.com/2006/asigcias");
			xml.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
			xml.WriteAttributeString("xsi", "schemaLocation", null, "http://xyz.com/2006/asigcias asigcias.xsd");

			// These arrays are reused for every row; numero says how many entries of campos and
			// valores belong to the current row, and ToAsigCias searches only that many.
			object[] values=new object[dtr.FieldCount];
			string[] campos=new string[dtr.FieldCount];
			string[] valores=new string[dtr.FieldCount];

			while(dtr.Read())
			{
				// recuperación de los valores de la fila
				dtr.GetValues(values);

				// recorrido de los valores, aislando los significativos
				int secuencia=0, numero=0;
				string especie="", id="", pais="";

				foreach(object codigo in values)
				{
					string nombre=dtr.GetName(secuencia++).ToLower();

					if (!IsAsigCiasField(nombre))
						continue;

					if (nombre=="espe_id")
						especie=codigo.ToString();
					else if (nombre=="id")
						id=codigo.ToString();
					else if(nombre=="pais")
					{
						// A pais value that is not an integer makes Int32.Parse throw and ends the
						// export; when the dictionary returns an empty string the raw value is
						// kept.
						pais=isocd.GetCountry(Int32.Parse(codigo.ToString()));
						if (pais=="")
							pais=codigo.ToString();
					}
					else
					{
						campos[numero]=nombre;
						valores[numero++]=codigo.ToString();
					}
				}

				// generación del elemento animal; se sirve como atributos los dos campos mandatorios
				// y como elementos los campos estándar posibles, pero serán añadidos en el orden
				// fijado en el XML-Schema
				xml.WriteStartElement("animal", null);

				xml.WriteAttributeString("c_especie_id", especie);
				// Country and id are joined with no separator; with a raw pais of 56 and id 123
				// the attribute is 56123.
				xml.WriteAttributeString("c_iden_anim", pais+id);

				// reordenación y generación de los elementos
				int indice;
				string nombreasigcias;
				string valorasigcias;
				// Every schema position 0 to 8 in ToAsigCias is tried, whichever fields the table
				// holds; numero is at most 9.
				for(int i=0; i<9; i++)
				{
					nombreasigcias=ToAsigCias(i, campos, out indice, valores, out valorasigcias, numero);
					// indice is -1 when the row has no column for that position, and then no
					// element is written.
					if (nombreasigcias!="" && indice!=-1)
						xml.WriteElementString(nombreasigcias, valorasigcias);
				}

				// cierre del AsigCIAs del animal
				xml.WriteEndElement();

			}

			// Cierre del AsigCIAs
			xml.WriteEndElement();

			dtr.Close();

			// Cierre de la escritura
			xml.Flush();
			xml.Close();
		}

        /// <summary>
        /// Lists the twelve columns the XML export uses; espe_id, id and pais go to attributes,
        /// leaving nine for child elements.
        /// </summary>
        private static bool IsAsigCiasField(string campo)
        {
            campo = campo.ToLower();
            return (
                campo == "id"
                || campo == "iden_elec"
                || campo == "pais"
                || campo == "numexplo"
                || campo == "fnaci"
                || campo == "fid"
                || campo == "espe_id"
                || campo == "dupli"
                || campo == "raza"
                || campo == "tipo_iden"
                || campo == "tec"
                || campo == "sexo"
                );
        }
        /// <summary>
        /// Maps a column name to its XML element name, or to an empty string for any other name;
        /// these element names are the ones ImportFromXml reads.
        /// </summary>
        private static string ToAsigCias(string campo)
        {
            campo = campo.ToLower();
            if (campo == "id")
                return "c_iden_anim";
            else if (campo == "iden_elec")
                return "c_iden_elec";
            else if (campo == "pais")
                return "c_pais";
            else if (campo == "numexplo")
                return "c_expl_iden";
            else if (campo == "fnaci")
                return "f_nacimiento";
            else if (campo == "fid")
                return "f_identific";
            else if (campo == "espe_id")
                return "c_especie_id";
            else if (campo == "dupli")
                return "x_reidentif";
            else if (campo == "raza")
                return "c_raza_id";
            else if (campo == "tipo_iden")
                return "c_tipo_iden_id";
            else if (campo == "tec")
                return "c_veterinario";
            else if (campo == "sexo")
                return "c_sexo_id";
            return "";
        }

		/// <summary>
		/// Returns the element name for schema position secuencia and, through indice and valor,
		/// where that column sits among the first length entries of campos and its value; positions
		/// outside 0 to 8 return an empty string.
		/// </summary>
		private static string ToAsigCias(int secuencia, string[] campos, out int indice, string[] valores, out string valor, int length)
		{
			string campo="";
			indice=-1;
			valor="";

			switch (secuencia)
			{
				case 0: campo="raza"; break;
				case 1: campo="sexo"; break;
				case 2: campo="fnaci"; break;
				case 3: campo="numexplo"; break;
				case 4: campo="fid"; break;
				case 5: campo="iden_elec"; break;
				case 6: campo="tipo_iden"; break;
				case 7: campo="tec"; break;
				case 8: campo="dupli"; break;
			}

			if (campo!="")
			{
				// recuperación del índice para ese campo de valor original
				for(int i=0; i<length; i++)
				{
					if (campos[i].ToLower()==campo)
					{
						indice=i;
						switch (secuencia)
						{
							// Sex is written as two digits, so a value of 3 becomes 03; a
							// non-numeric value makes int.Parse throw.
							case 1: valor=String.Format("{0:00}", int.Parse(valores[indice])); break;
							default: valor=valores[indice]; break;
						}
						break;
					}
				}

				// recuperacion del elemento en formato xml
				campo=ToAsigCias(campo);
			}
			return campo;
		}

		/// <summary>
		/// Does nothing when the file does not exist; the first line must be the header written by
		/// Export2Txt.
		/// </summary>
		public static void ImportFromTxt(String fichero, DataTable tabla)
		{
			if (File.Exists(fichero))
			{
				StreamReader sr=File.OpenText(fichero);

				try
				{
					tabla.BeginLoadData();

					if (!sr.EndOfStream)
					{
						// lectura de nombre de campos
						string linea=sr.ReadLine();
						string[] campos=linea.Split(';');

						while(!sr.EndOfStream)
						{
							// lectura de linea de datos
							linea=sr.ReadLine();
							string[] valores=linea.Split(';');
				
							// nueva fila del tamaño esperado por la tabla
							// forzosamente comenzarán iguales, ya que la
							// tabla es la de exportación
							DataRow nuevaFila=tabla.NewRow();

							// carga de los valores
							for(int i=0; i<valores.Length; i++)
							{
								// Values are matched to header names by position, and columns not
								// accepted by IsExportableColumn are ignored.
								if (IsExportableColumn(campos[i]))
									nuevaFila[campos[i]]=valores[i];
							}
							nuevaFila.EndEdit();
					
							// incorporación a la tabla
							if (tabla.Rows.Find(nuevaFila["ID"])==null)
							{
								tabla.LoadDataRow(nuevaFila.ItemArray, false);
							}
						}
					}
				}
				finally
				{
					sr.Close();
					// Runs in finally so notifications, indexes and constraints come back on even
					// when a line fails; it can itself throw on a broken constraint.
					tabla.EndLoadData();
				}
			}
		}

        /// <summary>
        /// Fifteen columns: the twelve used for XML plus espe, cr and cebo; export and text import
        /// share this list.
        /// </summary>
        private static bool IsExportableColumn(string campo)
        {
            campo = campo.ToLower();
            return (
                campo == "id"
                || campo == "iden_elec"
                || campo == "pais"
                || campo == "numexplo"
                || campo == "fnaci"
                || campo == "fid"
                || campo == "espe"
                || campo == "espe_id"
                || campo == "dupli"
                || campo == "raza"
                || campo == "tipo_iden"
                || campo == "tec"
                || campo == "cr"
                || campo == "sexo"
                || campo == "cebo"
                );
        }

        public static void ImportFromXml(string appPath, DataTable tabla, AppConfig cfg)
        {
            string ruta = appPath + @"\AsigCIAs.xml";
            if (File.Exists(ruta))
            {
                StreamReader sr = File.OpenText(ruta);
                XmlTextReader xml = new XmlTextReader(sr);
                xml.XmlResolver = null;
                // Holds the animal being built between its start and end tags.
                DataRow nuevaFila = null;

                ulong fullCode = 0;
                ulong animal = 0;
                int pais = 0;
                int bitAnimal = 0;
                int duplicados = 0;
                int especie = 0;
                int reservados = 0;


                try
                {
                    tabla.BeginLoadData();
                    xml.MoveToContent();

                    // ReadString leaves the reader on the element's end tag, so Read then reaches
                    // the next element whether or not whitespace stands between them.
                    while (xml.Read())
                    {
                        switch (xml.Name)
                        {
                            case "animal":
                                if (xml.NodeType == XmlNodeType.Element)
                                {
                                    nuevaFila = tabla.NewRow();
                                    // Defaults from the configuration are set first, so values
                                    // read from the file afterwards replace them.
                                    cfg.FillDefault(nuevaFila);
                                    // Only the species attribute is read; the combined country and
                                    // id attribute written by Export2Xml is ignored, and ID is
                                    // derived from the electronic id instead.
                                    nuevaFila["Espe_ID"] = xml.GetAttribute("c_especie_id");
                                }
                                else if (xml.NodeType == XmlNodeType.EndElement)
                                {
                                    // On the end tag the finished row is added unless its ID is
                                    // already in the table.
                                    nuevaFila.EndEdit();
                                    if (tabla.Rows.Find(nuevaFila["ID"]) == null)
                                    {
                                        tabla.LoadDataRow(nuevaFila.ItemArray, false);
                                    }
                                }
                                break;

                            case "c_raza_id":
                                nuevaFila["Raza"] = xml.ReadString();
                                break;

                            case "c_sexo_id":
                                nuevaFila["Sexo"] = xml.ReadString();
                                break;

                            case "f_nacimiento":
                                nuevaFila["FNaci"] = xml.ReadString();
                                break;

                            case "c_expl_iden":
                                nuevaFila["NumExplo"] = xml.ReadString();
                                break;

                            case "f_identific":
                                nuevaFila["FId"] = xml.ReadString();
                                break;

                            case "c_iden_elec":
                                nuevaFila["Iden_elec"] = xml.ReadString();
                                // ID, Pais, espe and dupli are set only when the split succeeds;
                                // otherwise they keep the values from FillDefault.
                                if (Info.SplitRealTimeRecord(Info.InvertCode((string)nuevaFila["Iden_elec"]), ref fullCode, ref animal, ref pais, ref bitAnimal, ref duplicados, ref especie, ref reservados))
                                {
                                    // Zero-padded: an animal of 123 becomes "000000000123",
                                    // and a country of 56 becomes "0056".
                                    nuevaFila["ID"] = animal.ToString("000000000000");
                                    nuevaFila["Pais"] = pais.ToString("0000");
                                    nuevaFila["espe"] = especie.ToString("00");
                                    nuevaFila["dupli"] = duplicados;
                                }

                                break;

                            case "c_tipo_iden_id":
                                nuevaFila["Tipo_iden"] = xml.ReadString();
                                break;

                            case "c_veterinario":
                                nuevaFila["Tec"] = xml.ReadString();
                                break;
                        }
                    }
                }
                finally
                {
                    xml.Close();
                    sr.Close();
                    tabla.EndLoadData();
                }
            }
        }
	}
}
