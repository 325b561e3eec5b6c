/*
 * Holds the shape name shared by check artefacts and tickets.
 */
namespace Scout.Common14.Micros.Check
{
    public class Constants
    {
        public static string ShapeName = "micros-check";
    }
}
