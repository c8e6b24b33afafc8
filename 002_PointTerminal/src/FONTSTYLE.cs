/*
 * Four font styles, numbered 0 to 3 in declared order.
 */
namespace PointTerminal
{
    enum FONTSTYLE
    {
        NORMAL = 0,	
        KURSIV,
        FED,
        FEDKURSIV
    }
}
