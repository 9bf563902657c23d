// Plays the desktop client's part: Client HOST PORT USER PASSWORD
using System;
using KNmPnotuBD;

public static class Program
{
    public static void Main(string[] args)
    {
        // The using block disposes the bridge on every way out of Main, including the early return
        // after a failed login.
        using (KNmPnotu server = new KNmPnotu())
        {
            server.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out login, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            // Both checks are needed: when the server cannot be reached, ProgramLogin can answer 0
            // and put the failure in error instead.
            if (result != 0 || !string.IsNullOrEmpty(error))
            {
                return;
            }
            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            int errors;
            object owner = null;
            // Two rows, each an object array of number and name, are stored under the Clients
            // provider, and owner is shared by reference with the read below.
            server.AS_ApplyUpdates("Clients", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errors, ref owner);
            int count;
            object parameters = DBNull.Value;
            object[] rows = (object[])server.AS_GetRecords("Clients", -1, out count, 0, "", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + count + " rows");
            foreach (object[] row in rows)
            {
                Console.WriteLine("  " + string.Join(", ", row));
            }
        }
    }
}
