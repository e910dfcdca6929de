/*
 * Runs SQL text against SQL Server through three helpers that differ only in what they return:
 * nothing, one value as a string, or every row as an object array. Each call creates its own
 * connection and command from the stored connection string, adds a snapshot isolation prefix and
 * the given parameters, then executes and closes the connection in a finally block. No state is
 * kept between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
namespace syrevik.database {
    public class Db {

        private string _connectionString;
        public string connectionString {
            get{ return _connectionString; }
            set{ _connectionString = value; }
        }

        public Db(string connectionString){
            // Null or empty strings are rejected, so every call starts with a non-empty connection
            // string.
            if(string.IsNullOrEmpty(connectionString)) throw new ApplicationException("Connection string is empty");
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The isolation prefix runs in the same batch as the caller's SQL, so the database must
        /// have snapshot isolation enabled.
        /// </summary>
        public void ExecuteSqlWithoutResults(string sql, params SqlParameter[] queryParams)
        {
            //force transaction isolation level:
            sql = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT; " + sql;
            SqlConnection connection = new SqlConnection(_connectionString);
            SqlCommand command = new SqlCommand();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;
            command.Connection = connection;

            foreach (SqlParameter parameter in queryParams)command.Parameters.Add(parameter);
            // A new connection starts Closed, so this normally just opens it.
            if (connection.State != ConnectionState.Open) { if (connection.State != ConnectionState.Closed) connection.Close(); connection.Open(); }
            try { command.ExecuteNonQuery(); }
            finally { connection.Close(); }
        }

        public String ExecuteSqlWithSingleResult(string sql, params SqlParameter[] queryParams)
        {
            //force transaction isolation level:
            sql = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT; " + sql;
            SqlConnection connection = new SqlConnection(_connectionString);
            SqlCommand command = new SqlCommand();
            command.CommandText = sql;
            command.CommandType = CommandType.Text;
            command.Connection = connection;

            foreach (SqlParameter parameter in queryParams)
                command.Parameters.Add(parameter);
            if (connection.State != ConnectionState.Open)
            {
                if (connection.State != ConnectionState.Closed) connection.Close();
                connection.Open();
            }
            object result;
            // ExecuteScalar returns the first column of the first row. Convert.ToString turns no
            // row or a database NULL into an empty string, so a count of 3 comes back as "3".
            try { result = command.ExecuteScalar(); }
            finally { connection.Close(); }
            return Convert.ToString(result);
        }

        public List<object[]> ExecuteSqlWithMultipleResults(string sql, params SqlParameter[] queryParams)
        {
            //force transaction isolation level:
            sql = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT; " + sql;
            List<Object[]> list = new List<Object[]>();
            SqlConnection connection = new SqlConnection(_connectionString);
            SqlCommand command = new SqlCommand();

            command.CommandText = sql;
            command.CommandType = CommandType.Text;
            command.Connection = connection;
            foreach (SqlParameter parameter in queryParams) command.Parameters.Add(parameter);
            if (connection.State != ConnectionState.Open) { if (connection.State != ConnectionState.Closed) connection.Close(); connection.Open(); }
            SqlDataReader reader = null;
            try
            {
                reader = command.ExecuteReader();
                // Only the first result set is read. Each row is copied into a new array sized to
                // the column count, and no rows gives an empty list.
                while (reader.HasRows && reader.Read())
                {
                    Object[] valores = new Object[reader.FieldCount];
                    reader.GetValues(valores);
                    list.Add(valores);
                }
            }
            finally
            {
                // The reader is null only if ExecuteReader itself threw.
                if (reader != null) reader.Close();
                connection.Close();
            }
            return list;
        }
    }
}
