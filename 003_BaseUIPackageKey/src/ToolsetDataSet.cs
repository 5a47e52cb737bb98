using System.Collections;
using System.Data;

namespace Obnofen.Pospac.UI.Key
{
    /// <summary>
    /// Typed data set behind the toolset grid of FormMain: one row a toolset, with its ID, Name and Status
    /// </summary>
    public class ToolsetDataSet : DataSet
    {
        public ToolsetDataSet()
        {
            ToolsetTable = new ToolsetTableDataTable();
            Tables.Add(ToolsetTable);
        }

        public ToolsetTableDataTable ToolsetTable { get; private set; }

        public class ToolsetTableDataTable : DataTable, IEnumerable
        {
            public ToolsetTableDataTable()
                : base("ToolSetTable")
            {
                Columns.Add("ID");
                Columns.Add("Name");
                Columns.Add("Status");
            }

            public ToolsetTableRow NewToolsetTableRow()
            {
                return (ToolsetTableRow)NewRow();
            }

            public void AddToolsetTableRow(ToolsetTableRow row)
            {
                Rows.Add(row);
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            protected override System.Type GetRowType()
            {
                return typeof(ToolsetTableRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ToolsetTableRow(builder);
            }
        }

        public class ToolsetTableRow : DataRow
        {
            internal ToolsetTableRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string ID
            {
                get { return (string)this["ID"]; }
                set { this["ID"] = value; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
                set { this["Name"] = value; }
            }

            public string Status
            {
                get { return (string)this["Status"]; }
                set { this["Status"] = value; }
            }
        }
    }
}
