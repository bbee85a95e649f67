// STAND-IN for the hotel's SQL Server, which can't be had here. It runs no SQL: each command is
// answered with the result sets that were queued for a piece of its text, and every command is
// kept, with its parameters, so that a caller can see what was sent.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SqlServerStandIn
{
    public static class StandInServer
    {
        private class Answered
        {
            public string TextPart;
            public DataTable[] Tables;
        }

        private static readonly object mLock = new object();
        private static readonly List<Answered> mAnswers = new List<Answered>();
        private static readonly List<StandInCommand> mCommands = new List<StandInCommand>();

        /// <summary>
        /// Queues result sets for commands whose text holds pTextPart. Matching commands take the
        /// queued answers oldest first; the last one left stays for every later match.
        /// </summary>
        public static void Answer(string pTextPart, params DataTable[] pTables)
        {
            lock (mLock)
            {
                mAnswers.Add(new Answered { TextPart = pTextPart, Tables = pTables });
            }
        }

        /// <summary>
        /// The commands received so far, oldest first.
        /// </summary>
        public static List<StandInCommand> Commands
        {
            get
            {
                lock (mLock)
                {
                    return mCommands.ToList();
                }
            }
        }

        /// <summary>
        /// Forgets every answer and command.
        /// </summary>
        public static void Reset()
        {
            lock (mLock)
            {
                mAnswers.Clear();
                mCommands.Clear();
            }
        }

        /// <summary>
        /// Keeps the command and returns its result sets; when nothing matches, one result set with
        /// a column and no rows, as a SELECT that finds nothing gives.
        /// </summary>
        internal static DataTableReader Execute(StandInCommand pCommand)
        {
            lock (mLock)
            {
                mCommands.Add(pCommand);
                List<Answered> matches = mAnswers.Where(a => pCommand.CommandText.Contains(a.TextPart)).ToList();
                if (matches.Count == 0)
                {
                    DataTable empty = new DataTable();
                    empty.Columns.Add("Column1");
                    return new DataTableReader(empty);
                }
                if (matches.Count > 1)
                {
                    mAnswers.Remove(matches[0]);
                }
                return new DataTableReader(matches[0].Tables);
            }
        }
    }
}
