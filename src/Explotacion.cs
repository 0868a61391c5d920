/*
 * Loads a set of five-character province and municipality codes from an XML file and checks
 * holding identifiers against that set. The constructor collects the text of every element named
 * codigo as a dictionary key. Validate checks a 14-character identifier in a fixed order: the "ES"
 * prefix, a two-digit province, a three-digit municipality and a seven-digit code, and then that
 * province plus municipality is one of the loaded codes. Each rejection shows a warning box before
 * it returns false. A failed or empty load leaves the set empty, and Validate then accepts
 * anything.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Collections.Specialized;

namespace PELVOTO
{
    class Explotacion
    {
        #region Miembros

        /// <summary>
        /// Used as a set: only the keys are read, and every value is an empty string.
        /// </summary>
        StringDictionary municipios = new StringDictionary();

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Any exception, such as a missing file or malformed XML, is swallowed, so codes read
        /// before the failure stay loaded and the rest are lost.
        /// </summary>
        public Explotacion(string fichero)
        {
            XmlTextReader reader = null;
            FileStream inputStream = null;

            try
            {
                inputStream = new FileStream(fichero, FileMode.Open, FileAccess.Read);
                reader = new XmlTextReader(inputStream);
                // Skips the declaration and any leading whitespace or comments so that reading
                // starts at the root element.
                reader.MoveToContent();

                while (reader.Read())
                {
                    switch (reader.Name)
                    {
                        case "codigo":
                            // A code listed twice is kept once and loading goes on.
                            this.municipios[reader.ReadString()] = "";
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            { }
            finally
            {
                // Closing in finally releases the file even when loading stopped with an error.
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

        /// <summary>
        /// For example, "ES280791234567" passes the format checks as province "28", municipality
        /// "079" and code "1234567", and then "28079" must be a loaded code. Checks stop at the
        /// first failure.
        /// </summary>
        public bool Validate(string explotacion)
        {
            // An empty set also results when the file had no codigo elements or when loading
            // failed before the first one.
            if (this.municipios.Keys.Count == 0)
            {
                return true;        // Si el fichero de municipios no existe, no validar la explotación
            }

            try
            {
                // Longitud
                if (explotacion.Length != 14)
                {
                    MessageBox.Show("LONGITUD INCORRECTA", "FORMATO DE EXPLOTACIÓN", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
                // Pais
                if (explotacion.Substring(0, 2) != "ES")
                {
                    MessageBox.Show("IDENTIFICADOR DE PAÍS DISTINTO DE \"ES\"", "FORMATO DE EXPLOTACIÓN", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
                // Provincia
                try
                {
                    // NumberStyles.None takes digits alone: no sign and no surrounding spaces.
                    int.Parse(explotacion.Substring(2, 2), System.Globalization.NumberStyles.None);
                }
                catch (Exception)
                {
                    MessageBox.Show("IDENTIFICADOR DE PROVINCIA NO NUMÉRICO: " + explotacion.Substring(2, 2), "FORMATO DE EXPLOTACIÓN", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
                // Municipio
                try
                {
                    // Same digit-only rule as the province, applied to the three municipality
                    // characters.
                    int.Parse(explotacion.Substring(4, 3), System.Globalization.NumberStyles.None);
                }
                catch (Exception)
                {
                    MessageBox.Show("IDENTIFICADOR DE MUNICIPIO NO NUMÉRICO: " + explotacion.Substring(4, 3), "FORMATO DE EXPLOTACIÓN", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
                // Código
                try
                {
                    // Seven digits always fit in an int, at most 9,999,999, so only non-digit
                    // characters can make this fail.
                    int.Parse(explotacion.Substring(7, 7), System.Globalization.NumberStyles.None);
                }
                catch (Exception)
                {
                    MessageBox.Show("CÓDIGO NO NUMÉRICO: " + explotacion.Substring(7, 7), "FORMATO DE EXPLOTACIÓN", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
                // Pareja municipio - provincia
                if (!this.municipios.ContainsKey(explotacion.Substring(2, 5)))
                {
                    MessageBox.Show("NO SE ENCUENTRA LA PAREJA MUNICIPIO - PROVINCIA EN LA BASE DE DATOS: " + explotacion.Substring(2, 5), "FORMATO DE EXPLOTACIÓN", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }


            return true;
        } 

        #endregion
    }
}
