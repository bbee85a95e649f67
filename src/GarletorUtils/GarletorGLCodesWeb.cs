using System.Collections.Generic;

namespace GarletorUtils
{
    /// <summary>
    /// The table of product to general-ledger code mappings.
    /// </summary>
    public class GarletorGLCodesWeb
    {
        public List<GarletorGLCodeRow> TableData { get; set; }
    }

    public class GarletorGLCodeRow
    {
        public string Name { get; set; }
        public string GLAccount { get; set; }
        public string GLAccountDescription { get; set; }
        public string GLType { get; set; }
    }
}
