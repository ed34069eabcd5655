namespace Telreria
{
    public class Constant
    {
        public static string mailboxTableName = "Mailbox";
        public static string guidFieldName1 = "N676a";
        public static string guidFieldName2 = "MailboxGuid";
        public static string ownerLegacyFieldName = "OwnerLegacyDN";
        public static string ownerAdFieldName = "OwnerADGuid";
        public static string statusFieldName = "Status";
        public static string displayFieldName1 = "S6778";
        public static string displayFieldName2 = "DisplayName";
    }
}
