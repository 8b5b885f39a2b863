// Does what a desktop client does through COM: connects, logs in, picks the company, applies two
// updates, reads them back, runs a statement and asks for the server's date.
// Usage: dotnet run --project examples -- HOST:PORT SERVICE USER PASSWORD COMPANY
using System;
using ComBridge;

using var client = new AppServerComClient();
client.Set_Appserver(args[0], args[1]);
if (client.ProgramLogin(new object[] { args[2], args[3] }, out object login, out string error) != 0)
{
    Console.WriteLine("Login failed: " + error);
    return 1;
}
Console.WriteLine("Logged in as " + string.Join(",", (object[])login));
client.AsignaEmpresa(new object[] { args[4] });
object owner = null;
foreach (string delta in new[] { "order 1 of " + args[4], "order 2 of " + args[4] })
    Console.WriteLine("AS_ApplyUpdates: " + client.AS_ApplyUpdates("orders", delta, -1, out int errors, ref owner) + ", errors " + errors);
object parameters = DBNull.Value;
object records = client.AS_GetRecords("orders", -1, out int count, 0, null, ref parameters, ref owner);
Console.WriteLine("AS_GetRecords: " + count + " records\n" + records);
int result = client.EjecutarSQL(new object[] { "SELECT name FROM companies WHERE code = @code", args[4] }, out object rows, out error);
Console.WriteLine("EjecutarSQL: " + result + " [" + string.Join(",", (object[])rows) + "] " + error);
Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
return 0;
