using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmFncioBD;
using Xunit;

namespace KNmFncioBD.Tests
{
    /// <summary>
    /// Each test starts the application-server stand-in on a free loopback port and drives the real
    /// KNmFncio as a desktop client does. The stand-in's database is shared, so each test uses its
    /// own table or values.
    /// </summary>
    public class KNmFncioTests
    {
        /// <summary>
        /// Port 0 makes Iniciar pick a free port and return it, and each call starts its own
        /// listener. The returned client is not logged in, so the server faults on every call
        /// except ProgramLogin. An idle limit of 0 means the server never drops the session.
        /// </summary>
        static KNmFncio Conectar(int segundosInactividad = 0)
        {
            int puerto = ServidorAplicacion.Iniciar(0, "admin", "clave", segundosInactividad);
            KNmFncio cliente = new KNmFncio();
            cliente.Set_Appserver("127.0.0.1", puerto.ToString());
            return cliente;
        }

        static KNmFncio ConectarEIngresar(int segundosInactividad = 0)
        {
            KNmFncio cliente = Conectar(segundosInactividad);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "clave" }, out _, out _));
            return cliente;
        }

        /// <summary>
        /// The first element is the SQL text and the rest bind to $1, $2… in order. A failing
        /// statement breaks the assertions, so the test stops there. Each returned row is an object
        /// array.
        /// </summary>
        static object[] Sql(KNmFncio cliente, params object[] datos)
        {
            Assert.Equal(0, cliente.EjecutarSQL(datos, out object salida, out string error));
            Assert.Equal("", error);
            return (object[])salida;
        }

        /// <summary>
        /// The table name is pasted into the SQL unquoted, so it must be a plain identifier.
        /// Because the database is shared, the same name used twice fails at create table.
        /// </summary>
        static KNmFncio ConTabla(string tabla)
        {
            KNmFncio cliente = ConectarEIngresar();
            Sql(cliente, "create table " + tabla + " (codigo, nombre)");
            Sql(cliente, "insert into " + tabla + " values (1, 'Ana'), (2, 'Luis')");
            return cliente;
        }

        /// <summary>
        /// Creates a table whose every insert runs for about a second, and shortens the timeout of
        /// the client's channel below that: the server applies the insert after the call timed out.
        /// </summary>
        static void TablaLenta(KNmFncio cliente, string tabla)
        {
            Sql(cliente, "create table " + tabla + " (codigo, nombre)");
            // The trigger runs a recursive count to five million for every inserted row. A one-row
            // insert therefore takes about a second and a two-row delta about two.
            Sql(cliente, "create trigger " + tabla + "_lento after insert on " + tabla + " begin select count(*) from " +
                "(with recursive c(x) as (select 1 union all select x + 1 from c where x < 5000000) select x from c); end");
            // Reads the private field com of KNmFncio and treats it as the WCF channel. Renaming
            // that field or changing its type breaks every test that uses TablaLenta.
            object canal = typeof(KNmFncio).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromMilliseconds(250);
        }

        [Fact]
        public void ProgramLogin_RechazoYFallaDelServidorAntesDeIngresar()
        {
            KNmFncio cliente = Conectar();
            // The server refuses the call before login, and its fault text comes through as the
            // exception message.
            COMException falla = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", falla.Message);

            Assert.Equal(1, cliente.ProgramLogin(new object[] { "admin", "mala" }, out object salida, out string error));
            Assert.Equal("Usuario o clave no válidos", error);

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "clave" }, out salida, out error));
            // On success the server returns the user name as the only output element.
            Assert.Equal(new object[] { "admin" }, salida);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            KNmFncio cliente = ConectarEIngresar();
            // SQLite computes 3 + 2 and returns integers as long, so the expected value is 5L, not
            // 5.
            Assert.Equal(new object[] { new object[] { 5L, "x" } }, Sql(cliente, "select $1 + 2, $2", 3, "x"));

            // The server catches the SQLite error and returns it as code 1 with its message, not
            // as a fault.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "selec mal" }, out object salida, out string error));
            Assert.Contains("syntax error", error);

            // A statement that timed out after the server ran it is not run again.
            TablaLenta(cliente, "lenta_sql");
            // The 250 ms timeout expires while the trigger is still running, so the client throws.
            // The insert still completes on the server.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "insert into lenta_sql values (1, 'Ana')" }, out salida, out error));
            // A count of 1 shows the client did not retry; a resent insert would make it 2.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(cliente, "select count(*) from lenta_sql"));
        }

        [Fact]
        public void AS_ApplyUpdatesYAS_GetRecords()
        {
            KNmFncio cliente = ConectarEIngresar();
            Sql(cliente, "create table registros (codigo, nombre)");
            object dueno = null;
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The server returns null when no row failed, and the client hands that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("registros", delta, -1, out int errores, ref dueno));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            // A count of 1 stops after the first of the two rows. A null command text makes the
            // server read the whole table. The parameters go in as DBNull and come back as an
            // empty string.
            object filas = cliente.AS_GetRecords("registros", 1, out int cuantos, 0, null, ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, filas);
            Assert.Equal(1, cuantos);
            Assert.Equal("", parametros);

            // A delta that timed out after the server applied it is not sent again.
            TablaLenta(cliente, "lenta_delta");
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("lenta_delta", delta, -1, out errores, ref dueno));
            // Two rows mean the delta was applied once; a resend would leave four.
            Assert.Equal(new object[] { new object[] { 2L } }, Sql(cliente, "select count(*) from lenta_delta"));
        }

        [Fact]
        public void ProveedoresSusParametrosYUnaFila()
        {
            KNmFncio cliente = ConTabla("proveedores");
            object dueno = null;
            // Other tests add tables to the same database, so the name is looked for in the list
            // rather than compared with the whole list.
            Assert.Contains("proveedores", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "codigo", "nombre" }, cliente.AS_GetParams("proveedores", ref dueno));
            // The server matches Row against the table's first column, codigo, so 2 selects the
            // second row.
            Assert.Equal(new object[] { 2L, "Luis" }, cliente.AS_RowRequest("proveedores", 2, 0, ref dueno));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadas()
        {
            KNmFncio cliente = ConTabla("ejecutar");
            object parametros = new object[] { "Eva", 1 };
            object dueno = null;
            // Params carries the bind values $1 = "Eva" and $2 = 1 on the way in. On the way back
            // it holds the number of changed rows, here 1.
            cliente.AS_Execute("ejecutar", "update ejecutar set nombre = $1 where codigo = $2", ref parametros, ref dueno);
            Assert.Equal(1, parametros);
            Assert.Equal(new object[] { new object[] { "Eva" } }, Sql(cliente, "select nombre from ejecutar where codigo = 1"));
        }

        [Fact]
        public void AS_DataRequestYGeneric_EnvianDBNullComoCadenaVacia()
        {
            KNmFncio cliente = ConectarEIngresar();
            // The server echoes Data, so the single empty string shows how DBNull.Value was sent.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("datos", DBNull.Value));
            Assert.Equal(new object[] { "a", 1 }, cliente.AS_DataRequest("datos", new object[] { "a", 1 }));

            // The server returns the length of what it received, 1, and echoes it back.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            KNmFncio cliente = ConectarEIngresar();
            // The server runs in the same process, so its clock is the test's clock; one minute
            // either way allows for slow runs.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAsignaEmpresaYGenerarRMT_QuedanEnLaBitacora()
        {
            KNmFncio cliente = ConectarEIngresar();
            cliente.ActualizarSalidas("PRG01");
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            // The server returns the element count, 2, and logs the elements joined with commas.
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "RMT01", 2026 }));
            // Other sessions write to the same log table, so only this test's values are selected.
            object[] bitacora = Sql(cliente, "select operacion, dato from bitacora where dato in ('PRG01', 'EMP01', 'RMT01,2026')");
            Assert.Equal(new object[] {
                new object[] { "ActualizarSalidas", "PRG01" },
                new object[] { "AsignaEmpresa", "EMP01" },
                new object[] { "GenerarRMT", "RMT01,2026" } }, bitacora);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            KNmFncio cliente = ConectarEIngresar();
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "", "admin", out object salida);
            // The server joins its current directory with the name plus ".exe", which differs
            // between machines, so only the ending is checked.
            Assert.EndsWith("nomina.exe", (string)((object[])salida)[0]);
        }

        [Fact]
        public void SesionCerradaPorInactividad_SeReconectaOSeInforma()
        {
            // With a one-second idle limit, each 1.5 s sleep below lets the server drop the
            // session.
            KNmFncio cliente = ConectarEIngresar(1);
            Thread.Sleep(1500);
            // This call succeeds only if the client opens a new session and logs in again, because
            // a new server session refuses everything but ProgramLogin.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(cliente, "select 1"));

            Thread.Sleep(1500);
            object parametros = new object[] { "x" };
            object dueno = null;
            // The provider name is empty, but the command text is used instead. Params goes in
            // holding a value and is expected back as an empty string.
            object filas = cliente.AS_GetRecords("", -1, out int cuantos, 0, "select 2", ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { 2L } }, filas);
            Assert.Equal("", parametros);

            Thread.Sleep(1500);
            // For Generic, the test expects no reconnection but a COMException whose message ends
            // with the inactivity notice.
            COMException falla = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out _));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", falla.Message);
            // A session that the server dropped is released without an error.
            cliente.Dispose();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmFncio cliente = ConectarEIngresar();
            // Once disposed, the client's channel can no longer be used.
            cliente.Dispose();
            COMException falla = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            // The underlying ObjectDisposedException appears inside the COMException message.
            Assert.Contains("ObjectDisposedException", falla.Message);
        }
    }
}
