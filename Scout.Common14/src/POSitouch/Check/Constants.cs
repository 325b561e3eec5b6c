/*
 * Holds the shape name that the check artefact and ticket wrappers pass to their bases.
 */
using System.Security.Cryptography;

namespace Scout.Common14.POSitouch.Check
{
    public class Constants
    {
        public Constants()
        {
        }

        public static string ShapeName = "positouch-check";
    }
}
