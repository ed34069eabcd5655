/*
 * Opens an ESE (Extensible Storage Engine) database file through ManagedEsent, loads any table
 * into an ADO.NET DataTable and writes edited rows back. The constructor resets the stored engine
 * settings, then searches the database's folder for the checkpoint, log and temp files it needs.
 * Connect uses those settings to create an engine instance, a session and an open database, and
 * OpenTable keeps one table cursor shared by LoadData, Update and the transaction methods. A
 * DataRow is written back by seeking its original primary key, deleting that record and inserting
 * the new values. Disconnect closes the table, then the database, then the session and instance.
 */
using Microsoft.Isam.Esent.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;

namespace Telreria {
    public class Connection {
        /// <summary>
        /// Each Connection gets a fresh GUID, so two instances created in the same process do not
        /// share an ESE instance name.
        /// </summary>
        string pfvInstanceName = Guid.NewGuid().ToString();
        string tempDir = "";
        string database;
        string pfvTempPath = "";
        string pfvLogFilePath = "";
        string pfvSystemPath = "";
        string pfvBaseName = "";
        int pageSize;
        int pfvLogFileSize = 0;
        /// <summary>
        /// Used as the circular-logging setting in Connect unless DetectSystemParameters is changed
        /// to set it.
        /// </summary>
        int pfvCircularLog = 1;
        JET_INSTANCE instance = JET_INSTANCE.Nil;
        JET_SESID sesId = JET_SESID.Nil;
        JET_DBID dbId = JET_DBID.Nil;
        JET_TABLEID tableId = JET_TABLEID.Nil;
        string tableName;

        /// <summary>
        /// The Stored* values are what Connect actually passes to the engine. ResetParameters
        /// copies the pfv* defaults into them, and an empty string or zero tells
        /// DetectSystemParameters to fill that value from files on disk.
        /// </summary>
        string StoredTempPath;
        string StoredLogFilePath;
        string StoredSystemPath;
        string StoredBaseName;
        int StoredLogFileSize;
        int StoredCircularLog;

        /// <summary>
        /// Maps each ESE column type to the CLR type used for DataColumn types and key conversion.
        /// A column type missing from this map makes LoadData and MakeKeyPrimary throw
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<JET_coltyp, Type> convType;

        public Connection(string databasePath) {
            // The order matters: reset first so the Stored* values are empty or zero, which lets
            // detection fill them.
            ResetParameters();
            DetectSystemParameters(databasePath);
            // The check ignores case, so "X.EDB" is accepted. Any other extension leaves database
            // as DetectSystemParameters set it: another .edb found under the folder, or empty.
            if (databasePath.ToLower().EndsWith(".edb")) {
                database = databasePath;
            }
            this.convType = new Dictionary<JET_coltyp, Type>();
            this.convType.Add(JET_coltyp.Bit, typeof(bool));
            this.convType.Add(JET_coltyp.UnsignedByte, typeof(byte));
            this.convType.Add(JET_coltyp.Short, typeof(short));
            this.convType.Add(JET_coltyp.Long, typeof(int));
            this.convType.Add(JET_coltyp.Currency, typeof(long));
            this.convType.Add(JET_coltyp.IEEESingle, typeof(float));
            this.convType.Add(JET_coltyp.IEEEDouble, typeof(double));
            this.convType.Add(JET_coltyp.DateTime, typeof(DateTime));
            this.convType.Add(JET_coltyp.Binary, typeof(byte[]));
            this.convType.Add(JET_coltyp.Text, typeof(string));
            this.convType.Add(JET_coltyp.LongBinary, typeof(byte[]));
            this.convType.Add(JET_coltyp.LongText, typeof(string));
            this.convType.Add(JET_coltyp.UnsignedLong, typeof(UInt32));
            this.convType.Add(JET_coltyp.LongLong, typeof(long));
            this.convType.Add(JET_coltyp.GUID, typeof(Guid));
            this.convType.Add(JET_coltyp.UnsignedShort, typeof(UInt16));
            this.convType.Add(JET_coltyp.UnsignedLongLong, typeof(UInt64));
        }

