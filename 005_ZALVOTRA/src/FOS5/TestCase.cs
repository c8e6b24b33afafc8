/*
 * Holds a test case's kind and encoding, and runs a TestCases object on its own named thread.
 * CL_ThreadTestCase forwards cancel, text-input and yes/no results to that object only after
 * vStartTest has created the thread; before that, those calls do nothing.
 */
namespace ZALVOTRA.FOS5
{
	class CL_TestCaseBase
	{
		public Enums.E_Encoding m_eEncoding = Enums.E_Encoding.NONE;
		private Enums.E_TestCase eTestCase = Enums.E_TestCase.NONE;

		/// <summary>
		/// Constructor
		/// </summary>
		public CL_TestCaseBase(Enums.E_TestCase eInTestCase, Enums.E_Encoding eEncoding)
		{
			eTestCase = eInTestCase;
			m_eEncoding = eEncoding;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~CL_TestCaseBase()
		{
		}

		public Enums.E_TestCase eGetCase()
		{
			return eTestCase;
		}
	}

	class CL_ThreadTestCase
	{
		private TestCases TestCases = null;
		private System.Threading.Thread TestThread = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public CL_ThreadTestCase(ref TestCases InTestCases)
		{
			this.TestCases = InTestCases;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~CL_ThreadTestCase()
		{
		}

		/// <summary>
		/// Starts a new thread
		/// </summary>
		public void vStartTest()
		{
			// The thread runs TestCases.vRun, so the object it works on is the same one the
			// forwarding methods below call into.
			TestThread = new System.Threading.Thread(this.TestCases.vRun);
			TestThread.Name = "Test case";
			TestThread.Start();
		}

		/// <summary>
		/// Informes test case, that cancellation needs to be done
		/// </summary>
		public void vSendCancel()
		{
			if (TestThread != null)
			{
				this.TestCases.vSendCancel();
			}
		}

		/// <summary>
		/// Abort thread 
		/// </summary>
		public void vAbortTest()
		{
			if (TestThread != null)
			{
				this.TestThread.Abort();
                // Abort only requests termination, so this polls every 100 ms until the thread has
                // ended, blocking the caller meanwhile.
                while(TestThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(100);
                }
			}
		}

		public void vSendTextInputResult(string strAuthCode)
		{
			if (TestThread != null)
			{
				this.TestCases.vSendTextInputResult(strAuthCode);
			}
		}

		public void vSendYesNoSelectionResult(bool bApproved)
		{
			if (TestThread != null)
			{
				this.TestCases.vSendYesNoSelectionResult(bApproved);
			}
		}

	}
}
