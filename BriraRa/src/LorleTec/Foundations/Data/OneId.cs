/*
 * Produces 64-bit ids by calling the database function [dbo].[OneNewId] with az, the device id,
 * the application id and the next value of a per-table sequence named tableName + "Sequence". The
 * DataSourceInfo overload opens its own connection through Configuration.Default.DatabaseFactory
 * and disposes it afterwards; the connection overload expects an already open connection and an
 * optional transaction. If the query fails with a DbException whose message contains the sequence
 * name, the stored procedure [dbo].[PrCreateSequence] is run and the value it returns takes the
 * place of NEXT VALUE FOR.
 */
using System;
using System.Data;
using System.Data.Common;

namespace LorleTec.Foundations.Data
{
    public class OneId
    {
        public static long NextId(DataSourceInfo dataSourceInfo, string tableName, short az, short appId, short deviceId)
        {
            // The connection lives only for this one id.
            using (var conn = Configuration.Default.DatabaseFactory.CreateConnection(dataSourceInfo))
            {
                conn.Open();
                return NextId(conn, tableName, az, appId, deviceId);
            }
        }

        /// <summary>
        /// All three numeric arguments are range-checked before tableName, so a bad az is reported
        /// even when the name is empty. The limits are az 0–255, appId 0–15, deviceId 0–4095.
        /// </summary>
        public static long NextId(IDbConnection connection, string tableName, short az, short appId, short deviceId, IDbTransaction transaction = null)
        {
            if (az < 0 || az > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(az), "L'id azienda deve essere tra 0 e 255.");
            }

            if (appId < 0 || appId > 15)
            {
                throw new ArgumentOutOfRangeException(nameof(appId), "L'application id deve essere tra 0 e 15.");
            }

            if (deviceId < 0 || deviceId > 4095)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceId), "Il device id deve essere tra 0 e 4095.");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException(nameof(tableName), "Il nome della tabella non può essere nullo o vuoto.");
            }

            var sequenceName = tableName + "Sequence";
            // Only the sequence name is spliced into the text, inside brackets with each ]
            // doubled, e.g. table "Ord]x" gives [Ord]]xSequence]; the ids go in as parameters.
            // Note the SQL order is az, deviceId, appId, unlike the method's.
            var oneIdExpr = $"SELECT [dbo].[OneNewId] (@az, @deviceId, @appId, NEXT VALUE FOR [{sequenceName.Replace("]", "]]")}])";
            long result = 0;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = oneIdExpr;
                cmd.Transaction = transaction;

                var p = cmd.CreateParameter();
                p.ParameterName = "@az";
                p.Value = az;
                cmd.Parameters.Add(p);

                p = cmd.CreateParameter();
                p.ParameterName = "@deviceId";
                p.Value = deviceId;
                cmd.Parameters.Add(p);

                p = cmd.CreateParameter();
                p.ParameterName = "@appId";
                p.Value = appId;
                cmd.Parameters.Add(p);

                try
                {
                    // The scalar is cast straight to long, so the function must return bigint.
                    result = (long)cmd.ExecuteScalar();
                }
                catch (DbException ex)
                {
                    //Controllo presenza sequence
                    if (ex.Message.Contains(sequenceName))
                    {
                        // Reached only when the error message names the sequence; any other
                        // DbException is rethrown unchanged below.
                        var sequence = CallProcCreateSequence(connection, transaction, tableName);
                        using (var cmdSeqVal = connection.CreateCommand())
                        {
                            cmdSeqVal.CommandText = "SELECT [dbo].[OneNewId] (@az, @deviceId, @appId, @sequenceValue)";
                            cmdSeqVal.Transaction = transaction;

                            p = cmd.CreateParameter();
                            p.ParameterName = "@az";
                            p.Value = az;
                            cmdSeqVal.Parameters.Add(p);

                            p = cmd.CreateParameter();
                            p.ParameterName = "@deviceId";
                            p.Value = deviceId;
                            cmdSeqVal.Parameters.Add(p);

                            p = cmd.CreateParameter();
                            p.ParameterName = "@appId";
                            p.Value = appId;
                            cmdSeqVal.Parameters.Add(p);

                            p = cmd.CreateParameter();
                            p.ParameterName = "@sequenceValue";
                            // The procedure's output value stands in for NEXT VALUE FOR, so this
                            // id is built from the value it returns.
                            p.Value = sequence;
                            cmdSeqVal.Parameters.Add(p);

                            result = (long)cmdSeqVal.ExecuteScalar();
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return result;
        }

        private static long CallProcCreateSequence(IDbConnection connection, IDbTransaction transaction, string modelName)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[PrCreateSequence]";
                cmd.Transaction = transaction;

                var par = cmd.CreateParameter();
                par.ParameterName = "@tablename";
                par.Value = modelName;
                cmd.Parameters.Add(par);

                var par2 = cmd.CreateParameter();
                par2.ParameterName = "@nextSequenceId";
                par2.DbType = DbType.Int64;
                par2.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(par2);

                cmd.ExecuteNonQuery();

                // The output value is only filled in after ExecuteNonQuery returns.
                return (long)par2.Value;
            }
        }
    }
}
