/*
 * Maps numeric country codes to names read at construction from countriesA2.xml in the given
 * folder. If that file cannot be read or parsed the map is null, and lookups return "" or -1.
 * CreateFile builds such a map from a fixed-width paises.txt in the current folder and writes it
 * to countriesA3.xml.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace PELVOTO
{
    class ISOCountryDictionary
    {
        SerializableDictionary<int, string> paises;
        public ISOCountryDictionary(string appPath)
        {
            System.IO.StreamReader reader = null;
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(SerializableDictionary<int, string>));
                // The path is joined with a backslash, so appPath must not end in one.
                reader = new System.IO.StreamReader(appPath + "\\countriesA2.xml");
                paises = (SerializableDictionary<int, string>)deserializer.Deserialize(reader);
                reader.Close();
            }
            catch (Exception)
            {
                paises = null;
                if (reader != null)
                    reader.Close();
            }
        }

        public string GetCountry(int id)
        {
            string country;
            if (paises != null && paises.TryGetValue(id, out country))
            {
                return country;
            }
            return "";
        }

        /// <summary>
        /// Finds a code by name with a case-sensitive exact match. ContainsValue and the loop each
        /// scan every entry. If two codes share a name, the first one met while enumerating is
        /// returned.
        /// </summary>
        public int GetID(string country)
        {
            if (paises != null && paises.ContainsValue(country))
            {
                foreach (KeyValuePair<int, string> pais in paises)
                {
                    if (pais.Value == country)
                        return pais.Key;
                }
            }
            return -1;
        }

        private void CreateFile()
        {
            try
            {
                paises = new SerializableDictionary<int, string>();
                System.IO.StreamReader srFile = new System.IO.StreamReader("paises.txt");
                
                while (!srFile.EndOfStream)
                {
                    // A name is taken from characters 56 to 63 and a code from 64 to 66, both
                    // trimmed. Lines that are too short, codes that are not numbers and repeated
                    // codes throw inside the inner try and are skipped, so the first entry for a
                    // code wins.
                    string pais = srFile.ReadLine();
                    try
                    {
                        paises.Add(int.Parse(pais.Substring(64, 3).Trim()), pais.Substring(56, 8).Trim());
                    }
                    catch (Exception)
                    { 
                        
                    }
                }
                srFile.Close();

               
                XmlSerializer serializer = new XmlSerializer(paises.GetType());
                // The file is written in ASCII, so any other characters in names are not kept.
                System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter("countriesA3.xml", Encoding.ASCII);
                serializer.Serialize(writer, paises);
                writer.Close();
            }
            catch (Exception)
            {
            }
        }

    }
}