        /// <summary>
        /// Returns true as soon as any column name exactly equals Constant.guidFieldName1, and
        /// false for a table with no columns.
        /// </summary>
        public bool mailboxN676a(DataTable dt) {
            for (int i = 0; i < dt.Columns.Count; i++) {
                if (dt.Columns[i].ColumnName == Constant.guidFieldName1)
                    return true;
            }
            return false;
        }

        public void Connect() {
            // A session already exists, so the instance is set up and the database attached only
            // once per connection.
            if (this.sesId != JET_SESID.Nil)
                return;
            // The page size is read from the file and set as a global parameter, before the
            // instance exists, because the engine must use the same page size as the database it
            // attaches.
            Api.JetGetDatabaseFileInfo(database, out this.pageSize, JET_DbInfo.PageSize);
            Api.JetSetSystemParameter(JET_INSTANCE.Nil, JET_SESID.Nil, JET_param.DatabasePageSize, this.pageSize, null);
            Api.JetCreateInstance(out this.instance, this.pfvInstanceName);
            // These instance parameters must be set before JetInit, which reads them while
            // starting the instance and replaying its logs.
            Api.JetSetSystemParameter(this.instance, JET_SESID.Nil, JET_param.TempPath, 0, this.StoredTempPath);
            Api.JetSetSystemParameter(this.instance, JET_SESID.Nil, JET_param.LogFilePath, 0, StoredLogFilePath);
            Api.JetSetSystemParameter(this.instance, JET_SESID.Nil, JET_param.SystemPath, 0, StoredSystemPath);
            Api.JetSetSystemParameter(this.instance, JET_SESID.Nil, JET_param.BaseName, 0, StoredBaseName);
            Api.JetSetSystemParameter(this.instance, JET_SESID.Nil, JET_param.LogFileSize, StoredLogFileSize, null);
            Api.JetSetSystemParameter(this.instance, JET_SESID.Nil, JET_param.CircularLog, StoredCircularLog, null);

            try {
                Api.JetSetSystemParameter(
                  this.instance,
                  JET_SESID.Nil,
                  JET_param.EngineFormatVersion,
                  0x40000002,
                  null);
            } catch (EsentErrorException e) {
                // JET_paramEngineFormatVersion is not supported by this
                // ESE engine. This will happen on older platforms,
                // so just ignore the error and use the engine default.
                Console.WriteLine("JET_paramEngineFormatVersion not supported by this ESE engine, using engine default: " + e.Message);
            }

            // JetInit takes the instance by ref, and on failure it may throw an
            // EsentErrorException from here.
            Api.JetInit(ref this.instance);
            Api.JetBeginSession(this.instance, out this.sesId, null, null);
            Api.JetAttachDatabase(this.sesId, database, AttachDatabaseGrbit.None);
            // It first opens with no flags, which allows writes. Any exception, such as a file
            // that cannot be written, makes it retry read-only.
            try {
                Console.WriteLine("Open as Exclusive!");
                Api.JetOpenDatabase(this.sesId, this.database, null, out this.dbId, OpenDatabaseGrbit.None);
            } catch {
                Console.WriteLine("Open as ReadOnly!");
                Api.JetOpenDatabase(this.sesId, this.database, null, out this.dbId, OpenDatabaseGrbit.ReadOnly);
            }
        }

        /// <summary>
        /// Nothing happens when no database was opened. The dbId is not reset here.
        /// </summary>
        public void CloseDatabase() {
            if (this.dbId == JET_DBID.Nil)
                return;
            Api.JetCloseDatabase(this.sesId, this.dbId, CloseDatabaseGrbit.None);
            Api.JetDetachDatabase(this.sesId, this.database);
        }

