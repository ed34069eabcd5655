using System;
using System.Data;
using System.IO;
using Microsoft.Isam.Esent.Interop;

namespace Telreria.Tests
{
    // Writes and reads database files in the form that stubs/ManagedEsent reads (see README).
    static class Db
    {
        public static DataColumn Column(this DataTable table, string name, Type type, JET_coltyp coltyp, int cp = 0)
        {
            var column = table.Columns.Add(name, type);
            column.ExtendedProperties["Coltyp"] = coltyp.ToString();
            column.ExtendedProperties["Cp"] = cp;
            column.ExtendedProperties["MaxLength"] = 0;
            return column;
        }

        public static string Write(params DataTable[] tables)
        {
            var data = new DataSet();
            data.ExtendedProperties["PageSize"] = 8192;
            data.Tables.AddRange(tables);
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "test.edb");
            data.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }

        public static DataTable Read(string path, string table)
        {
            var data = new DataSet();
            data.ReadXml(path, XmlReadMode.ReadSchema);
            return data.Tables[table];
        }
    }
}
