using System;

namespace Telreria.Example
{
    // Gives each mailbox of the database at the first argument a new GUID and prints the JSON of the old and new GUIDs.
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(Exchange.AssociatedAutoUpdateMailbox(args[0]));
        }
    }
}
