/*
 * Holds one admin-function entry as CommandHelper.ReadAdminFunctions reads it from an
 * AdminFunctions.xml for a single language.
 */
using System.ComponentModel;

namespace AlnoRia
{
    /// <summary>
    /// Stands for Context Menu Entry
    /// </summary>
    internal class AdminFunction
    {
        /// <summary>
        /// The element name, which is the text between the opening '&lt;' and the first space.
        /// </summary>
        public string ElementType
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        public string MenuTitle
        {
            get;
            set;
        }
        /// <summary>
        /// The FctId attribute, which RunAdminFunction sends as AdminCommand.
        /// </summary>
        public int FunctionID
        {
            get;
            set;
        }
        public bool MenuActive
        {
            get;
            set;
        }
        public string Country
        {
            get;
            set;
        }
        /// <summary>
        /// The entry's index among all split pieces of the file, skipped ones included, so IDs can
        /// have gaps.
        /// </summary>
        public int ID
        {
            get;
            set;
        }
        public AdminFunction(string elemT, string desc, string menuT,
            int fctID, bool active, string country, int id)
        {
            ElementType = elemT;
            Description = desc;
            MenuTitle = menuT;
            FunctionID = fctID;
            MenuActive = active;
            Country = country;
            ID = id;
        }
    }
}
