using System.Data;

namespace GarletorUtils.Structs
{
    /// <summary>
    /// One named parameter of a SQL command.
    /// </summary>
    public struct DBParam
    {
        public string Name { get; set; }
        public DbType DBType { get; set; }
        public object Value { get; set; }
    }
}
