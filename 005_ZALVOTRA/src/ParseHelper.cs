using System;
using System.Text.RegularExpressions;

namespace ZALVOTRA
{
	/// <summary>
	/// Lightweight string-based readers for attribute and element values in incoming XML.
	/// </summary>
	public static class ParseHelper
	{
		public static bool DebugMode = true;

		/// <summary>
		/// Attribute names match case-insensitively, as a whole name after white space and followed
		/// by '="'; the value starts after them. pos1 cannot be -1 here, so only a missing closing
		/// quote returns empty.
		/// </summary>
		public static string ReadPropertyValue(string attributeName, string inputXML)
		{
			Match name = Regex.Match(inputXML, @"\s" + Regex.Escape(attributeName) + "=\"", RegexOptions.IgnoreCase);
			if(name.Success)
			{
				int pos1 = name.Index + name.Length;
				int pos2 = inputXML.IndexOf("\"", pos1, StringComparison.OrdinalIgnoreCase);
				if(pos1 == -1 || pos2 == -1)
				{
					return "";
				}
				else
				{
					return inputXML.Substring(pos1, pos2 - pos1);
				}
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Element names match case-sensitively, as the tag without attributes; a missing closing tag
		/// makes Substring throw, which returns an empty string.
		/// </summary>
		public static string ReadXMLValue(string elementName, string inputXML)
		{
			if(inputXML.Contains("<" + elementName + ">"))
			{
				try
				{
					int pos1 = inputXML.IndexOf("<" + elementName + ">") + elementName.Length + 2;
					int pos2 = inputXML.IndexOf("</" + elementName + ">", pos1);
					return inputXML.Substring(pos1, pos2 - pos1);
				}
				catch(Exception)
				{
					return "";
				}
			}
			else
			{
				return "";
			}
		}
	}
}
