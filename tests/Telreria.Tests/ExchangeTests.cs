using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.Isam.Esent.Interop;
using Xunit;

namespace Telreria.Tests
{
    public class ExchangeTests
    {
        static DataTable MailboxTable(string guidName, Type guidType, JET_coltyp guidColtyp)
        {
            var table = new DataTable("Mailbox");
            table.PrimaryKey = new[] { table.Column("MailboxNumber", typeof(int), JET_coltyp.Long) };
            table.Column(guidName, guidType, guidColtyp);
            table.Column("OwnerLegacyDN", typeof(string), JET_coltyp.LongText, 1200);
            table.Column("DisplayName", typeof(string), JET_coltyp.LongText, 1200);
            return table;
        }

        static List<Dictionary<string, string>> Run(string path)
        {
            return new JavaScriptSerializer().Deserialize<List<Dictionary<string, string>>>(Exchange.AssociatedAutoUpdateMailbox(path));
        }

        [Fact]
        public void Exchange2013_NewMailboxGuidAndOwnerLegacyDN()
        {
            var table = MailboxTable("MailboxGuid", typeof(Guid), JET_coltyp.GUID);
            var old = new[] { Guid.NewGuid(), Guid.NewGuid() };
            table.Rows.Add(1, old[0], "/o=Org/ou=Admin Group/cn=Recipients/cn=alice", "Alice");
            table.Rows.Add(2, null, "/o=Org/cn=nobody", "No GUID");
            table.Rows.Add(3, old[1], "/o=Org/ou=Admin Group/cn=Recipients/cn=bob", "Bob");
            var path = Db.Write(table);

            var pairs = Run(path);

            var rows = Db.Read(path, "Mailbox").Rows.Cast<DataRow>().ToDictionary(r => (int)r["MailboxNumber"]);
            Assert.Equal(old.Select(g => g.ToString()), pairs.Select(p => p["oldGuid"]));
            Assert.Equal(new[] { rows[1]["MailboxGuid"].ToString(), rows[3]["MailboxGuid"].ToString() }, pairs.Select(p => p["newGuid"]));
            Assert.NotEqual((object)old[0], rows[1]["MailboxGuid"]);
            Assert.Matches("^/o=Org/ou=Admin Group/cn=Recipients/cn=[0-9a-f]{32}alice$", (string)rows[1]["OwnerLegacyDN"]);
            Assert.Matches("^/o=Org/ou=Admin Group/cn=Recipients/cn=[0-9a-f]{32}bob$", (string)rows[3]["OwnerLegacyDN"]);
            Assert.Equal("Alice", rows[1]["DisplayName"]);
            Assert.Equal(new object[] { DBNull.Value, "/o=Org/cn=nobody" }, new[] { rows[2]["MailboxGuid"], rows[2]["OwnerLegacyDN"] });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Exchange2007And2010_NewN676a(bool exchange2007)
        {
            var table = exchange2007
                ? MailboxTable("N676a", typeof(byte[]), JET_coltyp.Binary)
                : MailboxTable("N676a", typeof(Guid), JET_coltyp.GUID);
            var old = exchange2007 ? (object)Guid.NewGuid().ToByteArray() : Guid.NewGuid();
            table.Rows.Add(1, old, "/o=Org/cn=alice", "Alice");
            table.Rows.Add(2, null, "/o=Org/cn=nobody", "No GUID");
            var path = Db.Write(table);

            var pair = Run(path).Single();

            var rows = Db.Read(path, "Mailbox");
            var stored = rows.Select("MailboxNumber = 1").Single()["N676a"];
            Assert.Equal(DBNull.Value, rows.Select("MailboxNumber = 2").Single()["N676a"]);
            Func<object, string> format = v => exchange2007 ? BitConverter.ToString((byte[])v) : v.ToString();
            Assert.Equal(format(old), pair["oldGuid"]);
            Assert.Equal(format(stored), pair["newGuid"]);
            Assert.NotEqual(pair["oldGuid"], pair["newGuid"]);
        }

        [Fact]
        public void NoMailboxTable_GivesEmptyList_AndNoDatabaseFile_Throws()
        {
            var path = Db.Write(new DataTable("Other"));
            Assert.Equal("[]", Exchange.AssociatedAutoUpdateMailbox(path));
            Assert.Throws<EsentErrorException>(() => Exchange.AssociatedAutoUpdateMailbox(Path.Combine(Path.GetDirectoryName(path), "missing.edb")));
        }
    }
}
