using System;
using System.Data;
using System.Linq;
using Microsoft.Isam.Esent.Interop;
using Xunit;

namespace Telreria.Tests
{
    public class ConnectionTests
    {
        // One column of each type that Connection converts, with the type it loads as and a value.
        static readonly (string Name, JET_coltyp Coltyp, int Cp, Type Type, object Value)[] Columns = {
            ("Id", JET_coltyp.Long, 0, typeof(int), 1),
            ("Bit", JET_coltyp.Bit, 0, typeof(bool), true),
            ("Byte", JET_coltyp.UnsignedByte, 0, typeof(byte), (byte)2),
            ("Short", JET_coltyp.Short, 0, typeof(short), (short)-3),
            ("Currency", JET_coltyp.Currency, 0, typeof(long), 4L),
            ("Single", JET_coltyp.IEEESingle, 0, typeof(float), 1.5f),
            ("Double", JET_coltyp.IEEEDouble, 0, typeof(double), 2.5),
            ("Date", JET_coltyp.DateTime, 0, typeof(DateTime), new DateTime(2020, 1, 2, 3, 4, 5)),
            ("Binary", JET_coltyp.Binary, 0, typeof(byte[]), new byte[] { 1, 2 }),
            ("Text", JET_coltyp.Text, 1252, typeof(string), "ascii"),
            ("LongBinary", JET_coltyp.LongBinary, 0, typeof(byte[]), new byte[] { 3 }),
            ("LongText", JET_coltyp.LongText, 1200, typeof(string), "Unicode text, long: \u00fc\u4e2d"),
            ("UnsignedLong", JET_coltyp.UnsignedLong, 0, typeof(uint), 5u),
            ("LongLong", JET_coltyp.LongLong, 0, typeof(long), -6L),
            ("Guid", JET_coltyp.GUID, 0, typeof(Guid), Guid.NewGuid()),
            ("UnsignedShort", JET_coltyp.UnsignedShort, 0, typeof(ushort), (ushort)7),
            ("UnsignedLongLong", JET_coltyp.UnsignedLongLong, 0, typeof(ulong), 8UL),
        };

        static string WriteTable(bool primaryKey = true)
        {
            var table = new DataTable("T");
            foreach (var c in Columns)
                table.Column(c.Name, c.Type, c.Coltyp, c.Cp);
            if (primaryKey)
                table.PrimaryKey = new[] { table.Columns["Id"] };
            table.Rows.Add(Columns.Select(c => c.Value).ToArray());
            table.Rows.Add(2);
            return Db.Write(table);
        }

        static DataTable Load(string path)
        {
            var conn = new Connection(path);
            try {
                return conn.LoadData("T");
            } finally {
                conn.Disconnect();
            }
        }

        [Fact]
        public void LoadData_GivesTypedColumnsAndRows()
        {
            var dt = Load(WriteTable());

            Assert.Equal(Columns.Select(c => c.Name + ":" + c.Type), dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.DataType));
            Assert.Equal(2, dt.Rows.Count);
            foreach (var c in Columns)
                Assert.Equal(c.Value, dt.Rows[0][c.Name]);
            Assert.Equal(false, dt.Rows[1]["Bit"]);
            Assert.All(Columns.Where(c => c.Name != "Id" && c.Name != "Bit"), c => Assert.Equal(DBNull.Value, dt.Rows[1][c.Name]));
        }

        [Fact]
        public void LoadData_UnknownTable_Throws()
        {
            var conn = new Connection(WriteTable());
            Assert.Throws<EsentObjectNotFoundException>(() => conn.LoadData("Missing"));
            conn.Disconnect();
        }

        [Fact]
        public void LoadData_SecondTableOnTheSameConnection_GivesItsRows()
        {
            var t = new DataTable("T");
            t.Column("Id", typeof(int), JET_coltyp.Long);
            t.Rows.Add(1);
            var u = new DataTable("U");
            u.Column("Name", typeof(string), JET_coltyp.Text);
            u.Rows.Add("u");
            var conn = new Connection(Db.Write(t, u));
            conn.LoadData("T");

            Assert.Equal("u", conn.LoadData("U").Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(1, conn.LoadData("T").Rows.Cast<DataRow>().Single()["Id"]);
            conn.Disconnect();
        }

        // Changes the Text of the first row and updates it, in a transaction left open.
        static Connection UpdateInTransaction(string path)
        {
            var conn = new Connection(path);
            var dt = conn.LoadData("T");
            dt.Rows[0]["Text"] = "changed";
            conn.BeginTransaction();
            conn.Update(dt.Rows[0], dt.Rows[0]);
            return conn;
        }

        [Fact]
        public void Update_Commit_WritesTheRowWholeToTheFile()
        {
            var path = WriteTable();
            var conn = UpdateInTransaction(path);
            conn.CommitTransaction();
            conn.Disconnect();

            var row = Load(path).Select("Id = 1").Single();
            Assert.Equal("changed", row["Text"]);
            foreach (var c in Columns.Where(c => c.Name != "Text"))
                Assert.Equal(c.Value, row[c.Name]);
        }

        [Fact]
        public void Update_Rollback_LeavesTheRows()
        {
            var path = WriteTable();
            var conn = UpdateInTransaction(path);
            conn.RollbackTransaction();
            var reloaded = conn.LoadData("T");
            conn.Disconnect();

            foreach (var rows in new[] { reloaded, Load(path) }) {
                Assert.Equal(new object[] { 1, 2 }, rows.Rows.Cast<DataRow>().Select(r => r["Id"]));
                Assert.Equal("ascii", rows.Rows[0]["Text"]);
            }
        }

        [Fact]
        public void Update_SetsAColumnThatWasNull_AndWritesANewRow()
        {
            var path = WriteTable();
            var conn = new Connection(path);
            var dt = conn.LoadData("T");
            dt.Rows[1]["Short"] = (short)9;
            var added = dt.Rows.Add(3);
            conn.BeginTransaction();
            conn.Update(dt.Rows[1], dt.Rows[1]);
            conn.Update(dt.Rows[0], added);
            conn.CommitTransaction();
            conn.Disconnect();

            var rows = Load(path);
            Assert.Equal(new object[] { 2, 3 }, rows.Rows.Cast<DataRow>().Select(r => r["Id"]).OrderBy(id => id));
            Assert.Equal((short)9, rows.Select("Id = 2").Single()["Short"]);
        }

        [Fact]
        public void Update_WithoutPrimaryIndex_Throws()
        {
            var conn = new Connection(WriteTable(primaryKey: false));
            var dt = conn.LoadData("T");
            Assert.Throws<MissingPrimaryKeyException>(() => conn.Update(dt.Rows[0], dt.Rows[0]));
            conn.Disconnect();
        }
    }
}
