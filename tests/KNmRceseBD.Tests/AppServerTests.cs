/*
 * Drives KNmRcese end to end against an in-process Servidor: the constructor finds a free loopback
 * port, starts a server there, points the client at it and logs in, and Dispose stops the server.
 * xUnit builds a new instance for each test, so each test gets its own server and its own
 * in-memory database, which starts with only the empty salidas table. Rows come back as object[]
 * arrays of column values, with SQLite integers as long.
 */
using AppServer;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRceseBD.Tests
{
    /// <summary>
    /// Each test starts the stand-in server on a free loopback port and drives KNmRcese as a COM
    /// client would, logged in as "ana".
    /// </summary>
    public class AppServerTests : IDisposable
    {
        private readonly int puerto;
        /// <summary>
        /// Not readonly because the restart test swaps in a new server on the same port; Dispose
        /// then stops the new one.
        /// </summary>
        private Servidor servidor;
        private readonly KNmRcese cliente = new KNmRcese();
        private object owner = null;

        public AppServerTests()
        {
            // Port 0 lets the system pick a free port; the listener stops at once so Servidor can
            // bind that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = new Servidor(puerto);
            cliente.Set_Appserver("localhost:" + puerto, "KNmRceseWCF");
            object datos;
            string error;
            // The server refuses every operation but ProgramLogin on a session with no user, so
            // each test starts logged in.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
        }

        public void Dispose() { servidor.Detener(); }

        private object[] Filas(string sql, params object[] valores)
        {
            object filas;
            string error;
            object[] pDataIN = new object[valores.Length + 1];
            pDataIN[0] = sql;
            valores.CopyTo(pDataIN, 1);
            Assert.Equal(0, cliente.EjecutarSQL(pDataIN, out filas, out error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLoginSinUsuarioDevuelveUnoConElTexto()
        {
            object datos;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Contains("usuario", error);
        }

        [Fact]
        public void EjecutarSQLDevuelveLasFilasOElError()
        {
            // 2 + 3 is 5, and SQLite hands integers back as long, hence 5L.
            Assert.Equal(new object[] { new object[] { 5L, "x" } }, Filas("select @p1 + @p2, @p3", 2, 3, "x"));
            object filas;
            string error;
            // A bad statement is not a fault: the call returns 1, an empty row array and the
            // SQLite message.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select * from nada" }, out filas, out error));
            Assert.Empty((object[])filas);
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void AS_GetRecordsLimitaPorCountYEnvuelveUnValorSuelto()
        {
            // A single value instead of an array goes in as Params; Count 2 keeps two of the three
            // rows, 10 and 20.
            object parametros = 10;
            int recsOut;
            object filas = cliente.AS_GetRecords("", 2, out recsOut, 0, "with t(x) as (values (1), (2), (3)) select x * @p1 from t", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 10L }, new object[] { 20L } }, (object[])filas);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdatesInsertaLasFilasYDevuelveDBNull()
        {
            int errores;
            object resultado = cliente.AS_ApplyUpdates("salidas", new object[] { new object[] { "luis", "E1", "NM001" } }, 0, out errores, ref owner);
            // No row failed, so the server's null arrives here as DBNull.Value.
            Assert.Equal(DBNull.Value, resultado);
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { "luis", "E1", "NM001" } }, Filas("select * from salidas"));
        }

        [Fact]
        public void AS_ExecuteDevuelveLasFilasCambiadasEnParams()
        {
            // The three values fill @p1 to @p3, and Params comes back as the number of rows
            // inserted, 1.
            object parametros = new object[] { "luis", "E1", "NM001" };
            cliente.AS_Execute("salidas", "insert into salidas values (@p1, @p2, @p3)", ref parametros, ref owner);
            Assert.Equal(1, parametros);
            Assert.Single(Filas("select * from salidas where usuario = @p1", "luis"));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParamsDescribenLasTablas()
        {
            // The fresh database holds only salidas, so the comma-joined list is that one name.
            Assert.Equal("salidas", cliente.AS_GetProviderNames());
            Assert.Equal(new object[] { "usuario", "empresa", "programa" }, (object[])cliente.AS_GetParams("salidas", ref owner));
        }

        [Fact]
        public void AS_RowRequestDevuelveLaFilaDeLaClave()
        {
            Filas("insert into salidas values ('luis', 'E1', 'NM001'), ('eva', 'E2', 'NM002')");
            // The key is the first column, usuario, so "eva" picks the second row.
            Assert.Equal(new object[] { "eva", "E2", "NM002" }, (object[])cliente.AS_RowRequest("salidas", "eva", 0, ref owner));
        }

        [Fact]
        public void AS_DataRequestEnviaDBNullComoCadenaVacia()
        {
            // AS_DataRequest echoes its data; a DBNull goes out as an empty string inside a
            // one-item array.
            Assert.Equal(new object[] { "" }, (object[])cliente.AS_DataRequest("salidas", DBNull.Value));
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaHoraDelServidor()
        {
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenericDevuelveLaCuentaYLosDatos()
        {
            object datos;
            Assert.Equal(2, cliente.Generic(new object[] { 1, "b" }, out datos));
            Assert.Equal(new object[] { 1, "b" }, (object[])datos);
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveUnaRutaPorPrograma()
        {
            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-x", "A", "ana", out rutas);
            Assert.Equal(new object[] { "NM001.exe -x", "NM002.exe -x" }, (object[])rutas);
        }

        [Fact]
        public void GenerarRMTDevuelveLaCuenta()
        {
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ActualizarSalidasGuardaUsuarioEmpresaYPrograma()
        {
            // The company sits in the server session and the user comes from the login, giving
            // ana, E7, NM001.
            cliente.AsignaEmpresa(new object[] { "E7" });
            cliente.ActualizarSalidas("NM001");
            Assert.Equal(new object[] { new object[] { "ana", "E7", "NM001" } }, Filas("select * from salidas"));
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { 1 }));
        }

        [Fact]
        public void Set_AppserverDeNuevoCierraLaConexionAnterior()
        {
            cliente.Set_Appserver("localhost:" + puerto, "KNmRceseWCF");
            // Polls up to 50 × 100 ms for the old connection to close; zero also means the new
            // channel waits for its first call to connect.
            for (int i = 0; i < 50 && servidor.Conexiones > 0; i++) { System.Threading.Thread.Sleep(100); }
            Assert.Equal(0, servidor.Conexiones);
        }

        [Fact]
        public void UnFaultDelServidorLlegaComoCOMExceptionConSuTexto()
        {
            KNmRcese otro = new KNmRcese();
            otro.Set_Appserver("localhost:" + puerto, "KNmRceseWCF");
            COMException ex = Assert.Throws<COMException>(() => otro.GenerarRMT(new object[] { 1 }));
            Assert.Equal("La sesión no tiene login", ex.Message);
        }

        [Fact]
        public void TrasReiniciarElServidorSoloAS_GetRecordsReconecta()
        {
            // The new server starts with fresh sessions and database; the client's old connection
            // is closed.
            servidor.Detener();
            servidor = new Servidor(puerto);
            object parametros = new object[] { 4 };
            Assert.Throws<COMException>(() => cliente.AS_Execute("", "select @p1", ref parametros, ref owner));
            int recsOut;
            // parametros still holds {4}, so the query gives 4 * 2 = 8 over a new connection.
            object filas = cliente.AS_GetRecords("", -1, out recsOut, 0, "select @p1 * 2", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 8L } }, (object[])filas);
        }
    }
}
