/*
 * Three terminal kinds numbered 0 to 2; PSAM is the zero default.
 */
namespace PointTerminal
{
    enum TERMINALTYPE
    {
        PSAM,
        FOS5,
        SIRIUS
    }
}
