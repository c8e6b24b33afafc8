using System.Windows;

namespace AlnoRia
{
    /// <summary>
    /// Holds no state and has only an empty constructor.
    /// </summary>
    internal class CommandHelper
    {
        public CommandHelper()
        {
        }
    }
}
