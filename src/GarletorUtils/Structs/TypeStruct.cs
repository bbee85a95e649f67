namespace GarletorUtils.Structs
{
    /// <summary>
    /// A type chosen in a report's filter, such as a product type.
    /// </summary>
    public struct TypeStruct
    {
        public int TypeID;
    }
}
