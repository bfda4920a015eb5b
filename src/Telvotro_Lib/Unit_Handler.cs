/*
 * Converts millimetres to feet, at 304.8 mm a foot, so 609.6 gives 2.
 */
namespace Telvotro_Lib
{
    public static class Unit_Handler
    {
        public static double mm_to_foot(double mm)
        {
            return mm / 304.8;
        }
    }
}
