namespace GarletorUtils
{
    // Values of the database's type and status columns, each declared where the reports name it.

    public class GarletorProductTypes
    {
        /// <summary>
        /// ProductTypeType values.
        /// </summary>
        public enum ProductTypeTypes
        {
            Rental = 8
        }
    }

    public class GarletorReservationTypes
    {
        /// <summary>
        /// ReservationTypeID values.
        /// </summary>
        public enum ReservationTypes
        {
            Comp = 3
        }
    }

    public class SdAccounts
    {
        /// <summary>
        /// AccountTypeID values.
        /// </summary>
        public enum AccountTypes
        {
            Agent = 2,
            Contact = 3
        }
    }

    /// <summary>
    /// ProductTypeType values.
    /// </summary>
    public enum GarletorProductTypeType
    {
        Charge = 9
    }

    /// <summary>
    /// ReservationStatusID values.
    /// </summary>
    public enum ReservationStatus
    {
        Cancelled = 6
    }

    /// <summary>
    /// AccountTypeID values.
    /// </summary>
    public enum AccountType
    {
        Patron = 4,
        Employee = 5
    }
}
