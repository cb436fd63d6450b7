using jCore.Data;
using Npgsql;
using System;

namespace jCore
{
    /// <summary>
    /// Reaches the PostgreSQL database whose connection string is in the environment variable JCORE_CONNECTION.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Runs sql with the given parameters on a connection of its own, and returns what run makes of the command.
        /// </summary>
        public static T Execute<T>(string sql, ParameterCollection param, Func<NpgsqlCommand, T> run)
        {
            using (var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("JCORE_CONNECTION")))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(param.ToArray());
                return run(command);
            }
        }
    }
}
