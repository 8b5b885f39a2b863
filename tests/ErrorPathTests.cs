using System;
using System.Runtime.InteropServices;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class ErrorPathTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Text that follows the exception's type name in the COMException messages from a faulted
        /// channel, as asserted at the end of FailedLogins_AndNoServer.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly StandIn server;
        object owner;

        public ErrorPathTests(StandIn server) => this.server = server;

        [Fact]
        public void EmptyAndSingleValues_AreSentInTheContractsForm()
        {
            using var client = server.LogIn("rules");
            object parameters = DBNull.Value;
            // Show prints null as null, so the printed '' for CommandText and the {''} for Params
            // show that the client sent an empty string and a one-element array holding an empty
            // string.
            client.AS_GetRecords("rules-a", -1, out _, 0, null, ref parameters, ref owner);
            Assert.Equal("", parameters);
            server.AssertPrinted("AS_GetRecords 'rules-a' '-1' '' {''}");
            parameters = 5;
            client.AS_GetRecords("rules-b", -1, out _, 0, "", ref parameters, ref owner);
            Assert.Equal("", parameters);
            server.AssertPrinted("AS_GetRecords 'rules-b' '-1' '' {'5'}");
            Assert.Equal("", client.AS_DataRequest("rules", DBNull.Value));
            Assert.Equal(1, client.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "rules", null, "" }, data);
        }

        [Fact]
        public void ServerFaults_BecomeCOMErrorsWithTheServersText()
        {
            using var stranger = server.Connect();
            object parameters = DBNull.Value;
            var beforeLogin = Assert.Throws<COMException>(() => stranger.AS_GetRecords("p", -1, out _, 0, "", ref parameters, ref owner));
            Assert.Equal("Please log in first (AS_GetRecords)", beforeLogin.Message);
            using var client = server.LogIn("fault");
            Assert.Equal("The program code is empty", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
            // A fault leaves the session usable: GenerarRMT still gets through and returns its
            // one-element count.
            Assert.Equal(1, client.GenerarRMT(new object[] { "still open" }));
        }

        [Fact]
        public void FailedLogins_AndNoServer()
        {
            using var client = server.Connect();
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out object data, out string error));
            Assert.Equal("The password is missing", error);

            var nowhere = new AppServerComClient();
            // FreePort releases the port it found, so this client's connect has nothing to reach.
            nowhere.Set_Appserver("localhost:" + StandIn.FreePort(), "AppServer");
            Assert.Equal(0, nowhere.ProgramLogin(new object[] { "ana", "pw" }, out data, out error));
            Assert.Equal(0, data);
            Assert.Contains("localhost", error);
            // The failed login left the channel faulted.
            var generic = Assert.Throws<COMException>(() => nowhere.Generic(new object[] { "x" }, out _));
            // Once the channel is faulted, the message is the exception's type name followed by
            // Inactivity. Here the two run together, while BuscarFechaServidor's message below
            // puts two spaces between them, and each assert pins its form exactly.
            Assert.Equal("System.ServiceModel.CommunicationObjectFaultedException" + Inactivity, generic.Message);
            var date = Assert.Throws<COMException>(() => nowhere.BuscarFechaServidor());
            Assert.Equal("System.ServiceModel.CommunicationObjectFaultedException  " + Inactivity, date.Message);
            nowhere.Dispose();
        }

        [Fact]
        public void ADroppedChannel_IsRebuiltAndLoggedInAgain()
        {
            // A StandIn of its own, because Stop kills the process and would break the shared
            // fixture for the other tests.
            using var dropped = new StandIn();
            using var reader = dropped.LogIn("reader");
            using var sql = dropped.LogIn("sql");
            var executor = dropped.LogIn("executor");
            using var refused = dropped.Connect();
            refused.ProgramLogin(new object[] { "refused", "" }, out _, out _);
            dropped.Stop();
            // Start reuses Port, so every client's address still points at the new process, whose
            // sessions start with no user and no records.
            dropped.Start();

            object parameters = DBNull.Value;
            Assert.Equal("", reader.AS_GetRecords("p", -1, out int count, 0, "", ref parameters, ref owner));
            Assert.Equal(0, count);
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT @a", "a" }, out object rows, out _));
            Assert.Equal(new object[] { "a" }, rows);
            // The test pins that AS_Execute still throws COMException after the restart.
            Assert.Throws<COMException>(() => executor.AS_Execute("p", "x", ref parameters, ref owner));
            var replay = Assert.Throws<COMException>(() => refused.AS_GetRecords("p", -1, out _, 0, "", ref parameters, ref owner));
            Assert.Equal("The password is missing", replay.Message);
        }
    }
}
