namespace ZALVOTRA
{
	/// <summary>
	/// How a terminal is driven: through the vendor driver flxdrv.dll (PSAM) or the FOS5 protocol.
	/// The names are written into the Diagnosis reply.
	/// </summary>
	public enum INTEGRATIONTYPE
	{
		PSAM,
		FOS5
	}
}
