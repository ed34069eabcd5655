using System;
using System.Data;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using Microsoft.Isam.Esent.Interop;

namespace Telreria
{
    public class Mailbox
    {
        public string oldGuid;
        public string newGuid;

        public Mailbox(string oldGuid, string newGuid)
        {
            this.oldGuid = oldGuid;
            this.newGuid = newGuid;
        }
    }

    public class Exchange
    {
        private static JavaScriptSerializer json = new JavaScriptSerializer();

        public static string AssociatedAutoUpdateMailbox(string databasePath)
        {
            Console.WriteLine("IMPORTANT!!! Minimal version of .Net Framework 4.6.2 https://github.com/Microsoft/ManagedEsent/releases/tag/v1.9.5");
            Console.WriteLine("AssociatedAutoUpdateMailbox for db: {0}", databasePath);

            List<Mailbox> mailboxList = AutoUpdateMailbox(databasePath);

            Console.WriteLine("Mailbox count: " + mailboxList.Count);
            return json.Serialize(mailboxList);
        }

        private static List<Mailbox> AutoUpdateMailbox(string databasePath)
        {

            string tableName = Constant.mailboxTableName;

            Console.WriteLine("Create connection instance");
            Connection conn = new Connection(databasePath);

            try {
                Console.WriteLine("Try to connect to the database: {0}", databasePath);
                conn.Connect();
                Console.WriteLine("Connection successful!");

                DataTable dt = conn.LoadData(tableName);
                return UpsertMailboxes(conn, dt);
            }
            catch (Exception e) {
                Console.WriteLine("Happend error: {0}", e);
                if (e is EsentObjectNotFoundException) {
                    return new List<Mailbox>();
                }

                throw e;
            }
            finally 
            {
                Console.WriteLine("Disconnect");
                conn.Disconnect();
            }

        }

        private static List<Mailbox> UpsertMailboxes(Connection conn, DataTable dt)
        {
            bool isMailboxN676a = conn.mailboxN676a(dt);
            if (isMailboxN676a)
            {
                Console.WriteLine("Database structure for Exchange 2007 or 2010!");
            }
            else
            {
                Console.WriteLine("Database structure 2013 or higher!");
            }
            
            List<Mailbox> mailboxList = new List<Mailbox>();
            foreach (DataRow dr in dt.Rows)
            {
                DataRow newRow = dr;

                string oldRowGuid;
                string newRowGuid;

                if (isMailboxN676a)
                {
                    if (dt.Columns[Constant.guidFieldName1].DataType.IsArray)
                    {
                        Console.WriteLine("Exchange 2007!");
                        oldRowGuid = BitConverter.ToString(dr[Constant.guidFieldName1] as byte[] ?? new byte[0]);
                        Guid newGuid = Guid.NewGuid();
                        byte[] newRowGuidBytes = newGuid.ToByteArray();
                        newRowGuid = BitConverter.ToString(newRowGuidBytes);
                        newRow[Constant.guidFieldName1] = newRowGuidBytes;
                    }
                    else
                    {
                        Console.WriteLine("Exchange 2010!");
                        oldRowGuid = dr[Constant.guidFieldName1].ToString();
                        Guid newGuid = Guid.NewGuid();
                        newRowGuid = newGuid.ToString();
                        newRow[Constant.guidFieldName1] = newRowGuid;
                    }
                }
                else
                {
                    oldRowGuid = dr[Constant.guidFieldName2].ToString();
                    Console.WriteLine("Old guid: {0}", oldRowGuid);
                    Guid newGuid = Guid.NewGuid();
                    newRowGuid = newGuid.ToString();
                    Console.WriteLine("New guid: {0}", newRowGuid);
                    newRow[Constant.guidFieldName2] = newRowGuid;

                    string oldRowOwner = dr[Constant.ownerLegacyFieldName].ToString();
                    Console.WriteLine("Old owner: {0}", oldRowOwner);
                    int indexOwnername = oldRowOwner.Length;
                    if (oldRowOwner.IndexOf("=") >= 0)
                    {
                        indexOwnername = oldRowOwner.LastIndexOf("=") + 1;
                    }
                    string ownerName = oldRowOwner.Substring(indexOwnername);
                    Console.WriteLine("New owner: {0}", ownerName);
                    newRow[Constant.ownerLegacyFieldName] = oldRowOwner.Substring(0, oldRowOwner.LastIndexOf("=") + 1) + Guid.NewGuid().ToString().Replace("-", string.Empty) + ownerName;
                }

                //Update record
                if (!string.IsNullOrEmpty(oldRowGuid))
                {
                    conn.BeginTransaction();
                    try
                    {
                        conn.Update(dr, newRow);
                        conn.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        conn.RollbackTransaction();
                        throw e;
                    }

                    mailboxList.Add(new Mailbox(oldRowGuid, newRowGuid));
                }
            }
            return mailboxList;
        }
    }
}
