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
            if(string.IsNullOrEmpty(connectionString)) throw new ApplicationException("Connection string is empty");
            this.connectionString = connectionString;
        }

        public void ExecuteSqlWithoutResults(string sql, params SqlParameter[] queryParams)
        {
            //force transaction isolation level:
            sql = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT; " + sql;
            SqlConnection SqlConnection = new SqlConnection(_connectionString);
            SqlCommand SqlCommand = new SqlCommand();
            SqlCommand.CommandText = sql;
            SqlCommand.CommandType = CommandType.Text;
            SqlCommand.Connection = SqlConnection;

            foreach (SqlParameter SqlParameter in queryParams)SqlCommand.Parameters.Add(SqlParameter);
            if (SqlConnection.State != ConnectionState.Open) { if (SqlConnection.State != ConnectionState.Closed) SqlConnection.Close(); SqlConnection.Open(); };
            try { SqlCommand.ExecuteNonQuery(); }
            finally { SqlConnection.Close(); }
        }

        public String ExecuteSqlWithSingleResult(string sql, params SqlParameter[] queryParams)
        {
            //force transaction isolation level:
            sql = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT; " + sql;
            SqlConnection SqlConnection = new SqlConnection(_connectionString);
            SqlCommand SqlCommand = new SqlCommand();
            SqlCommand.CommandText = sql;
            SqlCommand.CommandType = CommandType.Text;
            SqlCommand.Connection = SqlConnection;

            foreach (SqlParameter SqlParameter in queryParams)
                SqlCommand.Parameters.Add(SqlParameter);
            if (SqlConnection.State != ConnectionState.Open)
            {
                if (SqlConnection.State != ConnectionState.Closed) SqlConnection.Close();
                SqlConnection.Open();
            };
            object result;
            try { result = SqlCommand.ExecuteScalar(); }
            finally { SqlConnection.Close(); }
            return Convert.ToString(result);
        }

        public List<object[]> ExecuteSqlWithMultipleResults(string sql, params SqlParameter[] queryParams)
        {
            //force transaction isolation level:
            sql = "SET TRANSACTION ISOLATION LEVEL SNAPSHOT; " + sql;
            List<Object[]> list = new List<Object[]>();
            SqlConnection SqlConnection = new SqlConnection(_connectionString);
            SqlCommand SqlCommand = new SqlCommand();

            SqlCommand.CommandText = sql;
            SqlCommand.CommandType = CommandType.Text;
            SqlCommand.Connection = SqlConnection;
            foreach (SqlParameter SqlParameter in queryParams) SqlCommand.Parameters.Add(SqlParameter);
            if (SqlConnection.State != ConnectionState.Open) { if (SqlConnection.State != ConnectionState.Closed) SqlConnection.Close(); SqlConnection.Open(); };
            SqlDataReader SqlDataReader = null;
            try
            {
                SqlDataReader = SqlCommand.ExecuteReader();
                while (SqlDataReader.HasRows && SqlDataReader.Read())
                {
                    Object[] valores = new Object[SqlDataReader.FieldCount];
                    SqlDataReader.GetValues(valores);
                    list.Add(valores);
                };
            }
            finally
            {
                if (SqlDataReader != null) SqlDataReader.Close();
                SqlConnection.Close();
            }
            return list;
        }
    }
}
