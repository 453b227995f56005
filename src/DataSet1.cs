/*
 * Typed ADO.NET DataSet with one table, infoTab, which has five string columns and an int state
 * column. The table overrides GetRowType and NewRowFromBuilder so every row it creates is an
 * infoTabRow, whose properties read and write the columns by name. Create a row with
 * NewinfoTabRow, set its properties, then add it to infoTab.Rows, since a new row starts detached.
 */
using System;
using System.Data;

namespace WorkflowConsoleApplication2
{
    //类型化数据集: 审批单表 infoTab
    public class DataSet1 : DataSet
    {
        private infoTabDataTable tableinfoTab;

        public DataSet1()
        {
            this.DataSetName = "DataSet1";
            // Adding the table in the constructor makes infoTab the DataSet's first table, which
            // callers reach as Tables[0].
            this.tableinfoTab = new infoTabDataTable();
            this.Tables.Add(this.tableinfoTab);
        }

        public infoTabDataTable infoTab
        {
            get { return this.tableinfoTab; }
        }

        public class infoTabDataTable : DataTable
        {
            public infoTabDataTable() : base("infoTab")
            {
                foreach (string name in new string[] { "guid", "proposer", "approver", "content", "result" })
                {
                    this.Columns.Add(name, typeof(string));
                }
                this.Columns.Add("state", typeof(int));
            }

            public infoTabRow NewinfoTabRow()
            {
                // The cast holds because NewRow builds its rows through NewRowFromBuilder below.
                return (infoTabRow)this.NewRow();
            }

            protected override Type GetRowType()
            {
                return typeof(infoTabRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new infoTabRow(builder);
            }
        }

        public class infoTabRow : DataRow
        {
            internal infoTabRow(DataRowBuilder rb) : base(rb)
            {
            }

            public string guid
            {
                // A column that still holds DBNull, as in a fresh row, makes this string cast
                // throw InvalidCastException, so set each column before reading it.
                get { return (string)this["guid"]; }
                set { this["guid"] = value; }
            }

            public string proposer
            {
                get { return (string)this["proposer"]; }
                set { this["proposer"] = value; }
            }

            public string approver
            {
                get { return (string)this["approver"]; }
                set { this["approver"] = value; }
            }

            public string content
            {
                get { return (string)this["content"]; }
                set { this["content"] = value; }
            }

            public string result
            {
                get { return (string)this["result"]; }
                set { this["result"] = value; }
            }

            public int state
            {
                // Unboxing DBNull to int throws InvalidCastException in the same way.
                get { return (int)this["state"]; }
                set { this["state"] = value; }
            }
        }
    }
}
