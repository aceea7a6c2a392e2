// Part of the application-server stand-in: the operations of one session, over one in-memory
// SQLite database shared by all sessions. Values for SQL are bound as $1, $2… in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KNmFncioBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    class Sesion : IKNmFncioWCF
    {
        static readonly SqliteConnection bd = new SqliteConnection("Data Source=:memory:");
        readonly string usuario;
        readonly string clave;

        public bool Iniciada { get; private set; }

        public Sesion(string usuario, string clave)
        {
            this.usuario = usuario;
            this.clave = clave;
        }

        static Sesion()
        {
            bd.Open();
            Comando("create table bitacora (operacion, dato)").ExecuteNonQuery();
        }

        static SqliteCommand Comando(string sql, params object[] valores)
        {
            SqliteCommand comando = bd.CreateCommand();
            comando.CommandText = sql;
            for (int i = 0; i < valores.Length; i++)
                comando.Parameters.AddWithValue("$" + (i + 1), valores[i] ?? DBNull.Value);
            return comando;
        }

        static object[] Filas(SqliteCommand comando, int maximo)
        {
            List<object> filas = new List<object>();
            using (SqliteDataReader lector = comando.ExecuteReader())
                while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                {
                    object[] fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    // A database NULL goes out as null: DBNull is no known type.
                    filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                }
            return filas.ToArray();
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        static void Bitacora(string operacion, string dato)
        {
            Comando("insert into bitacora (operacion, dato) values ($1, $2)", operacion, dato).ExecuteNonQuery();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Iniciada = pDataIN != null && pDataIN.Length >= 2 && Equals(pDataIN[0], usuario) && Equals(pDataIN[1], clave);
            pDataOUT = Iniciada ? new object[] { usuario } : new object[0];
            pStError = Iniciada ? "" : "Usuario o clave no válidos";
            return Iniciada ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Filas(Comando((string)pDataIN[0], pDataIN.Skip(1).ToArray()), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException error)
            {
                pDataOUT = new object[0];
                pStError = error.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = String.IsNullOrEmpty(CommandText) ? "select * from " + Tabla(ProviderName) : CommandText;
            object[] filas = Filas(Comando(sql), Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string marcas = String.Join(", ", fila.Select((v, i) => "$" + (i + 1)));
                    Comando("insert into " + Tabla(ProviderName) + " values (" + marcas + ")", fila).ExecuteNonQuery();
                }
                catch (SqliteException error)
                {
                    errores.Add(error.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Comando(CommandText, Params as object[] ?? new object[0]).ExecuteNonQuery();
        }

        public object AS_GetProviderNames()
        {
            object[] nombres = Filas(Comando("select name from sqlite_master where type = 'table' order by name"), -1);
            return String.Join(",", nombres.Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            using (SqliteDataReader lector = Comando("select * from " + Tabla(ProviderName)).ExecuteReader())
                return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string columna = (string)((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            object[] filas = Filas(Comando("select * from " + Tabla(ProviderName) + " where " + Tabla(columna) + " = $1", Row), 1);
            return filas.Length == 0 ? null : filas[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Bitacora("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Bitacora("AsignaEmpresa", String.Join(",", pDataIN));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Bitacora("GenerarRMT", String.Join(",", pDataIN));
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(Directory.GetCurrentDirectory(), p + ".exe")).ToArray();
        }
    }
}
