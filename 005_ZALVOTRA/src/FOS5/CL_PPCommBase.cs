/*
 * Abstract base for a text message connection: subclasses open, close, send and receive, while the
 * encoding and abort flag live here.
 */
namespace ZALVOTRA.FOS5
{
	abstract class CL_PPCommBase
	{
		protected Enums.E_Encoding m_eEncoding = Enums.E_Encoding.NONE;
        protected bool bAborting = false;

		public CL_PPCommBase(Enums.E_Encoding eEncoding)
		{
			m_eEncoding = eEncoding;
		}
		~CL_PPCommBase()
		{
		}

		public abstract Enums.E_PPCommType eGetCommType();
		public abstract bool blOpenConnection();
		public abstract void vCloseConnection();
        public abstract bool blSendMessage(ref string strInMsg);
        public abstract int iRecvMessage(out string strOutMsg, int iTimeoutSec);
        public void vAbort()
        {
            // Only sets the flag; nothing here reads it, so stopping depends on subclasses
            // checking it.
            bAborting = true;
        }
	}
}
