using System;

namespace ZALVOTRA.FOS5
{
	/* ************* ZALVOTRA.FOS5.CL_TestCaseVoid *************/
	internal class CL_TestCaseVoid : CL_TestCaseBase
	{
		private string strDateTime = null;
        private string strRefNr = null;
	
        /* Constructor */
		public CL_TestCaseVoid ( Enums.E_TestCase eInTestCase, Enums.E_Encoding eEncoding, string strInDateTime, string strInRefNr ) : base ( eInTestCase, eEncoding )
        {
			this.strDateTime	= strInDateTime;
			this.strRefNr		= strInRefNr;
		}

		/* Destructor */
		~CL_TestCaseVoid()
        {
		}

		/* ************* Public methods *************/

		/* Get Date and Time to Void */
		public string strGetDateTime () {
			return this.strDateTime;
		}

		/* Get Reference Number to Void */
		public string strGetRefNr () {
			return this.strRefNr;
		}
	}
}
