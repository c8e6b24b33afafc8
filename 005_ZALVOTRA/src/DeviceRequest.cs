/*
 * Builds the XML DeviceRequest strings for a POS device: display lines, receipt printing,
 * confirmation prompts, card data confirmation and an admin menu. Each builder writes the same
 * header from the public fields, so callers set PosID, RequestID, SequenceID and the fields for
 * that request type first. Unset string fields are null and concatenate as empty text. The menu
 * builder reads AdminFunctions.xml under StaticPath on every call and filters its entries with
 * readPropertyValue.
 */
using System;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;

namespace ZALVOTRA
{
	class DeviceRequest
	{
		public string RequestType;
		public string PosID;
		public string RequestID;
		public string SequenceID;
		public string OutDeviceTarget = "";

		//PrintRequest
		public string ImmediatePrint = EnumeratedValues.False;
		public string Complete = EnumeratedValues.True;

		//DisplayRequest
		public string Erase = "";
		public string TimeOut = "";
		public string TextCode = "";

		//GetCardResponse
		public string CardCircuit;
		public string CardNumber;
		public string LocalCard;
		public string AdditionalCardInfo;
		public string CardTrack1;
		public string CardTrack2;
		public string CardTrack3;

		public string DisplayMessage;
		public string Receipt;
		
		public string Message;
		public int Line;
		public int Status;

		public DeviceRequest(string requestType)
		{
			this.RequestType = requestType;
		}

		public string BuildXMLRequestDisplay(string transID)
		{
			string output = EnumeratedValues.XMLStart;

			output += "<DeviceRequest RequestType=\"" + RequestType + "\" PosID=\"" + PosID + "\" RequestID=\"" + RequestID + "\" SequenceID=\"" + SequenceID + "\" TransactionID=\"" + transID + "\">";
			output += "<Output OutDeviceTarget=\"" + OutDeviceTarget + "\">";
			// Line is an int, so an unset line is written as 0; Erase, TimeOut and TextCode are
			// written as given, and only the message text is escaped.
			output += "<TextLine Erase=\"" + Erase + "\" TimeOut=\"" + TimeOut + "\" TextCode=\"" + TextCode + "\" Line=\"" + Line + "\">" + SecurityElement.Escape(DisplayMessage) + "</TextLine>";
			output += "</Output>";
			output += "</DeviceRequest>";

			return output;
		}

		public string BuildXMLRequestPrint(string transID)
		{
			string output = EnumeratedValues.XMLStart;

			output += "<DeviceRequest RequestType=\"" + RequestType + "\" PosID=\"" + PosID + "\" RequestID=\"" + RequestID + "\" SequenceID=\"" + SequenceID + "\" TransactionID=\"" + transID + "\">";
			// ImmediatePrint and Complete default to the strings "False" and "True" unless the
			// caller changes them.
			output += "<Output OutDeviceTarget=\"" + OutDeviceTarget + "\" ImmediatePrint=\"" + ImmediatePrint + "\" Complete=\"" + Complete + "\">";

			//trim
			while(Receipt.StartsWith("\n"))
			{
				// Receipt must be non-null, since StartsWith on null throws. The trimming rewrites
				// the field itself, so later calls see the trimmed text.
				Receipt = Receipt.Substring(1);
			}
			while(Receipt.EndsWith("\n"))
			{
				Receipt = Receipt.Substring(0, Receipt.Length-1);
			}

			//build receipt
			string[] receiptLines = Receipt.Split('\n');
			// Example: "\n\nTOTAL 5\n\nThanks\n" is trimmed to "TOTAL 5\n\nThanks" and gives three
			// TextLines, the middle one empty. Only "\n" is handled, so CRLF text keeps "\r" at
			// each line end, and an empty receipt still yields one empty TextLine.
			for(int i = 0; i < receiptLines.Length; i++)
			{
				output += "<TextLine>" + SecurityElement.Escape(receiptLines[i]) + "</TextLine>";
			}

			output += "</Output>";
			output += "</DeviceRequest>";

			return output;
		}

		public string BuildXMLRequestGetConfirmation()
		{
			string output = EnumeratedValues.XMLStart;

			// Unlike the display and print builders, this header has no TransactionID attribute.
			output += "<DeviceRequest RequestType=\"" + RequestType + "\" PosID=\"" + PosID + "\" RequestID=\"" + RequestID + "\" SequenceID=\"" + SequenceID + "\">";
			output += "<Output OutDeviceTarget=\"" + OutDeviceTarget + "\">";
			output += "<TextLine>" + SecurityElement.Escape(Message) + "</TextLine>";

			output += "</Output>";
			output += "</DeviceRequest>";

			return output;
		}

