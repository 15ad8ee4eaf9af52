// Stand-in for the maker's WelbelioDataTransfer library: ODBC database access through System.Data.Odbc.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace WelbelioDataTransfer
{
    public class AdtOdbc2 : IDisposable
    {
        private OdbcConnection connection;

        public void connect(string serverName, string userID, string password, string database, bool trustedConnection, string driver = "{SQL Server}")
        {
            string connectionString = string.Format("Driver={0};Server={1};Database={2};", driver, serverName, database);
            if (trustedConnection)
                connectionString += "Trusted_Connection=Yes;";
            else
                connectionString += string.Format("Uid={0};Pwd={1};", userID, password);

            connection = new OdbcConnection(connectionString);
            connection.Open();
        }

        public DataTable getDataTable(string sql, List<OdbcParameter> parameters = null)
        {
            using (OdbcCommand command = createCommand(sql, parameters))
            using (OdbcDataAdapter adapter = new OdbcDataAdapter(command))
            {
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);
                return dataTable;
            }
        }

        public void executeQuery(string sql, List<OdbcParameter> parameters)
        {
            using (OdbcCommand command = createCommand(sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        public int? getIntNullable(string sql)
        {
            DataTable dataTable = getDataTable(sql);
            if (dataTable.Rows.Count == 0 || dataTable.Rows[0].IsNull(0))
                return null;

            return Convert.ToInt32(dataTable.Rows[0][0]);
        }

        public void disconnect()
        {
            if (connection != null)
                connection.Close();
        }

        public void Dispose()
        {
            disconnect();
        }

        private OdbcCommand createCommand(string sql, List<OdbcParameter> parameters)
        {
            OdbcCommand command = new OdbcCommand(sql, connection);
            if (parameters != null)
            {
                //parametry w kolejnosci znacznikow ?
                foreach (OdbcParameter parameter in parameters)
                    command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
