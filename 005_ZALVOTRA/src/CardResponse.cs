/*
 * Accumulates the result of one card request and turns it into a CardResponse XML string. The
 * first field group echoes the request and its amounts, the second holds what the terminal
 * returned, and the *InCardResponse flags decide which optional attributes and elements
 * BuildXMLResponse writes. A new object starts with OverallResult Success. After clearData it
 * reports Failure until a result is set.
 */
using System;
using System.Security;

namespace ZALVOTRA
{
	class CardResponse
	{
		public string RequestType = "";
		public string PosID = "";
		public UInt32 RequestID = 0;
		public UInt32 BatchNo = 0;
		public string ForcedCVM = "";
		public string ForcedCapability = "";
		public uint VatAmount = 0;
		public uint TransactionAmount = 0;
		public uint CashbackAmount = 0;
		public uint GratuityAmount = 0;
		public uint FeeAmount = 0;
		public string TransactionCurrency = "";
		public bool Keyentered = false;
		public string Barcode = "";

		public string OverallResult = "";
		public UInt32 SubCode = 0;
		public string SubCodeMessage = "";
		public string Asw1Asw2 = "";
		public string TerminalNumber = "";
		public string RefNo = "";
		public string PSAMID = "";
		public string Merchant = "";
		public string AcquirerID = "";
		public string CardPAN = "";
		public string CardCircuit = "";
		public string Stan = "";
		public string TokenData = "";
		public string ApprovalCode = "";
		public string TCC = "";
		public string TransactionID = "";
		public string EReciptToken = "";


		#region Optional fields

		//optional fields
		public bool SubCodeInCardResponse = false;
		public bool Asw1Asw2InCardResponse = false;
		public bool TerminalIDInCardResponse = false;
		public bool PSAMInCardResponse = false;
		public bool MerchantInCardResponse = false;
		public bool VatAmountInCardResponse = false;
		public bool CashBackAmountInCardResponse = false;
		public bool AcquirerIDInCardResponse = false;
		public bool CardCircuitInCardResponse = false;
		public bool ApprovalCodeInCardResponse = false;
		public bool TCCInCardResponse = false;
		public bool EReciptTokenInCardResponse = false;
		public bool FeeAmountInCardResponse = false;
		public bool StanInCardResponse = false;
		public bool TokenDataInCardResponse = false;
		#endregion

		public CardResponse()
		{
			OverallResult = EnumeratedValues.Success;
			SubCode = 0;
			Asw1Asw2 = "";
		}

		/// <summary>
		/// The terminal's text values are XML-escaped, so quotes, ampersands and angle brackets
		/// reach the POS as text; the request's own fields go back as they came, already XML text.
		/// </summary>
		public string BuildXMLResponse()
		{
			string output = EnumeratedValues.XMLStart;
			// The header attributes and SubCodeMessage are always written, even when empty; only
			// SubCode and Asw1Asw2 depend on their flags.
			output += "<CardResponse RequestType=\"" + RequestType + "\" PosID=\"" + PosID + "\" RequestID=\"" + RequestID + "\"";
			output += " TransactionID=\"" + TransactionID + "\"";
			output += " OverallResult=\"" + OverallResult + "\"";
			if (SubCodeInCardResponse)
				output += " SubCode=\"" + SubCode + "\"";

			output += " SubCodeMessage=\"" + SecurityElement.Escape(SubCodeMessage) + "\"";

			if (Asw1Asw2InCardResponse)
				output += " Asw1Asw2=\"" + Asw1Asw2 + "\"";

			output += ">";

			output += "<ResponseDetails>";

			if (TerminalIDInCardResponse)
				output += "<TerminalID>" + SecurityElement.Escape(TerminalNumber.PadLeft(8, ' ')) + "</TerminalID>";

			// RefNo, TotalAmount, TransactionAmount, TransactionCurrency and CardPAN always
			// appear; every other detail element depends on its flag.
			output += "<RefNo>" + RefNo + "</RefNo>";

			if (PSAMInCardResponse)
				output += "<PSAM>" + SecurityElement.Escape(PSAMID) + "</PSAM>";

			if (MerchantInCardResponse)
				output += "<Merchant>" + SecurityElement.Escape(Merchant) + "</Merchant>";

			// GratuityAmount reaches the POS only through this total, never as its own element.
			// Example: transaction 1000, VAT 200, cashback 0, gratuity 50 and fee 25 give a
			// TotalAmount of 1275.
			uint TotalAmount = TransactionAmount + VatAmount + CashbackAmount + GratuityAmount + FeeAmount;

			output += "<TotalAmount>" + TotalAmount + "</TotalAmount>";
			output += "<TransactionAmount>" + TransactionAmount + "</TransactionAmount>";
			output += "<TransactionCurrency>" + TransactionCurrency + "</TransactionCurrency>";

			if (FeeAmountInCardResponse)
				output += "<FeeAmount>" + FeeAmount + "</FeeAmount>";
			if (VatAmountInCardResponse)
				output += "<VatAmount>" + VatAmount + "</VatAmount>";
			if (CashBackAmountInCardResponse)
				output += "<CashbackAmount>" + CashbackAmount + "</CashbackAmount>";

			if (AcquirerIDInCardResponse)
				output += "<AcquirerID>" + SecurityElement.Escape(AcquirerID) + "</AcquirerID>";

			output += "<CardPAN>" + SecurityElement.Escape(CardPAN) + "</CardPAN>";

			if (CardCircuitInCardResponse)
				output += "<CardCircuit>" + SecurityElement.Escape(CardCircuit) + "</CardCircuit>";
			if (ApprovalCodeInCardResponse)
				output += "<ApprovalCode>" + ApprovalCode + "</ApprovalCode>";
			if (TCCInCardResponse)
				output += "<TCC>" + SecurityElement.Escape(TCC) + "</TCC>";
			if (EReciptTokenInCardResponse)
				output += "<EReciptToken>" + SecurityElement.Escape(EReciptToken) + "</EReciptToken>";
			if (StanInCardResponse)
				output += "<Stan>" + Stan + "</Stan>";
			if (TokenDataInCardResponse)
				output += "<TokenData>" + TokenData + "</TokenData>";

			output += "</ResponseDetails>";

			output += "</CardResponse>";

			return output;
		}
		/// <summary>
		/// BatchNo, TerminalNumber, Merchant and every *InCardResponse flag are not reset here.
		/// Optional elements chosen for one transaction are still written for the next one unless
		/// the caller clears those flags.
		/// </summary>
		public void clearData()
		{
			RequestType = "";
			PosID = "";
			RequestID = 0;
			ForcedCVM = "";
			ForcedCapability = "";
			VatAmount = 0;
			TransactionAmount = 0;
			CashbackAmount = 0;
			GratuityAmount = 0;
			FeeAmount = 0;
			TransactionCurrency = "";
			Keyentered = false;
			Barcode = "";

			OverallResult = EnumeratedValues.Failure;
			SubCode = 0;
			SubCodeMessage = "";
			Asw1Asw2 = "";
			RefNo = "";
			PSAMID = "";
			AcquirerID = "";
			CardPAN = "";
			CardCircuit = "";
			Stan = "";
			TokenData = "";
			ApprovalCode = "";
			TCC = "";
			TransactionID = "";
			EReciptToken = "";
		}
	}
}
