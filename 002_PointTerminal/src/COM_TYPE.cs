/*
 * Selects the terminal link: serial line (1) or network (2).
 */
namespace PointTerminal
{
    enum COM_TYPE
    {
        RS232 = 1,
        IP = 2
    }
}
