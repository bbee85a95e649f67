/*
 * Holds ReservationStatusID numbers for comparisons against database values.
 */
namespace DatabaseHandlers
{
    public static class Globals
    {
        /// <summary>
        /// ReservationStatusID values.
        /// </summary>
        public enum eReservationStatus
        {
            Out = 3
        }
    }
}