		public string BuildXMLRequestGetCardConfirmation()
		{
			string output = EnumeratedValues.XMLStart;

			// There is no OutDeviceTarget here, and the card values are inserted without escaping,
			// so they must already be valid XML text.
			output += "<DeviceRequest RequestType=\"" + RequestType + "\" PosID=\"" + PosID + "\" RequestID=\"" + RequestID + "\" SequenceID=\"" + SequenceID + "\">";
			output += "<Output>";
			output += "<CardCircuit>" + CardCircuit + "</CardCircuit>";
			output += "<CardNumber>" + CardNumber + "</CardNumber>";
			output += "<LocalCard>" + LocalCard + "</LocalCard>";
			output += "<AdditionalCardInfo>" + AdditionalCardInfo + "</AdditionalCardInfo>";
			output += "<CardTrack1>" + CardTrack1 + "</CardTrack1>";
			output += "<CardTrack2>" + CardTrack2 + "</CardTrack2>";
			output += "<CardTrack3>" + CardTrack3 + "</CardTrack3>";
			output += "</Output>";
			output += "</DeviceRequest>";

			return output;
		}

		public string BuildXMLRequestGetMenu(string Language, string PosID)
		{
			Logger.DoLog(Language, PosID);
			// Line breaks and tabs vanish when the lines are joined. readPropertyValue searches
			// plain text, so attributes need no separating white space. A missing file throws
			// here, outside the per-entry try.
			string fileText = String.Join("", System.IO.File.ReadAllLines(EnumeratedValues.StaticPath + "AdminFunctions.xml")).Replace("\t", "");
			
			// 16 is the length of "<AdminFunctions>", so the slice is the text between the opening
			// and closing tags. If either tag is missing, Substring throws outside the try.
			String functionsText = fileText.Substring(fileText.IndexOf("<AdminFunctions>") + 16, fileText.IndexOf("</AdminFunctions>") - fileText.IndexOf("<AdminFunctions>") - 16);

			// Each piece ends where a self-closing entry ended. The text after the last "/>" is
			// also a piece, but its MenuActive reads as empty, so it is never listed.
			string[] entries = Regex.Split(functionsText, "/>");

			string output = EnumeratedValues.XMLStart;

			// PosID here is the method parameter, which hides the field of the same name, so the
			// header carries the caller's value and not this.PosID.
			output += "<DeviceRequest RequestType=\"" + RequestType + "\" PosID=\"" + PosID + "\" RequestID=\"" + RequestID + "\" SequenceID=\"" + SequenceID + "\">";
			output += "<Output OutDeviceTarget=\"" + OutDeviceTarget + "\">";
			output += "<MenuHeader>Select admin function</MenuHeader>";
			for (int i = 0; i < entries.Length; i++)
			{
				try
				{
					// Country must equal Language exactly, case included, and MenuActive must be
					// exactly "1". A non-numeric FctId, or an attribute without a closing quote,
					// throws into the empty catch, and that entry is skipped without being logged.
					if (readPropertyValue("Country", entries[i]).Equals(Language) && readPropertyValue("MenuActive", entries[i]).Equals("1"))
					{
						int fctID = Convert.ToInt32(readPropertyValue("FctId", entries[i]));
						string description = readPropertyValue("Description", entries[i]);
						string menuTitle = readPropertyValue("MenuTitle", entries[i]);

						// Description and MenuTitle are copied from the file unescaped, so
						// entities written in the file pass through as they are.
						output += "<TextLine Command=\"" + fctID + "\" Description=\"" + description + "\">" + menuTitle + "</TextLine>";
					}
					Logger.DoLog(entries[i], PosID);
				}
				catch (Exception)
				{
				}
			}
			output += "</Output>";
			output += "</DeviceRequest>";

			return output;
		}

		/// <summary>
		/// Finds the first plain-text, case-sensitive occurrence of the name and skips two more
		/// characters for the =" that must follow. Example: in FctId="12" Country="DE", asking for
		/// Country returns DE. A name that is present but has no closing quote makes Substring
		/// throw. Unlike ParseHelper.ReadPropertyValue, it needs no white space before the name.
		/// </summary>
		public static string readPropertyValue(string name, string inputXML)
		{
			if(inputXML.Contains(name))
			{
				int pos1 = inputXML.IndexOf(name) + name.Length + 2;
				int pos2 = inputXML.IndexOf("\"", pos1);
				return inputXML.Substring(pos1, pos2-pos1);
			}
			else
			{
				return "";
			}
		}
	}
}
