namespace ZALVOTRA
{
	/// <summary>
	/// Picks the log file of a line: log.log (Default), XML.log (XML) or Other.txt (NoSearch).
	/// </summary>
	public enum TraceType
	{
		Default,
		XML,
		NoSearch
	}
}
