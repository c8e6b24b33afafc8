/*
 * Holds one admin menu entry as settable properties filled by the constructor.
 * DeviceRequest.BuildXMLRequestGetMenu reads the same attributes from AdminFunctions.xml as plain
 * strings instead of through this type.
 */
using System;

namespace ZALVOTRA
{
	class AdminFunction
	{
		public AdminFunction(string elemT, string desc, string menuT, int fctID, bool active,string country)
		{
			this.ElementType = elemT;
			this.Description = desc;
			this.MenuTitle = menuT;
			this.FunctionID = fctID;
			this.MenuActive = active;
			this.Country = country;
		}
		#region get/set
		public string ElementType { get; set; }
		public string Description { get; set; }
		public string MenuTitle { get; set; }
		public Int32 FunctionID { get; set; }
		public bool MenuActive { get; set; }
		public string Country { get; set; }
		#endregion
	}
}
