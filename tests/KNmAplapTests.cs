using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;
using StandIn = KNmAplapWCF.KNmAplapWCF;

namespace KNmAplapBD.Tests
{
    /// <summary>
    /// Each test drives KNmAplap over net.tcp on loopback against the stand-in's host, opened on a
    /// free port. The stand-in's record of calls is shared, so each test uses values of its own.
    /// </summary>
    public class KNmAplapTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmAplap server = new KNmAplap();
        /// <summary>
        /// ownerData is never set, so it travels as null and every recorded line ends in null.
        /// </summary>
        private object ownerData;

        public KNmAplapTests()
        {
            // Binding port 0 lets the system choose a free port, which is read back and released
            // so that StandIn.Open can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = StandIn.Open(port);
        }

        public void Dispose()
        {
            // DropLink replaces host, so this closes whichever host was opened last.
            host.Close();
        }

        private void LogIn()
        {
            object dataOut;
            string error;
            server.Set_Appserver("127.0.0.1:" + port, "KNmAplapWCF");
            Assert.Equal(0, server.ProgramLogin(new object[] { User(), "secreto" }, out dataOut, out error));
        }

        /// <summary>
        /// With port 40123, for example, this gives usuario40123.
        /// </summary>
        private string User()
        {
            return "usuario" + port;
        }

        /// <summary>
        /// The new host has no session for the client, so its next call meets a dropped link.
        /// </summary>
        private void DropLink()
        {
            host.Close();
            host = StandIn.Open(port);
        }

        /// <summary>
        /// Calls is written from the service's threads under the same lock, and only exact matches
        /// count, so an expected count of 1 also fails if the same call was recorded twice.
        /// </summary>
        private static int Received(string line)
        {
            lock (StandIn.Calls)
                return StandIn.Calls.Count(call => call == line);
        }

