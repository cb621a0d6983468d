/*
 * Keeps two process names in static properties that any code can read or set.
 */
namespace Com.Dalvedex.Windows.Common
{
    public class WindowsSettings
    {
        public static string KXProcessName { get; set; }

        public static string CallNumProcessName { get; set; }
    }
}