        public void CloseTable() {
            if (this.tableId == JET_TABLEID.Nil)
                return;
            Api.JetCloseTable(this.sesId, this.tableId);
            // Resetting to Nil lets LoadData know it must open a cursor again, and makes a second
            // CloseTable do nothing.
            this.tableId = JET_TABLEID.Nil;
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public void Disconnect() {
            // Resources are released in reverse order of creation: cursor, then database, then
            // session and instance.
            this.CloseTable();
            this.CloseDatabase();
            if (this.sesId == JET_SESID.Nil)
                return;
            Api.JetEndSession(this.sesId, EndSessionGrbit.None);
            Api.JetTerm(this.instance);
        }

        /// <summary>
        /// Uses the cursor LoadData opened, so LoadData must run first for this table.
        /// </summary>
        public void Update(DataRow oldDr, DataRow newDr) {
            var columns = new List<ColumnInfo>();
            columns.AddRange(Api.GetTableColumns(this.sesId, this.tableId));
            IList<IndexSegment> pk = null;

            // The segments of the index flagged IndexPrimary define the key that is sought. If
            // more than one index has the flag, the last one wins.
            foreach (var index in Api.GetTableIndexes(this.sesId, this.tableId))
                if ((index.Grbit & CreateIndexGrbit.IndexPrimary) == CreateIndexGrbit.IndexPrimary)
                    pk = index.IndexSegments;

            if (pk == null)
                throw new MissingPrimaryKeyException();

            // The key is built from the row's Original version, as set by AcceptChanges in
            // LoadData, so a row whose key columns were edited is still found at its old key.
            MakeKeyPrimary(oldDr, pk, this.sesId, this.tableId, DataRowVersion.Original);
            // If no record matches, nothing is deleted and the new row is simply inserted.
            if (Api.TrySeek(this.sesId, this.tableId, SeekGrbit.SeekEQ))
                Api.JetDelete(this.sesId, this.tableId);

            Api.JetPrepareUpdate(this.sesId, this.tableId, JET_prep.Insert);
            // Every table column is written, so newDr must contain a column of the same name for
            // each one.
            this.CopyData(newDr, columns);
            Api.JetUpdate(this.sesId, this.tableId);
        }

        /// <summary>
        /// These three calls act on the shared session, so all Update calls between Begin and
        /// Commit or Rollback become one unit of work.
        /// </summary>
        public void BeginTransaction() {
            Api.JetBeginTransaction(this.sesId);
        }

        public void RollbackTransaction() {
            Api.JetRollback(this.sesId, RollbackTransactionGrbit.None);
        }

        public void CommitTransaction() {
            Api.JetCommitTransaction(this.sesId, CommitTransactionGrbit.None);
        }

        private void CopyData(DataRow dr, List<ColumnInfo> columns) {
            foreach (var ci in columns) {
                // DBNull is written as a null byte array, which clears the column whatever its
                // type.
                if (dr[ci.Name] == DBNull.Value) {
                    Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (byte[])null);
                    continue;
                }

                // Each cast requires the DataRow value to have exactly the CLR type from convType;
                // an int stored where a short is expected throws InvalidCastException.
                switch (ci.Coltyp) {
                    case JET_coltyp.Bit:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (bool)dr[ci.Name]); break;
                    case JET_coltyp.UnsignedByte:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (byte)dr[ci.Name]); break;
                    case JET_coltyp.Short:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (short)dr[ci.Name]); break;
                    case JET_coltyp.Long:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (int)dr[ci.Name]); break;
                    case JET_coltyp.Currency:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (long)dr[ci.Name]); break;
                    case JET_coltyp.IEEESingle:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (float)dr[ci.Name]); break;
                    case JET_coltyp.IEEEDouble:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (double)dr[ci.Name]); break;
                    case JET_coltyp.DateTime:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (DateTime)dr[ci.Name]); break;

                    case JET_coltyp.Binary:
                        // Binary and text values are cut to the column's MaxLength before writing,
                        // so an oversized value is stored shortened.
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, this.Truncate((byte[])dr[ci.Name], ci.MaxLength)); break;
                    case JET_coltyp.Text:
                        // Code page 1200 is UTF-16, so those columns are written as Unicode; every
                        // other code page is written as ASCII.
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, this.Truncate((string)dr[ci.Name], ci.MaxLength), ci.Cp == 1200 ? System.Text.Encoding.Unicode : System.Text.Encoding.ASCII); break;
                    case JET_coltyp.LongBinary:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, this.Truncate((byte[])dr[ci.Name], ci.MaxLength)); break;
                    case JET_coltyp.LongText:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, this.Truncate((string)dr[ci.Name], ci.MaxLength), ci.Cp == 1200 ? System.Text.Encoding.Unicode : System.Text.Encoding.ASCII); break;
                    case JET_coltyp.UnsignedLong:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (UInt32)dr[ci.Name]); break;
                    case JET_coltyp.LongLong:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (Int64)dr[ci.Name]); break;
                    case JET_coltyp.GUID:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (Guid)dr[ci.Name]); break;
                    case JET_coltyp.UnsignedShort:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (UInt16)dr[ci.Name]); break;
                    case JET_coltyp.UnsignedLongLong:
                        Api.SetColumn(this.sesId, this.tableId, ci.Columnid, (UInt64)dr[ci.Name]); break;
                }
            }
        }

        /// <summary>
        /// A maxLength of zero or less means no limit. Example: "abcdef" with maxLength 4 gives
        /// "abcd", and with 0 it stays "abcdef".
        /// </summary>
        private string Truncate(string value, int maxLength) {
            if (maxLength > 0 && value.Length > maxLength) {
                return value.Substring(0, maxLength);
            }
            return value;
        }

        /// <summary>
        /// Copies only the first maxLength bytes into a new array; a value within the limit is
        /// returned as the same array.
        /// </summary>
        private byte[] Truncate(byte[] value, int maxLength) {
            if (maxLength > 0 && value.Length > maxLength) {
                byte[] n = new byte[maxLength];
                Array.Copy(value, n, maxLength);
                return n;
            }
            return value;
        }

        /// <summary>
        /// Builds a seek key one segment at a time, in index order. Example: a key on (Long, Text)
        /// calls MakeKey(int, NewKey) and then MakeKey(string, None), which appends the second
        /// segment.
        /// </summary>
        private void MakeKeyPrimary(DataRow dr, IList<IndexSegment> pk, JET_SESID sesId, JET_TABLEID tableId, DataRowVersion drv) {
            bool first = true;

            foreach (var s in pk) {
                // ChangeType converts the DataRow value to the mapped CLR type, and dynamic lets
                // the runtime pick the MakeKey overload for that type. A DBNull key value fails
                // the conversion.
                dynamic el = Convert.ChangeType(dr[s.ColumnName, drv], this.convType[s.Coltyp]);
                if (first)
                    Api.MakeKey(sesId, tableId, el, MakeKeyGrbit.NewKey);
                else
                    Api.MakeKey(sesId, tableId, el, MakeKeyGrbit.None);
                first = false;
            }
        }

        public DataTable LoadData(string tableName) {
            // An open cursor is reused only when it is on the same table; otherwise the old cursor
            // is closed first.
            if (this.tableId == JET_TABLEID.Nil || this.tableName != tableName) {
                this.CloseTable();
                this.OpenTable(tableName);
                this.tableName = tableName;
            }

            var columns = new List<ColumnInfo>();
            columns.AddRange(Api.GetTableColumns(this.sesId, this.tableId));

            var dt = new DataTable();
            dt.TableName = tableName;

            foreach (var ci in columns) {
                // Column names and types come straight from the ESE schema through convType.
                var dc = new DataColumn(ci.Name, this.convType[ci.Coltyp]);
                dt.Columns.Add(dc);
            }

            this.ReadTableData(columns, dt);
            // AcceptChanges marks every loaded row Unchanged and fixes the Original version that
            // Update later uses to find the record.
            dt.AcceptChanges();
            return dt;
        }

        public void OpenTable(string tableName) {
            // Connect returns at once if already connected, so a table can be opened without
            // calling Connect first.
            this.Connect();
            try {
                // Throws EsentObjectNotFoundException when the table does not exist. The catch
                // rethrows it, so the caller sees the same exception.
                Api.JetOpenTable(this.sesId, this.dbId, tableName, null, 0, OpenTableGrbit.None, out this.tableId);
            } catch (EsentObjectNotFoundException ex) {
                throw ex;
            }
        }

        private void ReadTableData(List<ColumnInfo> columns, DataTable dt) {
            // The loop walks every record in the table's current index order. An empty table
            // yields no rows.
            var next = Api.TryMoveFirst(this.sesId, this.tableId);
            while (next) {
                var dr = dt.NewRow();
                foreach (var ci in columns) {
                    switch (ci.Coltyp) {
                        case JET_coltyp.Bit:
                            var v1 = Api.RetrieveColumnAsBoolean(this.sesId, this.tableId, ci.Columnid);
                            // A null Bit column is stored as false, while a null value of any
                            // numeric, date or GUID column leaves the DataRow cell as DBNull.
                            if (v1 == null)
                                dr[ci.Name] = false;
                            else
                                dr[ci.Name] = v1; break;
                        case JET_coltyp.UnsignedByte:
                            var v2 = Api.RetrieveColumnAsByte(this.sesId, this.tableId, ci.Columnid);
                            if (v2 != null)
                                dr[ci.Name] = v2;
                            break;
                        case JET_coltyp.Short:
                            var v3 = Api.RetrieveColumnAsInt16(this.sesId, this.tableId, ci.Columnid);
                            if (v3 != null)
                                dr[ci.Name] = v3;
                            break;
                        case JET_coltyp.Long:
                            var v4 = Api.RetrieveColumnAsInt32(this.sesId, this.tableId, ci.Columnid);
                            if (v4 != null)
                                dr[ci.Name] = v4;
                            break;
                        case JET_coltyp.Currency:
                            var v5 = Api.RetrieveColumnAsInt64(this.sesId, this.tableId, ci.Columnid);
                            if (v5 != null)
                                dr[ci.Name] = v5;
                            break;
                        case JET_coltyp.IEEESingle:
                            var v6 = Api.RetrieveColumnAsFloat(this.sesId, this.tableId, ci.Columnid);
                            if (v6 != null)
                                dr[ci.Name] = v6;
                            break;
                        case JET_coltyp.IEEEDouble:
                            var v7 = Api.RetrieveColumnAsDouble(this.sesId, this.tableId, ci.Columnid);
                            if (v7 != null)
                                dr[ci.Name] = v7;
                            break;
                        case JET_coltyp.DateTime:
                            var v8 = Api.RetrieveColumnAsDateTime(this.sesId, this.tableId, ci.Columnid);
                            if (v8 != null)
                                dr[ci.Name] = v8;
                            break;
                        case JET_coltyp.Binary:
                            dr[ci.Name] = Api.RetrieveColumn(this.sesId, this.tableId, ci.Columnid); break;
                        case JET_coltyp.Text:
                            // The encoding rule matches CopyData's, so text reads back the way it
                            // was written.
                            dr[ci.Name] = Api.RetrieveColumnAsString(this.sesId, this.tableId, ci.Columnid, ci.Cp == 1200 ? System.Text.Encoding.Unicode : System.Text.Encoding.ASCII); break;
                        case JET_coltyp.LongBinary:
                            dr[ci.Name] = Api.RetrieveColumn(this.sesId, this.tableId, ci.Columnid); break;
                        case JET_coltyp.LongText:
                            dr[ci.Name] = Api.RetrieveColumnAsString(this.sesId, this.tableId, ci.Columnid, ci.Cp == 1200 ? System.Text.Encoding.Unicode : System.Text.Encoding.ASCII); break;
                        case JET_coltyp.UnsignedLong:
                            var v9 = Api.RetrieveColumnAsUInt32(this.sesId, this.tableId, ci.Columnid);
                            if (v9 != null)
                                dr[ci.Name] = v9;
                            break;
                        case JET_coltyp.LongLong:
                            var v10 = Api.RetrieveColumnAsInt64(this.sesId, this.tableId, ci.Columnid);
                            if (v10 != null)
                                dr[ci.Name] = v10;
                            break;
                        case JET_coltyp.GUID:
                            var v11 = Api.RetrieveColumnAsGuid(this.sesId, this.tableId, ci.Columnid);
                            if (v11 != null)
                                dr[ci.Name] = v11;
                            break;
                        case JET_coltyp.UnsignedShort:
                            var v12 = Api.RetrieveColumnAsUInt16(this.sesId, this.tableId, ci.Columnid);
                            if (v12 != null)
                                dr[ci.Name] = v12;
                            break;
                        case JET_coltyp.UnsignedLongLong:
                            var v13 = Api.RetrieveColumnAsUInt64(this.sesId, this.tableId, ci.Columnid);
                            if (v13 != null)
                                dr[ci.Name] = v13;
                            break;
                    }
                }
                // Adding the row here marks it Added until LoadData calls AcceptChanges.
                dt.Rows.Add(dr);
                next = Api.TryMoveNext(this.sesId, this.tableId);
            }
        }

        private void ResetParameters() {
            // Deletes any earlier temp directory together with its contents. The new path is only
            // computed, and no directory is created.
            if (this.tempDir != "" && Directory.Exists(this.tempDir))
                Directory.Delete(this.tempDir, true);
            this.tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            this.database = "";
            this.pageSize = 0;
            this.instance = JET_INSTANCE.Nil;
            this.sesId = JET_SESID.Nil;
            this.dbId = JET_DBID.Nil;
            this.tableId = JET_TABLEID.Nil;
            // Copying the pfv* defaults, which are empty or zero except circular logging, puts
            // every path, name and log size into "detect" mode.
            this.StoredTempPath = this.pfvTempPath;
            this.StoredBaseName = this.pfvBaseName;
            this.StoredLogFilePath = this.pfvLogFilePath;
            this.StoredSystemPath = this.pfvSystemPath;
            this.StoredLogFileSize = this.pfvLogFileSize;
            this.StoredCircularLog = this.pfvCircularLog;
        }

        private void DetectSystemParameters(string databasePath) {
            // Every search below runs recursively under the database's own directory and uses only
            // the first file it finds.
            string path = Path.GetDirectoryName(databasePath);
            if (this.StoredTempPath == "") {
                this.StoredTempPath = path + "\\";
                // The first .edb file under the folder whose path differs from databasePath
                // becomes database, and its folder becomes the temp path.
                foreach (string file in Directory.GetFiles(path, "*.edb", SearchOption.AllDirectories)) {
                    if (file != databasePath) {
                        this.database = file;
                        this.StoredTempPath = Path.GetDirectoryName(file) + "\\";
                        break;
                    }
                }
            }
            if (this.StoredSystemPath == "") {
                this.StoredSystemPath = path + "\\";
                // A .jcp match is checked after the .chk match, so when both exist the .jcp file's
                // folder is used.
                foreach (string file in Directory.GetFiles(path, "*.chk", SearchOption.AllDirectories)) {
                    this.StoredSystemPath = Path.GetDirectoryName(file) + "\\";
                    break;
                }
                foreach (string file in Directory.GetFiles(path, "*.jcp", SearchOption.AllDirectories)) {
                    this.StoredSystemPath = Path.GetDirectoryName(file) + "\\";
                    break;
                }
            }

            // The log path defaults to the database folder. A .jtx match is checked after a .log
            // match and so replaces it.
            if (this.StoredLogFilePath == "") {
                this.StoredLogFilePath = path + "\\";
                foreach (string file in Directory.GetFiles(path, "*.log", SearchOption.AllDirectories)) {
                    this.StoredLogFilePath = Path.GetDirectoryName(file) + "\\";
                    break;
                }
                foreach (string file in Directory.GetFiles(path, "*.jtx", SearchOption.AllDirectories)) {
                    this.StoredLogFilePath = Path.GetDirectoryName(file) + "\\";
                    break;
                }
            }

            // The base name defaults to "edb". Otherwise it is the checkpoint file name without
            // extension, for example "edb" from "edb.chk".
            if (this.StoredBaseName == "") {
                this.StoredBaseName = "edb";
                foreach (string file in Directory.GetFiles(path, "*.chk", SearchOption.AllDirectories)) {
                    this.StoredBaseName = Path.GetFileNameWithoutExtension(file);
                    break;
                }
                foreach (string file in Directory.GetFiles(path, "*.jcp", SearchOption.AllDirectories)) {
                    this.StoredBaseName = Path.GetFileNameWithoutExtension(file);
                    break;
                }
            }


            // The engine's log file size is in kilobytes, with 512 as the default. A
            // 1,048,576-byte log file gives 1,048,576 / 1024 = 1024.
            if (this.StoredLogFileSize == 0) {
                this.StoredLogFileSize = 512;
                foreach (string file in Directory.GetFiles(path, "*.log", SearchOption.AllDirectories)) {
                    var fileInfo = new FileInfo(file);
                    this.StoredLogFileSize = (int)fileInfo.Length / 1024;
                    break;
                }
                // A .jtx file is checked after a .log file, so its size wins when both are found.
                foreach (string file in Directory.GetFiles(path, "*.jtx", SearchOption.AllDirectories)) {
                    var fileInfo = new FileInfo(file);
                    this.StoredLogFileSize = (int)fileInfo.Length / 1024;
                    break;
                }
            }
        }
    }
}
