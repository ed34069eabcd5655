// Stand-in for ManagedEsent's Api class and the ESE engine behind it: only the members that src/
// calls. A database file is a DataSet written as XML with its schema; see README.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Isam.Esent.Interop
{
    public static class Api
    {
        static DataSet Load(string path)
        {
            if (!File.Exists(path))
                throw new EsentErrorException("Database file not found: " + path);
            var data = new DataSet();
            data.ReadXml(path, XmlReadMode.ReadSchema);
            data.AcceptChanges();
            return data;
        }

        static void Save(JET_DBID db)
        {
            if (!db.Data.HasChanges())
                return;
            db.Data.AcceptChanges();
            db.Data.WriteXml(db.Path, XmlWriteMode.WriteSchema);
        }

        static void Changed(JET_SESID sesid, JET_TABLEID tableid)
        {
            if (!sesid.InTransaction)
                Save(tableid.Db);
        }

        static void Writable(JET_TABLEID tableid)
        {
            if (tableid.Db.ReadOnly)
                throw new EsentErrorException("The database is read-only");
        }

        public static void JetGetDatabaseFileInfo(string databaseName, out int value, JET_DbInfo infoLevel)
        {
            value = Convert.ToInt32(Load(databaseName).ExtendedProperties["PageSize"]);
        }

        public static void JetSetSystemParameter(JET_INSTANCE instance, JET_SESID sesid, JET_param paramid, int paramValue, string paramString)
        {
            instance.Parameters[paramid] = (object)paramString ?? paramValue;
        }

        public static void JetCreateInstance(out JET_INSTANCE instance, string name)
        {
            instance = new JET_INSTANCE();
        }

        public static void JetInit(ref JET_INSTANCE instance) { }

        public static void JetTerm(JET_INSTANCE instance) { }

        public static void JetBeginSession(JET_INSTANCE instance, out JET_SESID sesid, string username, string password)
        {
            sesid = new JET_SESID();
        }

        public static void JetEndSession(JET_SESID sesid, EndSessionGrbit grbit) { }

        public static void JetAttachDatabase(JET_SESID sesid, string database, AttachDatabaseGrbit grbit)
        {
            sesid.Attached[database] = new JET_DBID { Path = database, Data = Load(database), ReadOnly = (grbit & AttachDatabaseGrbit.ReadOnly) != 0 };
        }

        public static void JetOpenDatabase(JET_SESID sesid, string database, string connect, out JET_DBID dbid, OpenDatabaseGrbit grbit)
        {
            var attached = sesid.Attached[database];
            dbid = new JET_DBID { Path = database, Data = attached.Data, ReadOnly = attached.ReadOnly || (grbit & OpenDatabaseGrbit.ReadOnly) != 0 };
        }

        public static void JetCloseDatabase(JET_SESID sesid, JET_DBID dbid, CloseDatabaseGrbit grbit) { }

        public static void JetDetachDatabase(JET_SESID sesid, string database)
        {
            sesid.Attached.Remove(database);
        }

        public static void JetOpenTable(JET_SESID sesid, JET_DBID dbid, string tablename, byte[] parameters, int parametersLength, OpenTableGrbit grbit, out JET_TABLEID tableid)
        {
            var table = dbid.Data.Tables[tablename];
            if (table == null)
                throw new EsentObjectNotFoundException("Table not found: " + tablename);
            tableid = new JET_TABLEID { Db = dbid, Table = table };
        }

        public static void JetCloseTable(JET_SESID sesid, JET_TABLEID tableid) { }

        static JET_coltyp Coltyp(DataColumn column)
        {
            return (JET_coltyp)Enum.Parse(typeof(JET_coltyp), column.ExtendedProperties["Coltyp"].ToString());
        }

        public static IEnumerable<ColumnInfo> GetTableColumns(JET_SESID sesid, JET_TABLEID tableid)
        {
            return tableid.Table.Columns.Cast<DataColumn>().Select(c => new ColumnInfo {
                Name = c.ColumnName,
                Columnid = new JET_COLUMNID { Column = c },
                Coltyp = Coltyp(c),
                Cp = Convert.ToInt32(c.ExtendedProperties["Cp"]),
                MaxLength = Convert.ToInt32(c.ExtendedProperties["MaxLength"])
            }).ToList();
        }

        public static IEnumerable<IndexInfo> GetTableIndexes(JET_SESID sesid, JET_TABLEID tableid)
        {
            var key = tableid.Table.PrimaryKey;
            if (key.Length == 0)
                return new IndexInfo[0];
            var segments = key.Select(c => new IndexSegment { ColumnName = c.ColumnName, Coltyp = Coltyp(c) }).ToList();
            return new[] { new IndexInfo { Grbit = CreateIndexGrbit.IndexPrimary, IndexSegments = segments } };
        }

        public static bool TryMoveFirst(JET_SESID sesid, JET_TABLEID tableid)
        {
            tableid.Position = -1;
            return TryMoveNext(sesid, tableid);
        }

        public static bool TryMoveNext(JET_SESID sesid, JET_TABLEID tableid)
        {
            var rows = tableid.Table.Rows;
            while (++tableid.Position < rows.Count) {
                if (rows[tableid.Position].RowState != DataRowState.Deleted) {
                    tableid.Current = rows[tableid.Position];
                    return true;
                }
            }
            return false;
        }

        static object Value(JET_TABLEID tableid, JET_COLUMNID columnid)
        {
            var value = tableid.Current[columnid.Column];
            return value is DBNull ? null : value;
        }

        static T? As<T>(JET_TABLEID tableid, JET_COLUMNID columnid) where T : struct
        {
            return (T?)Value(tableid, columnid);
        }

        public static byte[] RetrieveColumn(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return (byte[])Value(tableid, columnid); }
        public static string RetrieveColumnAsString(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid, Encoding encoding) { return (string)Value(tableid, columnid); }
        public static bool? RetrieveColumnAsBoolean(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<bool>(tableid, columnid); }
        public static byte? RetrieveColumnAsByte(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<byte>(tableid, columnid); }
        public static short? RetrieveColumnAsInt16(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<short>(tableid, columnid); }
        public static int? RetrieveColumnAsInt32(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<int>(tableid, columnid); }
        public static long? RetrieveColumnAsInt64(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<long>(tableid, columnid); }
        public static float? RetrieveColumnAsFloat(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<float>(tableid, columnid); }
        public static double? RetrieveColumnAsDouble(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<double>(tableid, columnid); }
        public static DateTime? RetrieveColumnAsDateTime(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<DateTime>(tableid, columnid); }
        public static ushort? RetrieveColumnAsUInt16(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<ushort>(tableid, columnid); }
        public static uint? RetrieveColumnAsUInt32(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<uint>(tableid, columnid); }
        public static ulong? RetrieveColumnAsUInt64(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<ulong>(tableid, columnid); }
        public static Guid? RetrieveColumnAsGuid(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid) { return As<Guid>(tableid, columnid); }

        public static void MakeKey(JET_SESID sesid, JET_TABLEID tableid, object data, MakeKeyGrbit grbit)
        {
            if (grbit == MakeKeyGrbit.NewKey)
                tableid.Key.Clear();
            tableid.Key.Add(data);
        }

        public static bool TrySeek(JET_SESID sesid, JET_TABLEID tableid, SeekGrbit grbit)
        {
            var row = tableid.Table.Rows.Find(tableid.Key.ToArray());
            if (row == null)
                return false;
            tableid.Current = row;
            return true;
        }

        public static void JetDelete(JET_SESID sesid, JET_TABLEID tableid)
        {
            Writable(tableid);
            tableid.Current.Delete();
            Changed(sesid, tableid);
        }

        public static void JetPrepareUpdate(JET_SESID sesid, JET_TABLEID tableid, JET_prep prep)
        {
            Writable(tableid);
            tableid.Pending = tableid.Table.NewRow();
        }

        public static void SetColumn(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid, object data)
        {
            tableid.Pending[columnid.Column] = data ?? DBNull.Value;
        }

        public static void SetColumn(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid, string data, Encoding encoding)
        {
            SetColumn(sesid, tableid, columnid, data == null ? null : encoding.GetString(encoding.GetBytes(data)));
        }

        public static void JetUpdate(JET_SESID sesid, JET_TABLEID tableid)
        {
            Writable(tableid);
            try {
                tableid.Table.Rows.Add(tableid.Pending);
            } catch (DataException e) {
                throw new EsentErrorException(e.Message, e);
            }
            tableid.Pending = null;
            Changed(sesid, tableid);
        }

        public static void JetBeginTransaction(JET_SESID sesid)
        {
            sesid.InTransaction = true;
        }

        public static void JetCommitTransaction(JET_SESID sesid, CommitTransactionGrbit grbit)
        {
            sesid.InTransaction = false;
            foreach (var db in sesid.Attached.Values)
                Save(db);
        }

        public static void JetRollback(JET_SESID sesid, RollbackTransactionGrbit grbit)
        {
            sesid.InTransaction = false;
            foreach (var db in sesid.Attached.Values)
                db.Data.RejectChanges();
        }
    }
}
