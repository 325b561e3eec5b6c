/*
 * Supplies the shape name carried by BEST invoice artefacts and tickets.
 */
namespace Scout.Common14.BEST.Invoice
{
    public class Constants
    {
        public Constants()
        {
        }

        public static string ShapeName = "best-invoice";
    }
}
