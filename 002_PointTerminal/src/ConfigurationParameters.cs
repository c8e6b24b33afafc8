namespace PointTerminal
{
    /// <summary>
    /// Settings of the PointTerminal library, set through PTUserControl.
    /// </summary>
    internal static class ConfigurationParameters
    {
        internal static uint PTDisplayWindowPositionTop;
        internal static uint PTDisplayWindowPositionLeft;
    }
}
