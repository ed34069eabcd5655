// Stand-in for ManagedEsent's handles, enums, column and index descriptions and errors: only what
// src/ uses. The handles carry the stand-in's state: see Api.cs and README.
using System;
using System.Collections.Generic;
using System.Data;

namespace Microsoft.Isam.Esent.Interop
{
    public class JET_INSTANCE
    {
        public static readonly JET_INSTANCE Nil = new JET_INSTANCE();
        internal readonly Dictionary<JET_param, object> Parameters = new Dictionary<JET_param, object>();
    }

    public class JET_SESID
    {
        public static readonly JET_SESID Nil = new JET_SESID();
        internal readonly Dictionary<string, JET_DBID> Attached = new Dictionary<string, JET_DBID>();
        internal bool InTransaction;
    }

    public class JET_DBID
    {
        public static readonly JET_DBID Nil = new JET_DBID();
        internal string Path;
        internal DataSet Data;
        internal bool ReadOnly;
    }

    public class JET_TABLEID
    {
        public static readonly JET_TABLEID Nil = new JET_TABLEID();
        internal JET_DBID Db;
        internal DataTable Table;
        internal int Position;
        internal DataRow Current;
        internal DataRow Pending;
        internal List<object> Key = new List<object>();
    }

    public class JET_COLUMNID
    {
        internal DataColumn Column;
    }

    public enum JET_coltyp
    {
        Bit, UnsignedByte, Short, Long, Currency, IEEESingle, IEEEDouble, DateTime, Binary, Text,
        LongBinary, LongText, UnsignedLong, LongLong, GUID, UnsignedShort, UnsignedLongLong
    }

    public enum JET_param
    {
        DatabasePageSize, TempPath, LogFilePath, SystemPath, BaseName, LogFileSize, CircularLog, EngineFormatVersion
    }

    public enum JET_DbInfo { PageSize }
    public enum JET_prep { Insert }
    [Flags] public enum AttachDatabaseGrbit { None = 0, ReadOnly = 1 }
    [Flags] public enum OpenDatabaseGrbit { None = 0, ReadOnly = 1 }
    public enum OpenTableGrbit { None }
    public enum CloseDatabaseGrbit { None }
    public enum EndSessionGrbit { None }
    public enum RollbackTransactionGrbit { None }
    public enum CommitTransactionGrbit { None }
    [Flags] public enum CreateIndexGrbit { None = 0, IndexPrimary = 1 }
    public enum SeekGrbit { SeekEQ }
    public enum MakeKeyGrbit { None, NewKey }

    public class ColumnInfo
    {
        public string Name { get; internal set; }
        public JET_COLUMNID Columnid { get; internal set; }
        public JET_coltyp Coltyp { get; internal set; }
        public int Cp { get; internal set; }
        public int MaxLength { get; internal set; }
    }

    public class IndexSegment
    {
        public string ColumnName { get; internal set; }
        public JET_coltyp Coltyp { get; internal set; }
    }

    public class IndexInfo
    {
        public CreateIndexGrbit Grbit { get; internal set; }
        public IList<IndexSegment> IndexSegments { get; internal set; }
    }

    public class EsentErrorException : Exception
    {
        public EsentErrorException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class EsentObjectNotFoundException : EsentErrorException
    {
        public EsentObjectNotFoundException(string message) : base(message) { }
    }
}
