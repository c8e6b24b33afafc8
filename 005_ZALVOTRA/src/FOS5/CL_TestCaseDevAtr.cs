/*
 * Extends the test-case base with two device settings that are parsed once in the constructor and
 * exposed through read-only getters.
 */
using System;

namespace ZALVOTRA.FOS5
{
	/* ************* ZALVOTRA.FOS5.CL_TestCaseDevAtr *************/
	internal class CL_TestCaseDevAtr : CL_TestCaseBase
	{
		public enum E_RecvBuffSize {
			NONE = 0,
			RBS_40,
			RBS_255,
			RBS_1024
		}

		private int            iPrintLineLen  = 0;
        private E_RecvBuffSize eRecvBuffSize  = E_RecvBuffSize.NONE;

        /* Constructor */
		public CL_TestCaseDevAtr ( Enums.E_TestCase eInTestCase, Enums.E_Encoding eEncoding
								 , string strInPrintLineLen
								 , string strInRecvBuffSize
								 ) : base ( eInTestCase, eEncoding ) {

			// Int32.Parse throws on null or non-numeric text, so a bad print length fails
			// construction.
			iPrintLineLen = Int32.Parse ( strInPrintLineLen );
			// Only an exact match counts: "255" and "1024" select their sizes. Any other text,
			// including "40", empty or null, falls back to RBS_40, so NONE is never kept.
			if ( strInRecvBuffSize == "255" ) {
				eRecvBuffSize = E_RecvBuffSize.RBS_255;
			}
			else if ( strInRecvBuffSize == "1024" ) {
				eRecvBuffSize = E_RecvBuffSize.RBS_1024;
			}
			else {
				eRecvBuffSize = E_RecvBuffSize.RBS_40;
			}
		}

		/* Destructor */
		~CL_TestCaseDevAtr () {
		}

		/* ************* Public methods *************/

		/* Get Print Line Length */
		public int iGetPrintLineLen () {
			return this.iPrintLineLen;
		}

		/* Get Receive Buffer Size */
		public E_RecvBuffSize eGetRecvBuffSize () {
			return this.eRecvBuffSize;
		}
	}
}
