// Stand-in for ADODB (the interop's Recordset, Fields, Field and the creatable RecordsetClass): a read-only, forward-only recordset over rows held in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ADODB
{
    public interface Field
    {
        string Name { get; }

        object Value { get; }
    }

    public interface Fields : IEnumerable
    {
        int Count { get; }

        Field this[object Index] { get; }
    }

    public interface Recordset
    {
        bool EOF { get; }

        Fields Fields { get; }

        void MoveNext();

        void Close();
    }

    public class RecordsetClass : Recordset
    {
        private readonly List<string> m_columns = new List<string>();
        private readonly List<object[]> m_rows = new List<object[]>();
        private int m_position;
        private bool m_closed;

        /// <summary>
        /// An instance made this way is open and empty in this stub, so EOF is true at once; ADO's
        /// new Recordset stays closed until Open, and reading EOF or Fields on it throws.
        /// </summary>
        public RecordsetClass()
        {
        }

        internal RecordsetClass(IList<string> columns, IEnumerable<object[]> rows)
        {
            m_columns.AddRange(columns);
            m_rows.AddRange(rows);
        }

        public bool EOF
        {
            get
            {
                CheckOpen();
                return m_position >= m_rows.Count;
            }
        }

        public Fields Fields
        {
            get
            {
                CheckOpen();
                return new RecordFields(this);
            }
        }

        public void MoveNext()
        {
            CheckOpen();
            if (m_position >= m_rows.Count)
            {
                // ADO reports this and the stub's other errors as COMException through the
                // interop; this stub throws InvalidOperationException or IndexOutOfRangeException
                // instead, so a catch for COMException does not see them.
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            }
            m_position++;
        }

        public void Close()
        {
            CheckOpen();
            m_closed = true;
        }

        private void CheckOpen()
        {
            if (m_closed)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            }
        }

        private int ColumnIndex(object index)
        {
            if (index is string name)
            {
                for (var i = 0; i < m_columns.Count; i++)
                {
                    if (string.Equals(m_columns[i], name, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
                throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal: " + name);
            }
            var ordinal = Convert.ToInt32(index);
            if (ordinal < 0 || ordinal >= m_columns.Count)
            {
                throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
            }
            return ordinal;
        }

        private sealed class RecordFields : Fields
        {
            private readonly RecordsetClass m_owner;

            public RecordFields(RecordsetClass owner)
            {
                m_owner = owner;
            }

            public int Count
            {
                get { return m_owner.m_columns.Count; }
            }

            public Field this[object Index]
            {
                get { return new RecordField(m_owner, m_owner.ColumnIndex(Index)); }
            }

            public IEnumerator GetEnumerator()
            {
                for (var i = 0; i < m_owner.m_columns.Count; i++)
                {
                    yield return new RecordField(m_owner, i);
                }
            }
        }

        private sealed class RecordField : Field
        {
            private readonly RecordsetClass m_owner;
            private readonly int m_column;

            public RecordField(RecordsetClass owner, int column)
            {
                m_owner = owner;
                m_column = column;
            }

            public string Name
            {
                get { return m_owner.m_columns[m_column]; }
            }

            public object Value
            {
                get
                {
                    if (m_owner.m_position >= m_owner.m_rows.Count)
                    {
                        throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
                    }
                    return m_owner.m_rows[m_owner.m_position][m_column];
                }
            }
        }
    }
}
