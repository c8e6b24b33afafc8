using System;
using System.Text;
using ZALVOTRA.FOS5;

namespace ZALVOTRA
{
	/// <summary>
	/// Conversions between message strings and bytes for the FOS5 protocol.
	/// </summary>
	static class Utils
	{
		/// <summary>
		/// ISO_R646 is 7-bit ASCII; NONE passes each character as one byte (ISO-8859-1).
		/// </summary>
		static Encoding GetEncoding(Enums.E_Encoding eEncoding)
		{
			switch(eEncoding)
			{
				case Enums.E_Encoding.ISO_8859_15: return Encoding.GetEncoding("ISO-8859-15");
				case Enums.E_Encoding.ISO_R646: return Encoding.ASCII;
				case Enums.E_Encoding.UTF_8: return new UTF8Encoding(false);
				default: return Encoding.GetEncoding("ISO-8859-1");
			}
		}

		public static byte[] Str2Bytes(string strIn, Enums.E_Encoding eEncoding)
		{
			return GetEncoding(eEncoding).GetBytes(strIn);
		}

		public static string Bytes2Str(byte[] btIn, int iOffset, int iLen, Enums.E_Encoding eEncoding)
		{
			return GetEncoding(eEncoding).GetString(btIn, iOffset, iLen);
		}

		/// <summary>
		/// Two hex digits a byte, no separators; upper case when blUpperCase.
		/// </summary>
		public static string hex2str(byte[] btIn, bool blUpperCase)
		{
			StringBuilder sb = new StringBuilder(btIn.Length * 2);
			foreach(byte b in btIn)
			{
				sb.Append(b.ToString(blUpperCase ? "X2" : "x2"));
			}
			return sb.ToString();
		}
	}
}
