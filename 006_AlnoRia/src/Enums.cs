/*
 * Declares two enumerations: one of language codes, one of page identifiers.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlnoRia
{
	enum Languages
	{
		UK, DK, SE, DE
	}

	enum Pages
	{
		Info, Config, Admin, ActiveTerminals
	}
}
