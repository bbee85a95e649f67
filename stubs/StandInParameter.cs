// STAND-IN for the SQL Server provider's parameters: a command keeps them so that a caller can
// see what was sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn
{
    public class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> mItems = new List<DbParameter>();

        public override int Count { get { return mItems.Count; } }
        public override object SyncRoot { get { return mItems; } }

        /// <summary>
        /// Null is stored as it is in this stub, unlike SqlParameterCollection, which throws
        /// ArgumentNullException.
        /// </summary>
        public override int Add(object pValue)
        {
            mItems.Add((DbParameter)pValue);
            return mItems.Count - 1;
        }

        public override void AddRange(Array pValues)
        {
            foreach (object value in pValues)
            {
                Add(value);
            }
        }

        public override void Clear() { mItems.Clear(); }
        public override bool Contains(object pValue) { return mItems.Contains((DbParameter)pValue); }
        public override bool Contains(string pName) { return IndexOf(pName) >= 0; }
        public override void CopyTo(Array pArray, int pIndex) { ((ICollection)mItems).CopyTo(pArray, pIndex); }
        public override IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }
        public override int IndexOf(object pValue) { return mItems.IndexOf((DbParameter)pValue); }
        public override int IndexOf(string pName) { return mItems.FindIndex(p => p.ParameterName == pName); }
        public override void Insert(int pIndex, object pValue) { mItems.Insert(pIndex, (DbParameter)pValue); }
        public override void Remove(object pValue) { mItems.Remove((DbParameter)pValue); }
        public override void RemoveAt(int pIndex) { mItems.RemoveAt(pIndex); }
        public override void RemoveAt(string pName) { mItems.RemoveAt(IndexOf(pName)); }
        protected override DbParameter GetParameter(int pIndex) { return mItems[pIndex]; }
        /// <summary>
        /// An unknown name makes IndexOf give -1, so the list throws ArgumentOutOfRangeException
        /// here, where SqlParameterCollection throws IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string pName) { return mItems[IndexOf(pName)]; }
        protected override void SetParameter(int pIndex, DbParameter pValue) { mItems[pIndex] = pValue; }
        protected override void SetParameter(string pName, DbParameter pValue) { mItems[IndexOf(pName)] = pValue; }
    }
}
