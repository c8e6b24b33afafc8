using System;

namespace ZALVOTRA.FOS5
{
	/// <summary>
	/// This EventArgs used from the Transaction class ot indicate that a
	/// transaction has finished. It can be determined with the boolean
	/// member TransRes whether the transaction has been successful.
	/// </summary>
	internal class TransResult : EventArgs
	{		
		// Stores if the transaction has been succesful.
		public bool TransRes;
				
		/// <summary>
		/// TransRes true means the transaction succeeded, and it is set only here.
		/// </summary>
		public TransResult(bool transRes)
		{
			this.TransRes = transRes;
		}
	}
}
