/*
 * Holds one queued log line, its POS ID and the trace type that chooses its file.
 */
namespace ZALVOTRA
{
	class LogElement
	{
		public string Text = null;
		public string PosID = null;
		public TraceType Trace = TraceType.Default;

		public LogElement(string text, string posID, TraceType trace)
		{
			Text = text;
			PosID = posID;
			Trace = trace;
		}
	}
}
