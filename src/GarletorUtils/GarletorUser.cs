namespace GarletorUtils
{
    /// <summary>
    /// A user of the hotel program.
    /// </summary>
    public class GarletorUser
    {
        public int UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class Client
    {
        /// <summary>
        /// ReservationStatusID values.
        /// </summary>
        public enum ResStatuses
        {
            NONREF = 7
        }
    }
}
