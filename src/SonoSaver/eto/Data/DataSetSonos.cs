/*
 * Models a Sonos backup as four tables in one DataSet: playlists, tracks, the PlaylistTrack link
 * table that puts a track at a position in a playlist, and a key/value Info table. Each table
 * derives from TypedDataTable, which adds the columns in the given order and lets LINQ enumerate
 * rows as their typed class. Relations are resolved in code: a playlist row scans PlaylistTrack
 * for its Id, and a link row looks its track up by TrackId in Track. For those members to work,
 * the tables must sit inside a DataSetSonos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SonoSaver.eto.Data
{
    /// <summary>
    /// Playlists, tracks and backup information of a Sonos system (written to and read from backup files).
    /// </summary>
    public class DataSetSonos : DataSet
    {
        public DataSetSonos()
        {
            DataSetName = nameof(DataSetSonos);
            Tables.Add(Playlist = new PlaylistDataTable());
            Tables.Add(Track = new TrackDataTable());
            Tables.Add(PlaylistTrack = new PlaylistTrackDataTable());
            Tables.Add(Info = new InfoDataTable());
        }

        public PlaylistDataTable Playlist { get; }
        public TrackDataTable Track { get; }
        public PlaylistTrackDataTable PlaylistTrack { get; }
        public InfoDataTable Info { get; }

        /// <summary>
        /// Base of the tables: typed rows, enumerable as those rows.
        /// </summary>
        public abstract class TypedDataTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
        {
            /// <summary>
            /// Columns are added in tuple order. Rows.Add(params object[]) in the subclasses fills
            /// values by that position, so reordering a column list shifts every value passed that
            /// way.
            /// </summary>
            protected TypedDataTable(string tableName, params (string name, Type type)[] columns) : base(tableName)
            {
                foreach (var column in columns)
                {
                    Columns.Add(column.name, column.type);
                }
            }

            public int Count { get { return Rows.Count; } }

            protected override Type GetRowType() { return typeof(TRow); }

            /// <summary>
            /// Cast converts each row lazily. It succeeds because GetRowType and NewRowFromBuilder
            /// in each subclass make every row a TRow.
            /// </summary>
            public IEnumerator<TRow> GetEnumerator() { return Rows.Cast<TRow>().GetEnumerator(); }

            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public class PlaylistRowChangeEvent : EventArgs
        {
            public PlaylistRowChangeEvent(PlaylistRow row, DataRowAction action)
            {
                Row = row;
                Action = action;
            }

            public PlaylistRow Row { get; }
            public DataRowAction Action { get; }
        }

        public class PlaylistDataTable : TypedDataTable<PlaylistRow>
        {
            public PlaylistDataTable() : base("Playlist", ("Id", typeof(string)), ("Name", typeof(string)), ("Selected", typeof(bool)))
            {
                // Rows.Find and FindById need this key, and a second playlist with the same Id
                // throws a ConstraintException.
                PrimaryKey = new[] { Columns["Id"] };
            }

            public event EventHandler<PlaylistRowChangeEvent> PlaylistRowChanged;

            public PlaylistRow NewPlaylistRow() { return (PlaylistRow)NewRow(); }

            public void AddPlaylistRow(PlaylistRow row) { Rows.Add(row); }

            public PlaylistRow AddPlaylistRow(string id, string name, bool selected)
            {
                // Values are matched by column position: Id, Name, Selected.
                return (PlaylistRow)Rows.Add(id, name, selected);
            }

            public void RemovePlaylistRow(PlaylistRow row) { Rows.Remove(row); }

            public PlaylistRow FindById(string id) { return (PlaylistRow)Rows.Find(id); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PlaylistRow(builder); }

            protected override void OnRowChanged(DataRowChangeEventArgs e)
            {
                // Raised after the base event for every row change, with its DataRowAction, so
                // listeners can tell additions, changes, deletions and commits apart. The cast
                // holds because this table only builds PlaylistRows.
                base.OnRowChanged(e);
                PlaylistRowChanged?.Invoke(this, new PlaylistRowChangeEvent((PlaylistRow)e.Row, e.Action));
            }
        }

        public class PlaylistRow : DataRow
        {
            internal PlaylistRow(DataRowBuilder builder) : base(builder) { }

            public string Id { get { return (string)this["Id"]; } set { this["Id"] = value; } }
            public string Name { get { return this["Name"] as string; } set { this["Name"] = value; } }
            /// <summary>
            /// The getter casts directly, so reading it while the cell is DBNull throws
            /// InvalidCastException; check IsSelectedNull first.
            /// </summary>
            public bool Selected { get { return (bool)this["Selected"]; } set { this["Selected"] = value; } }

            public bool IsSelectedNull() { return IsNull("Selected"); }
            public void SetSelectedNull() { this["Selected"] = DBNull.Value; }

            public PlaylistTrackRow[] GetPlaylistTrackRows()
            {
                DataSetSonos dataSet = (DataSetSonos)Table.DataSet;
                // Scans every link row, so each call is linear in the size of PlaylistTrack. Rows
                // come back sorted by Position, e.g. stored positions 3, 1, 2 return as 1, 2, 3.
                // If the table is not in a DataSetSonos, the cast gives null and the call throws.
                return dataSet.PlaylistTrack.Where(r => r.PlaylistId == Id).OrderBy(r => r.Position).ToArray();
            }
        }

        public class TrackDataTable : TypedDataTable<TrackRow>
        {
            public TrackDataTable() : base("Track", ("Id", typeof(string)), ("Title", typeof(string)), ("Album", typeof(string)),
                ("Creator", typeof(string)), ("Narrator", typeof(string)), ("Location", typeof(string)), ("ProtocolInfo", typeof(string)),
                ("Duration", typeof(string)), ("OriginalTrackNumber", typeof(int)), ("EpisodeNumber", typeof(int)), ("MD", typeof(string)))
            {
                PrimaryKey = new[] { Columns["Id"] };
            }

            public TrackRow NewTrackRow() { return (TrackRow)NewRow(); }

            public void AddTrackRow(TrackRow row) { Rows.Add(row); }

            public TrackRow FindById(string id) { return (TrackRow)Rows.Find(id); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TrackRow(builder); }
        }

        public class TrackRow : DataRow
        {
            internal TrackRow(DataRowBuilder builder) : base(builder) { }

            public string Id { get { return (string)this["Id"]; } set { this["Id"] = value; } }
            public string Title { get { return this["Title"] as string; } set { this["Title"] = value; } }
            public string Album { get { return this["Album"] as string; } set { this["Album"] = value; } }
            public string Creator { get { return this["Creator"] as string; } set { this["Creator"] = value; } }
            public string Narrator { get { return this["Narrator"] as string; } set { this["Narrator"] = value; } }
            public string Location { get { return this["Location"] as string; } set { this["Location"] = value; } }
            public string ProtocolInfo { get { return this["ProtocolInfo"] as string; } set { this["ProtocolInfo"] = value; } }
            public string Duration { get { return this["Duration"] as string; } set { this["Duration"] = value; } }
            /// <summary>
            /// Both number getters read DBNull as 0, so an unset number and a stored 0 look the
            /// same. The string getters use as and turn DBNull into null.
            /// </summary>
            public int OriginalTrackNumber { get { return IsNull("OriginalTrackNumber") ? 0 : (int)this["OriginalTrackNumber"]; } set { this["OriginalTrackNumber"] = value; } }
            public int EpisodeNumber { get { return IsNull("EpisodeNumber") ? 0 : (int)this["EpisodeNumber"]; } set { this["EpisodeNumber"] = value; } }
            public string MD { get { return this["MD"] as string; } set { this["MD"] = value; } }
        }

        public class PlaylistTrackDataTable : TypedDataTable<PlaylistTrackRow>
        {
            public PlaylistTrackDataTable() : base("PlaylistTrack", ("PlaylistId", typeof(string)), ("TrackId", typeof(string)), ("Position", typeof(int)))
            {
                // The key is PlaylistId plus Position. A track may appear several times in one
                // playlist, but each position holds one row, and a duplicate position throws.
                PrimaryKey = new[] { Columns["PlaylistId"], Columns["Position"] };
            }

            public PlaylistTrackRow AddPlaylistTrackRow(PlaylistRow playlistRow, TrackRow trackRow, int position)
            {
                // Only the two Ids are stored. If the track is not in Track,
                // PlaylistTrackRow.TrackRow later returns null.
                return (PlaylistTrackRow)Rows.Add(playlistRow.Id, trackRow.Id, position);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PlaylistTrackRow(builder); }
        }

        public class PlaylistTrackRow : DataRow
        {
            internal PlaylistTrackRow(DataRowBuilder builder) : base(builder) { }

            public string PlaylistId { get { return (string)this["PlaylistId"]; } }
            public int Position { get { return (int)this["Position"]; } }
            /// <summary>
            /// Looked up by primary key on each access; null when no Track row has that Id.
            /// </summary>
            public TrackRow TrackRow { get { return ((DataSetSonos)Table.DataSet).Track.FindById((string)this["TrackId"]); } }
        }

        public class InfoDataTable : TypedDataTable<InfoRow>
        {
            /// <summary>
            /// Value is typed object, so each row may hold a value of a different type, and callers
            /// cast what InfoRow.Value returns.
            /// </summary>
            public InfoDataTable() : base("Info", ("Key", typeof(string)), ("Value", typeof(object)))
            {
                PrimaryKey = new[] { Columns["Key"] };
            }

            public InfoRow AddInfoRow(string key, object value) { return (InfoRow)Rows.Add(key, value); }

            public InfoRow FindByKey(string key) { return (InfoRow)Rows.Find(key); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new InfoRow(builder); }
        }

        public class InfoRow : DataRow
        {
            internal InfoRow(DataRowBuilder builder) : base(builder) { }

            public string Key { get { return (string)this["Key"]; } }
            public object Value { get { return this["Value"]; } }
        }
    }
}
