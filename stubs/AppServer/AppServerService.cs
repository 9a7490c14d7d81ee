// Stand-in for the application server, which can't be had here: answers each operation of the
// contract from its input, on one in-memory SQLite database that all sessions share under a lock.
using System;
using System.Collections.Generic;
using System.Linq;
using KFdArconBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    internal class AppServerService : IAppServerService
    {
        private static readonly SqliteConnection database = Open();
        private readonly int session;
        private bool loggedIn;
        private object company;

        public AppServerService(int session)
        {
            this.session = session;
        }

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs sql with values bound to $1, $2, ... in order and returns at most max rows (all when
        /// max is negative), each an object[] in which NULL is null.
        /// </summary>
        private static object[] Query(string sql, object[] values, int max = -1)
        {
            lock (database)
            {
                using (SqliteCommand command = database.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("$" + (i + 1), values[i] ?? DBNull.Value);
                    List<object> rows = new List<object>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while ((max < 0 || rows.Count < max) && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        private static object[] FirstColumn(object[] rows)
        {
            return rows.Select(row => ((object[])row)[0]).ToArray();
        }

        public void CheckLogin()
        {
            if (!loggedIn) throw new InvalidOperationException("The session has not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = new object[0];
                pStError = "A user and a password are required";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { pDataIN[0], session };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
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

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Query(CommandText == "" ? "select * from " + ProviderName : CommandText, Params ?? new object[0], Count);
            RecsOut = rows.Length;
            return rows;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("insert into " + ProviderName + " values (" + string.Join(", ", row.Select((v, i) => "$" + (i + 1))) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetProviderNames()
        {
            return FirstColumn(Query("select name from sqlite_master where type = 'table'", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return FirstColumn(Query("select name from pragma_table_info($1)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Query("select * from " + ProviderName + " where rowid = $1", new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }
    }
}
