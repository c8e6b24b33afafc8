/*
 * Get and set pair at 132 and 133, above FLX_ADMIN_FUNCTION's highest code, 128.
 */
namespace PointTerminal
{
    public enum FLX_ECREXTCMD
    {
        ADMIN_SET_ECR_EXTENDED_FUNCTIONS = 132,
        ADMIN_GET_ECR_EXTENDED_FUNCTIONS = 133
    }
}
