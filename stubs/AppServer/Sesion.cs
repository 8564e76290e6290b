// Stand-in for the application server's session: the contract's operations, computed from their
// input over the server's in-memory SQLite database. Values always go to SQL as @p1, @p2, ...
using KNmRceseBD.ServiceReference;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
    public class Sesion : IKactusService
    {
        private readonly SqliteConnection db;
        private object empresa;
        public string Usuario { get; private set; }

        public Sesion(SqliteConnection db) { this.db = db; }

        private SqliteCommand Comando(string sql, IEnumerable<object> valores)
        {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            int n = 0;
            foreach (object valor in valores) { cmd.Parameters.AddWithValue("@p" + ++n, valor ?? DBNull.Value); }
            return cmd;
        }

        private int Ejecutar(string sql, IEnumerable<object> valores)
        {
            using (SqliteCommand cmd = Comando(sql, valores)) { return cmd.ExecuteNonQuery(); }
        }

        /// <summary>
        /// Each row as an object[] of its values, SQL NULL as null.
        /// </summary>
        private object[] Consultar(string sql, IEnumerable<object> valores)
        {
            List<object> filas = new List<object>();
            using (SqliteCommand cmd = Comando(sql, valores))
            using (SqliteDataReader lector = cmd.ExecuteReader())
            {
                while (lector.Read())
                {
                    object[] fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(fila.Select(v => (v is DBNull) ? null : v).ToArray());
                }
            }
            return filas.ToArray();
        }

        private object[] Columnas(string tabla)
        {
            return Consultar("select name from pragma_table_info(@p1)", new object[] { tabla }).Select(f => ((object[])f)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN?.FirstOrDefault()?.ToString();
            if (string.IsNullOrEmpty(usuario))
            {
                pDataOUT = null;
                pStError = "Se necesita un usuario para ingresar";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor() { return DateTime.Now; }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table'", new object[0]).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) { return Columnas(ProviderName); }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params ?? new object[0]);
            if (Count != -1) { filas = filas.Take(Count).ToArray(); }
            RecsOut = filas.Length;
            return filas;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(CommandText, Params as object[] ?? new[] { Params });
        }

        /// <summary>
        /// Inserts each row of Delta into ProviderName; the result is null when none failed, else
        /// the failed rows.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string valores = string.Join(", ", fila.Select((v, i) => "@p" + (i + 1)));
                    Ejecutar("insert into " + ProviderName + " values (" + valores + ")", fila);
                }
                catch (SqliteException) { fallidas.Add(fila); }
            }
            ErrorCount = fallidas.Count;
            return (fallidas.Count == 0) ? null : fallidas.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Consultar("select * from " + ProviderName + " where " + Columnas(ProviderName)[0] + " = @p1", new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data) { return Data; }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN) { return pDataIN.Length; }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(c => (object)(c + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN) { empresa = pDataIN[0]; }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("insert into salidas values (@p1, @p2, @p3)", new[] { Usuario, empresa, pStCodProg });
        }
    }
}
