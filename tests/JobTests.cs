using System;
using System.Runtime.InteropServices;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>One test a job of the library, each through AppServerComClient against the
    /// stand-in, as a desktop client drives it.</summary>
    public class JobTests : IClassFixture<StandIn>
    {
        readonly StandIn server;
        /// <summary>
        /// Passed by ref as OwnerData in most calls;
        /// AS_ApplyUpdates_HandsBackErrorCountAndOwnerData checks that it comes back unchanged.
        /// </summary>
        object owner = "owner-7";

        public JobTests(StandIn server) => this.server = server;

        [Fact]
        public void Set_Appserver_OpensASessionOfItsOwn()
        {
            using var loggedIn = server.LogIn("ines");
            using var other = server.Connect();
            Assert.Equal(1, loggedIn.Generic(new object[] { "x" }, out _));
            // Each Set_Appserver gives a new session, so the login of the first client does not
            // carry over to this one.
            var error = Assert.Throws<COMException>(() => other.Generic(new object[] { "x" }, out _));
            Assert.Equal("Please log in first (Generic)", error.Message);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersResultAndData()
        {
            using var client = server.Connect();
            Assert.Equal(0, client.ProgramLogin(new object[] { "lucia", "pw" }, out object data, out string error));
            Assert.Equal(new object[] { "lucia" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecords_ReturnsTheFirstCountRecords()
        {
            using var client = server.LogIn("marta");
            foreach (string delta in new[] { "r1", "r2", "r3" })
                client.AS_ApplyUpdates("sales", delta, 0, out _, ref owner);
            object parameters = new object[] { "p" };
            Assert.Equal("r1\nr2", client.AS_GetRecords("sales", 2, out int count, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(2, count);
        }

        [Fact]
        public void AS_ApplyUpdates_HandsBackErrorCountAndOwnerData()
        {
            using var client = server.LogIn("pablo");
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("stock", "delta", 5, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal("owner-7", owner);
            using var slow = new StandIn();
            using var late = slow.LogIn("late");
            // Gives the channel a one-tick OperationTimeout, so this call times out after it is
            // sent.
            StandIn.TimeOutNextCall(late);
            var timeout = Assert.Throws<COMException>(() => late.AS_ApplyUpdates("stock", "once", 5, out _, ref owner));
            Assert.StartsWith("System.TimeoutException", timeout.Message);
        }

        [Fact]
        public void AS_DataRequest_ForwardsTheData()
        {
            using var client = server.LogIn("rosa");
            Assert.Equal("a,2", client.AS_DataRequest("p", new object[] { "a", 2 }));
        }

        [Fact]
        public void AS_GetProviderNames_NamesTheProvidersWithRecords()
        {
            using var client = server.LogIn("hugo");
            client.AS_ApplyUpdates("orders", "o", 0, out _, ref owner);
            client.AS_ApplyUpdates("items", "i", 0, out _, ref owner);
            Assert.Equal("orders,items", client.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_CountsTheRecordsAndHandsBackOwnerData()
        {
            using var client = server.LogIn("eva");
            client.AS_ApplyUpdates("orders", "o1", 0, out _, ref owner);
            client.AS_ApplyUpdates("orders", "o2", 0, out _, ref owner);
            object ownerData = 12;
            Assert.Equal(2, client.AS_GetParams("orders", ref ownerData));
            Assert.Equal(12, ownerData);
        }

        [Fact]
        public void AS_RowRequest_ForwardsTheRow()
        {
            using var client = server.LogIn("ivan");
            Assert.Equal("row-9", client.AS_RowRequest("orders", "row-9", 1, ref owner));
        }

        [Fact]
        public void AS_Execute_AddsTheCommandAndReturnsParams()
        {
            using var client = server.LogIn("sara");
            object parameters = "";
            client.AS_Execute("log", "first", ref parameters, ref owner);
            client.AS_Execute("log", "second", ref parameters, ref owner);
            // Each AS_Execute appends CommandText to the provider's list and sets Params to the
            // new count: 1, then 2.
            Assert.Equal(2, parameters);
            object none = DBNull.Value;
            // AS_Execute and AS_ApplyUpdates share one list per provider, so a Count of -1 reads
            // back both commands, joined by a newline.
            Assert.Equal("first\nsecond", client.AS_GetRecords("log", -1, out _, 0, "", ref none, ref owner));
        }

        [Fact]
        public void Generic_AndAsignaEmpresa_CarryTheSessionsCompany()
        {
            using var client = server.LogIn("teo");
            client.AsignaEmpresa(new object[] { "002" });
            Assert.Equal(2, client.Generic(new object[] { "a", 5 }, out object data));
            Assert.Equal(new object[] { "teo", "002", "a", 5 }, data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            using var client = server.LogIn("olga");
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using var client = server.LogIn("noel");
            client.ActualizarSalidas("NOM01");
            server.AssertPrinted("ActualizarSalidas 'NOM01' 'noel'");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsThePaths()
        {
            using var client = server.LogIn("irene");
            client.BuscarPathProgramaArreglo(new object[] { "nom", "rh" }, "", "A", "irene", out object paths);
            Assert.Equal(new object[] { "programas/nom.exe", "programas/rh.exe" }, paths);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount()
        {
            using var client = server.LogIn("dario");
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsAndErrorText()
        {
            using var client = server.LogIn("celia");
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1 WHERE @id = 1", 1 }, out object rows, out string error));
            Assert.Equal(new object[] { 1 }, rows);
            Assert.Equal("", error);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.Equal("The SQL statement is empty", error);
            using var slow = new StandIn();
            using var late = slow.LogIn("late");
            StandIn.TimeOutNextCall(late);
            var timeout = Assert.Throws<COMException>(() => late.EjecutarSQL(new object[] { "DELETE FROM t" }, out _, out _));
            Assert.StartsWith("System.TimeoutException", timeout.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Not in a using, because the test disposes of it itself and then calls it again.
            var client = server.LogIn("luis");
            client.Dispose();
            var error = Assert.Throws<COMException>(() => client.Generic(new object[] { "x" }, out _));
            // The message starts with the exception's type name, as with the faulted and timed-out
            // channels.
            Assert.StartsWith("System.ObjectDisposedException", error.Message);
        }
    }
}