        private void Apply(object[] rows)
        {
            int errorCount;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(User(), rows, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            object dataOut;
            string error;
            server.Set_Appserver("127.0.0.1:" + port, "KNmAplapWCF");
            Assert.Equal(0, server.ProgramLogin(new object[] { User(), "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { User(), "secreto" }, (object[])dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, server.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
            Assert.Equal("Usuario no informado", error);

            DropLink();
            Assert.Equal(1, server.ProgramLogin(new object[] { User(), "secreto" }, out dataOut, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void ApplyUpdatesReturnsDBNullForTheServersNull()
        {
            LogIn();
            Apply(new object[] { new object[] { 1, "uno" } });
            Assert.Equal(1, Received("AS_ApplyUpdates('" + User() + "', [[1, 'uno']], 0, null)"));
        }

        [Fact]
        public void GetRecordsWrapsParamsAndHandsBackEmptyText()
        {
            LogIn();
            Apply(new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } });
            int recsOut;

            // The recorded line shows DBNull sent as [''] and the null CommandText as '', and
            // parameters comes back as "".
            object parameters = DBNull.Value;
            object records = server.AS_GetRecords(User(), -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, (object[])records);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal(1, Received("AS_GetRecords('" + User() + "', -1, 0, '', [''], null)"));

            // A Count of 1 goes through Take(1), giving one row; "p" is sent wrapped as ['p'], and
            // "" still comes back.
            parameters = "p";
            server.AS_GetRecords(User(), 1, out recsOut, 0, "texto", ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal(1, Received("AS_GetRecords('" + User() + "', 1, 0, 'texto', ['p'], null)"));
        }

        [Fact]
        public void ServerFaultBecomesComExceptionWithItsText()
        {
            LogIn();
            object parameters = DBNull.Value;
            int recsOut;
            COMException e = Assert.Throws<COMException>(() => server.AS_GetRecords("nadie" + port, -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor desconocido: nadie" + port, e.Message);
        }

        [Fact]
        public void GetProviderNamesListsTheServersProviders()
        {
            LogIn();
            Apply(new object[] { new object[] { 1 } });
            // Contains is used because the list also holds providers made by other tests.
            Assert.Contains(User(), ((string)server.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void DataRequestSendsDBNullAsEmptyTextAndRejectsNonArrays()
        {
            LogIn();
            Assert.Equal(new object[] { User() }, (object[])server.AS_DataRequest("datos", new object[] { User() }));
            Assert.Equal(new object[] { "" }, (object[])server.AS_DataRequest(User(), DBNull.Value));
            Assert.Equal(1, Received("AS_DataRequest('" + User() + "', [''])"));

            // A string is neither an array nor DBNull, and the cast failure is expected in the
            // COMException's message.
            COMException e = Assert.Throws<COMException>(() => server.AS_DataRequest(User(), "texto"));
            Assert.Contains("System.InvalidCastException", e.Message);
        }

        [Fact]
        public void GetParamsReturnsTheServersAnswer()
        {
            LogIn();
            Apply(new object[] { new object[] { 1 }, new object[] { 2 }, new object[] { 3 } });
            Assert.Equal(3, server.AS_GetParams(User(), ref ownerData));
        }

        [Fact]
        public void RowRequestReturnsTheServersAnswer()
        {
            LogIn();
            Assert.Equal(new object[] { 7, User() }, (object[])server.AS_RowRequest("filas", new object[] { 7, User() }, 2, ref ownerData));
        }

        [Fact]
        public void ExecuteReachesTheServer()
        {
            LogIn();
            object parameters = "p";
            server.AS_Execute(User(), "UPDATE t SET a = 1", ref parameters, ref ownerData);
            Assert.Equal(1, Received("AS_Execute('" + User() + "', 'UPDATE t SET a = 1', 'p', null)"));
        }

        [Fact]
        public void GenericReturnsTheServersIntAndData()
        {
            LogIn();
            object dataOut;
            Assert.Equal(2, server.Generic(new object[] { User(), 5 }, out dataOut));
            Assert.Equal(new object[] { User(), 5 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            LogIn();
            // Both processes run on this machine, so a minute either way allows for the round
            // trip.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            LogIn();
            server.ActualizarSalidas(User());
            Assert.Equal(1, Received("ActualizarSalidas('" + User() + "')"));
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsTheServersData()
        {
            LogIn();
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { User(), "PRG02" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { User(), "PRG02" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMTReturnsTheServersInt()
        {
            LogIn();
            Assert.Equal(3, server.GenerarRMT(new object[] { User(), 1, 2 }));
        }

        [Fact]
        public void AsignaEmpresaReachesTheServer()
        {
            LogIn();
            server.AsignaEmpresa(new object[] { User() });
            Assert.Equal(1, Received("AsignaEmpresa(['" + User() + "'])"));
        }

        [Fact]
        public void EjecutarSQLReturnsTheServersIntDataAndError()
        {
            LogIn();
            object dataOut;
            string error;
            Assert.Equal(1, server.EjecutarSQL(new object[] { User() }, out dataOut, out error));
            Assert.Equal(new object[] { User() }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheLink()
        {
            LogIn();
            server.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut));
        }

        [Fact]
        public void DroppedLinkReconnectsOnlyWhereTheCodeRetries()
        {
            LogIn();
            string login = "ProgramLogin(['" + User() + "', 'secreto'])";
            Apply(new object[] { new object[] { 1, "uno" } });
            object parameters = DBNull.Value, dataOut;
            int recsOut;
            string error;

            DropLink();
            // The read succeeds after the drop, and the second login line shows that KNmAplap
            // replayed the stored login before retrying it.
            Assert.Single((object[])server.AS_GetRecords(User(), -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(2, Received(login));

            // A timeout reconnects, but the write is not sent again: the server may have done it.
            DropLink();
            COMException e = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { User() }, out dataOut, out error));
            Assert.StartsWith("System.TimeoutException", e.Message);
            Assert.Equal(3, Received(login));
            Assert.Equal(1, server.EjecutarSQL(new object[] { User() }, out dataOut, out error));

            DropLink();
            // An apply is also not sent again; it throws, though the login is replayed.
            Assert.Throws<COMException>(() => Apply(new object[] { new object[] { 2, "dos" } }));
            Assert.Equal(4, Received(login));

            DropLink();
            Assert.Throws<COMException>(() => server.AS_Execute(User(), "", ref parameters, ref ownerData));

            LogIn();
            DropLink();
            e = Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut));
            Assert.StartsWith("System.TimeoutException", e.Message);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
            // After the fourth login only LogIn's own is recorded, so the test expects neither the
            // failed AS_Execute nor Generic to have logged in again.
            Assert.Equal(5, Received(login));
        }

        [Fact]
        public void RefusedReplayedLoginGivesTheServersText()
        {
            object dataOut;
            string error;
            server.Set_Appserver("127.0.0.1:" + port, "KNmAplapWCF");
            // This login is refused because its user is empty, yet it is still the one that
            // KNmAplap replays after the drop.
            server.ProgramLogin(new object[] { "", User() }, out dataOut, out error);
            DropLink();
            object parameters = DBNull.Value;
            int recsOut;
            COMException e = Assert.Throws<COMException>(() => server.AS_GetRecords(User(), -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Usuario no informado", e.Message);
        }
    }
}
