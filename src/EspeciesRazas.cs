/*
 * Loads a list of species from one XML file and their breeds from a second, keeping each species'
 * breeds in its own list. The constructor must read species first, since each breed is attached by
 * looking up its species id among those already loaded. ArrayEspecies is fixed after construction,
 * while ArrayRazas is replaced by UpdateRazas with the breeds of one chosen species.
 */
namespace PELVOTO
{
	/// <summary>
	/// Tratamiento de los ficheros de configuración.
	/// </summary>
	public class EspeciesRazas
	{
		public struct Raza
		{
			string id;
			string nombre;

			public Raza(string id, string nombre)
			{
				this.id = id;
				this.nombre = nombre;
			}
			public string Id { get{return this.id;} }	
			public string Nombre { get{return this.nombre;} }	
		}
		
		public struct Especie
		{
			string id;
			string nombre;
			/// <summary>
			/// A reference shared by every copy of this struct, so breeds added through a copy, as
			/// LoadRazas does inside foreach, reach the species held in especies.
			/// </summary>
			System.Collections.ArrayList razas;

			public Especie(string id, string nombre)
			{
				this.id = id;
				this.nombre = nombre;
				this.razas = new System.Collections.ArrayList();
			}
			public string Id { get{return this.id;} }	
			public string Nombre { get{return this.nombre;} }	
			public System.Collections.ArrayList Razas { get{return this.razas;} }	
			
			internal void AddRaza(Raza raza)
			{
				this.razas.Add(raza);
			}
		}
	
		System.Collections.ArrayList especies=new System.Collections.ArrayList();
		public Especie[] ArrayEspecies;
		public Raza[] ArrayRazas;

		public EspeciesRazas(string ficheroEspecies, string ficheroRazas)
		{
			LoadEspecies(ficheroEspecies);
			LoadRazas(ficheroRazas);
			this.ArrayEspecies=(Especie[])especies.ToArray(typeof(Especie));
			// Holds one entry until UpdateRazas picks a species, so it is never empty beforehand.
			this.ArrayRazas=new Raza[]{new Raza("", "")};
		}

		/// <summary>
		/// Copies the breeds of the first species whose Id equals especie; if none matches,
		/// ArrayRazas keeps its previous contents.
		/// </summary>
		public void UpdateRazas(string especie)
		{
			foreach(Especie esp in this.especies)
			{
				if (esp.Id==especie)
				{
					this.ArrayRazas=(Raza[])esp.Razas.ToArray(typeof(Raza));
					break;
				}
			}
		}

		private void LoadEspecies(string fichero)
		{
			System.Xml.XmlTextReader reader=null;
			System.IO.FileStream fs=null;
			// Holds the last c_especie_id read, so each id must come before its d_especie in the
			// file.
			string id="";
			try
			{
				fs=new System.IO.FileStream(fichero,System.IO.FileMode.Open,System.IO.FileAccess.Read);
				reader=new System.Xml.XmlTextReader(fs);
				reader.XmlResolver=null;
				reader.MoveToContent();

				while(reader.Read())
				{
					switch(reader.Name)
					{
						case "c_especie_id":
							id=reader.ReadString();
							break;
						case "d_especie":
							string nombre=reader.ReadString();
							this.especies.Add(new Especie(id, nombre));
							break;
					}
				}
			}
			catch(System.Exception e)
			{
				// Any failure shows a message and ends loading; species already added stay in the
				// list.
				System.Windows.Forms.MessageBox.Show(e.Message, "Error cargando especies", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop, System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
			finally
			{
				if (reader!=null)
					reader.Close();
				if (fs!=null)
					fs.Close();
			}
		}
		private void LoadRazas(string fichero)
		{
			System.Xml.XmlTextReader reader=null;
			System.IO.FileStream fs=null;
			string idEspecie="";
			string idRaza="";
			try
			{
				fs=new System.IO.FileStream(fichero,System.IO.FileMode.Open,System.IO.FileAccess.Read);
				reader=new System.Xml.XmlTextReader(fs);
				reader.XmlResolver=null;
				reader.MoveToContent();

				while(reader.Read())
				{
					switch(reader.Name)
					{
						case "c_especie_id":
							idEspecie=reader.ReadString();
							break;
						case "c_raza_id":
							idRaza=reader.ReadString();
							break;
						case "d_raza":
							string nombre=reader.ReadString();
							foreach(Especie esp in this.especies)
							{
								if (esp.Id==idEspecie)
								{
									// Only the first matching species gets the breed; a breed
									// whose species id was not loaded is dropped.
									esp.AddRaza(new Raza(idRaza, nombre));
									break;
								}
							}
							break;
					}
				}
			}
			catch(System.Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message, "Error leyendo razas", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop, System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
			finally
			{
				if (reader!=null)
					reader.Close();
				if (fs!=null)
					fs.Close();
			}
		}
	}
}
