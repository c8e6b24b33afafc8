/*
 * Extends the test-case base with transaction inputs: a type, an offline flag and three amounts
 * parsed from text once in the constructor. Each is read back through its own getter with no
 * further checks.
 */
using System;

namespace ZALVOTRA.FOS5
{
	/* ************* ZALVOTRA.FOS5.CL_TestCaseTrans *************/
	internal class CL_TestCaseTrans : CL_TestCaseBase
	{
		private Enums.E_TransType eTransType     = Enums.E_TransType.NONE;
        private bool              bForceOffline  = false;
		private long              lTrnAmount     = 0;
        private long              lVATAmount     = 0;
		private long              lCbkAmount     = 0;

        /* Constructor */
		public CL_TestCaseTrans ( Enums.E_TestCase eInTestCase, Enums.E_Encoding eEncoding
								, Enums.E_TransType eInTransType, bool bInForceOffline
								, string strTrnAmount, string strVATAmount
								, string strCbkAmount
								) : base ( eInTestCase, eEncoding ) {
            
			this.eTransType      = eInTransType;
			this.bForceOffline   = bInForceOffline;
			// Int64.Parse throws on null, non-numeric or out-of-range text, so construction fails
			// rather than storing a default. The number is stored as given, with no scaling, sign
			// or range check.
			this.lTrnAmount      = Int64.Parse ( strTrnAmount );
			this.lVATAmount      = Int64.Parse ( strVATAmount );
			this.lCbkAmount      = Int64.Parse ( strCbkAmount );
		}

		/* Destructor */
		~CL_TestCaseTrans () {
		}

		/* ************* Public methods *************/

		/* Get Transaction Type */
		public Enums.E_TransType eGetTransType () {
			return this.eTransType;
		}

		/* Is Transaction forced Offline */
		public bool bIsForcedOffline () {
			return this.bForceOffline;
		}

		/* Get Transaction Amount */
		public long lGetTrnAmount () {
			return this.lTrnAmount;
		}

		/* Get VAT Amount */
		public long lGetVATAmount () {
			return this.lVATAmount;
		}

		/* Get Cashback Amount */
		public long lGetCbkAmount () {
			return this.lCbkAmount;
		}
	}
}
