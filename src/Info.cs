/*
 * Static helpers that decode text records. SplitRecord takes a record holding an index, a
 * timestamp and a 16-digit hex code, and hands the code to SplitRealTimeRecord, which splits its
 * 64 bits into fields. InvertCode reverses the bit order of such a code.
 */
using System;
using System.Windows.Forms;

namespace PELVOTO
{
	internal class Info
	{
		public static bool IsFullFramework()
		{
			// Every platform but Windows CE runs the desktop framework.
			return (System.Environment.OSVersion.Platform != System.PlatformID.WinCE);
		}

		public static bool SplitRecord(string record, ref UInt64 fullCode, ref int index, ref DateTime fecha,
										ref UInt64 ID, ref int pais, ref int bitAnimal, 
										ref int duplicados, ref int especie, ref int reservados)
		{
			// Record layout: characters 0-3 hold a decimal index, 4-15 a timestamp as
			// ddMMyyHHmmss, and 16-31 the hex code. The index parse and the final Substring are
			// outside any try, so a short or non-numeric record throws to the caller.
			index = int.Parse(record.Substring(0, 4));
			try
			{
				// The two-digit year gets "20" put in front before parsing with the invariant
				// culture.
				string sDate = record.Substring(4, 2) + "/" +
								record.Substring(6, 2) + "/20" +
								record.Substring(8, 2) + " " +
								record.Substring(10, 2) + ":" +
								record.Substring(12, 2) + ":" +
								record.Substring(14, 2);
				fecha = DateTime.ParseExact(sDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				// An invalid timestamp gives today's date at midnight instead of failing the whole
				// record.
				fecha = DateTime.Today;
			}

			return SplitRealTimeRecord(record.Substring(16, 16), ref fullCode,
										ref ID, ref pais, ref bitAnimal, ref duplicados, 
											ref especie, ref reservados);
		}

		/// <summary>
		/// Reads the 64-bit value from its lowest bit upward: 1 bit for bitAnimal, then 3 for
		/// duplicados, 5 for especie, 7 for reservados, 10 for pais and 38 for ID, 64 in all. Each
		/// field shifts left before taking the next low bit, so its bits come out reversed. If the
		/// low four bits are 0010, bitAnimal is 0 and duplicados goes 1, 2, 4, ending at 4.
		/// fullCode collects all 64 bits the same way, so it equals the value of InvertCode on the
		/// same text. On a parse failure it returns false and leaves every ref value unchanged.
		/// </summary>
		public static bool SplitRealTimeRecord(string record, ref UInt64 fullCode, ref UInt64 ID,
												ref int pais, ref int bitAnimal, ref int duplicados,
												ref int especie, ref int reservados)
		{
			try
			{
				UInt64 HexVal = UInt64.Parse(record, System.Globalization.NumberStyles.HexNumber);

				bitAnimal = (int)(HexVal & 1);
				fullCode = (HexVal & 1);
				HexVal >>= 1;   // A la derecha

				duplicados = 0;
				for (int i = 0; i < 3; i++)
				{
					duplicados <<= 1;
					duplicados |= (int)(HexVal & 1);

					fullCode <<= 1;
					fullCode |= (HexVal & 1);
					HexVal >>= 1;   // A la derecha
				}

				especie = 0;
				for (int i = 0; i < 5; i++)
				{
					especie <<= 1;
					especie |= (int)(HexVal & 1);

					fullCode <<= 1;
					fullCode |= (HexVal & 1);
					HexVal >>= 1;   // A la derecha
				}

				reservados = 0;
				for (int i = 0; i < 7; i++)
				{
					reservados <<= 1;
					reservados |= (int)(HexVal & 1);

					fullCode <<= 1;
					fullCode |= (HexVal & 1);
					HexVal >>= 1;   // A la derecha
				}

				pais = 0;
				for (int i = 0; i < 10; i++)
				{
					pais <<= 1;
					pais |= (int)(HexVal & 1);

					fullCode <<= 1;
					fullCode |= (HexVal & 1);
					HexVal >>= 1;   // A la derecha
				}

				ID = 0;
				for (int i = 0; i < 38; i++)
				{
					ID <<= 1;
					ID |= (HexVal & 1);

					fullCode <<= 1;
					fullCode |= (HexVal & 1);
					HexVal >>= 1;   // A la derecha
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reverses all 64 bits and prints the result as 16 lowercase hex digits with leading
		/// zeros, so "1" gives "8000000000000000". Text that is empty, not hex, or too large for 64
		/// bits fails to parse and gives an empty string.
		/// </summary>
		public static string InvertCode(string code)
		{
			try
			{
				UInt64 HexVal = UInt64.Parse(code, System.Globalization.NumberStyles.HexNumber);
				UInt64 revHex = 0;

				for (int i = 0; i < 64; i++)
				{
					revHex <<= 1;
					revHex |= (HexVal & 1);

					HexVal >>= 1;   // A la derecha
				}

				return revHex.ToString("x16");
			}
			catch (Exception)
			{
				return "";
			}
		}

	}

}
