/*
 * Three display answer codes, 0 to 2; JA is the zero default.
 */
namespace PointTerminal
{
    enum DISPLAY_ANSWER
    {
        JA = 0,   
	    NEJ = 1,  
	    IKKEKLARENDNU = 2
    };
}
