using System;

namespace AlnoRia
{
	public static class ParseHelper
	{
		public static bool DebugMode;
		public static string ReadPropertyValue(string name, string inputXML)
		{
			if (inputXML.IndexOf(name, StringComparison.OrdinalIgnoreCase) != -1)
			{
				// Skips the matched name plus two characters, so for name="x" the value begins
				// right after the opening quote; the name is matched case-insensitively.
				int start = inputXML.IndexOf(name, StringComparison.OrdinalIgnoreCase) + name.Length + 2;
				int end = start > inputXML.Length ? -1 : inputXML.IndexOf("\"", start, StringComparison.OrdinalIgnoreCase);
				return end == -1 
					? string.Empty 
					: inputXML.Substring(start, end - start);
			}
			return string.Empty;
		}

		public static string ReadXMLValue(string name, string inputXML)
		{
			if (inputXML.Contains(name))
			{
				try
				{
					// Searches the exact tag, while the Contains check above matches the bare
					// name; a missing tag or closing tag yields empty text.
					int start = inputXML.IndexOf("<" + name + ">");
					if (start == -1)
						return string.Empty;
					start += name.Length + 2;
					int end = inputXML.IndexOf("</" + name + ">", start);
					return inputXML.Substring(start, end - start);
				}
				catch (Exception)
				{
				}
			}
			return string.Empty;
		}
	}
}
