namespace GarletorUtils
{
    /// <summary>
    /// A way of paying (cash, card, EFT) that the venue accepts.
    /// </summary>
    public class GarletorPaymentType
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// A kind of expense; refund types are listed as refunds.
    /// </summary>
    public class GarletorExpenseType
    {
        public int ExpenseTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool ShowAsRefund { get; set; }
    }

    /// <summary>
    /// A levy charged on top of sales, such as a tourism levy.
    /// </summary>
    public class LevyInfo
    {
        public int mLevyID;
        public string mName;
        public string mDescription;
    }

    /// <summary>
    /// A point-of-sale terminal; terminals of one revenue centre share a RevGroup above 0.
    /// </summary>
    public class SdhTerminal
    {
        public int RevGroup { get; set; }
        public string TermNo { get; set; }
        public string TermName { get; set; }
    }
}
