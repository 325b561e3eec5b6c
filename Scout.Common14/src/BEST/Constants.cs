/*
 * Holds the name string for the BEST integration.
 */
namespace Scout.Common14.BEST
{
    public class Constants
    {
        public Constants()
        {
        }

        public static string Name = "BEST";

    }
}
