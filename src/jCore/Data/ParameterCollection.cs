using Npgsql;
using System;
using System.Collections.Generic;

namespace jCore.Data
{
    /// <summary>
    /// The input parameters of one command. Each name is a column, and a null value is sent as NULL.
    /// </summary>
    public class ParameterCollection : List<NpgsqlParameter>
    {
        public void AddSqlInputParameter(string name, object value)
        {
            Add(new NpgsqlParameter(name, value ?? DBNull.Value));
        }
    }
}
