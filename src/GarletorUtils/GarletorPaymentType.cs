namespace GarletorUtils
{
    /// <summary>
    /// A way of paying (cash, card, EFT) that the venue accepts.
    /// </summary>
    public class GarletorPaymentType
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
    }
}
