/*
 * Loads identification types from an XML file into ArrayTipos, in file order. Each c_tipo_iden_id
 * element sets a pending id, and each d_tipo_iden element pairs its text with the most recent id
 * to make one entry. ArrayTipos is assigned only after the whole file has been read, so any error
 * leaves it null and shows the message in a box.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace PELVOTO
{
    class TiposIdentificacion
    {
        #region Structs públicas

        /// <summary>
        /// Read-only pair of id and display name, set once through the constructor.
        /// </summary>
        public struct TipoIdentificacion
        {
            string id;
            string nombre;

            public TipoIdentificacion(string id, string nombre)
            {
                this.id = id;
                this.nombre = nombre;
            }

            public string Id
            {
                get { return this.id; }
            }

            public string Nombre
            {
                get { return this.nombre; }
            }


        }

        #endregion

        #region Propiedades públicas

        /// <summary>
        /// Stays null when loading fails; callers should check it before use.
        /// </summary>
        public TipoIdentificacion[] ArrayTipos;

        #endregion

        #region Métodos públicos

        public TiposIdentificacion(string ficheroTipos)
        {
            this.LoadTipos(ficheroTipos);
        }

        #endregion

        #region Métodos privados

        private void LoadTipos(string fichero)
        {
            XmlTextReader reader = null;
            FileStream inputStream = null;
            // Starts empty, so a name read before any id gets an empty id, and one id is reused by
            // every name that follows it.
            string id = "";
            string nombre;
            List<TipoIdentificacion> tipos = new List<TipoIdentificacion>();

            try
            {
                inputStream = new FileStream(fichero, FileMode.Open, FileAccess.Read);
                reader = new XmlTextReader(inputStream);
                reader.MoveToContent();
                while (reader.Read())
                {
                    switch (reader.Name)
                    {
                        case "c_tipo_iden_id":
                            id = reader.ReadString();
                            break;

                        // Entries are created only here, so an id with no following name is
                        // dropped.
                        case "d_tipo_iden":
                            nombre = reader.ReadString();
                            tipos.Add(new TipoIdentificacion(id, nombre));
                            break;
                    }
                }
                this.ArrayTipos = tipos.ToArray();

            }
            catch (Exception e)
            {
                // Entries read before the error are discarded, because the list never reaches
                // ToArray.
                MessageBox.Show(e.Message, "Error cargando tipos identificadores", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
                if (inputStream != null)
                {
                    inputStream.Close();
                }
            }

        }

        #endregion

    }
}
