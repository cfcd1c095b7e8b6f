/*
 * Keeps string settings by key in a single Setting table of a DataSet named after the class. Row
 * creation is overridden, so NewRow and Rows.Find hand back SettingRow objects, which the typed
 * helpers cast to.
 */
using System;
using System.Data;

namespace SonoSaver.eto.Data
{
    /// <summary>
    /// Settings of the application (Settings.xml): a value for each key.
    /// </summary>
    public class DataSetSettings : DataSet
    {
        public DataSetSettings()
        {
            DataSetName = nameof(DataSetSettings);
            Tables.Add(Setting = new SettingDataTable());
        }

        public SettingDataTable Setting { get; }

        public class SettingDataTable : DataTable
        {
            public SettingDataTable() : base("Setting")
            {
                // Columns.Add returns the new column, so Key becomes the primary key at once.
                // FindByKey relies on it, and adding a row with a key already present throws.
                PrimaryKey = new[] { Columns.Add("Key", typeof(string)) };
                Columns.Add("Value", typeof(string));
            }

            public SettingRow NewSettingRow() { return (SettingRow)NewRow(); }

            public void AddSettingRow(SettingRow row) { Rows.Add(row); }

            public SettingRow FindByKey(string key) { return (SettingRow)Rows.Find(key); }

            protected override Type GetRowType() { return typeof(SettingRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SettingRow(builder); }
        }

        public class SettingRow : DataRow
        {
            internal SettingRow(DataRowBuilder builder) : base(builder) { }

            public string Key { get { return (string)this["Key"]; } set { this["Key"] = value; } }
            /// <summary>
            /// Null is stored as DBNull and DBNull is read back as null, so null round-trips.
            /// </summary>
            public string Value { get { return this["Value"] as string; } set { this["Value"] = (object)value ?? DBNull.Value; } }

            public bool IsValueNull() { return IsNull("Value"); }
        }
    }
}
