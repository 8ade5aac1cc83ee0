/*
 * Writes the session's pending event log messages as rows of the EventLog table and gives each new
 * one a sequence number within its Az and Cod pair. For each message whose NrEvento is still 0,
 * the code reads the current maximum NrEvento, tries to insert with max plus one, and on a
 * duplicate-key error reads the maximum again and retries. Once an insert succeeds, the number is
 * stored back on the message. Any failure reaches the caller as a SyncCommandException.
 */
using System;
using System.Data;
using System.Data.Common;
using LorleTec.Core.Extensions;
using One.Core.Extensions;

namespace LorleTec.Sync.Common.Commands
{
	public class EventLogMessagesCommand : SyncCommandBase
	{
		public EventLogMessagesCommand(SyncSessionBase session, string transactionId)
			: base(session, transactionId)
		{ }

		protected override bool ExecuteCommand()
		{
			// With nothing to write, the method returns success without opening a connection.
			if (session.EventLogMessages.Count == 0)
				return true;

			try
			{
				// Disable tracking.
				string connectionString = session.DbConnectionString.Replace(";Application Name=sync 1.0", ";Application Name=sync 1.0-notrack");

				using (DbConnection connection = session.CreateConnection(connectionString))
				{
					connection.Open();

					// Recupero l'ultimo NrEvento, da usare come base su cui generare l'eventuale ulteriore incremento in caso di successo della "INSERT INTO EventLog".
					string sqlNrEvento = "SELECT Max(NrEvento) FROM EventLog WHERE Az = @Az AND Cod = @Cod";
					string sqlInsert = "INSERT INTO EventLog (Az, Cod, NrEvento, DataIns, DataMod, UidIns, UidMod, SyncDis, DataOra, DataOraFine, PartId, Prov, Classe, Categoria, Messaggio, Dettaglio, Vers, Dati) " +
						"VALUES (@Az, @Cod, @NrEvento, @DataIns, @DataMod, @UidIns, @UidMod, @SyncDis, @DataOra, @DataOraFine, @PartId, @Prov, @Classe, @Categoria, @Messaggio, @Dettaglio, @Vers, @Dati)";
					using (DbCommand commandNrEvento = session.CreateCommand(sqlNrEvento))
					using (DbCommand commandInsert = session.CreateCommand(sqlInsert, connection))
					{
						commandNrEvento.AddParameter("@Az", DbType.Int16);
						commandNrEvento.AddParameter("@Cod", DbType.AnsiString, 32);

						commandInsert.AddParameter("@Az", DbType.Int16);
						commandInsert.AddParameter("@Cod", DbType.AnsiString, 32);
						commandInsert.AddParameter("@NrEvento", DbType.Int64);
						commandInsert.AddParameter("@DataIns", DbType.DateTime);
						commandInsert.AddParameter("@DataMod", DbType.DateTime);
						commandInsert.AddParameter("@UidIns", DbType.AnsiString, 20);
						commandInsert.AddParameter("@UidMod", DbType.AnsiString, 20);
						commandInsert.AddParameter("@SyncDis", DbType.Boolean);
						commandInsert.AddParameter("@DataOra", DbType.DateTime);
						commandInsert.AddParameter("@DataOraFine", DbType.DateTime);
						commandInsert.AddParameter("@PartId", DbType.AnsiString, 32);
						commandInsert.AddParameter("@Prov", DbType.AnsiString, 3);
						commandInsert.AddParameter("@Classe", DbType.AnsiString, 10);
						commandInsert.AddParameter("@Categoria", DbType.AnsiString, 20);
						commandInsert.AddParameter("@Messaggio", DbType.AnsiString, 50);
						commandInsert.AddParameter("@Dettaglio", DbType.AnsiString);
						commandInsert.AddParameter("@Vers", DbType.Byte);
						commandInsert.AddParameter("@Dati", DbType.AnsiString);

						foreach (EventLogMessage message in session.EventLogMessages)
						{
							if (message.NrEvento == 0)
							{
								long nrEvento = 0;
								int count = 20;

								// Example: if the maximum is 41, the insert uses 42. If another
								// writer stored 42 first, the duplicate-key error sends the loop
								// back to read 42 and try 43.
								while (true)
								{
									commandNrEvento.SetParameterValue("@Az", session.Az);
									commandNrEvento.SetParameterValue("@Cod", message.Cod);
									object result = commandNrEvento.ExecuteScalar();
									// A null or DBNull maximum means no rows exist for this Az and
									// Cod yet, so numbering starts at 1.
									if (result != null && result != System.DBNull.Value)
										nrEvento = LorleTec.Core.Conversions.ToLong(result);
									nrEvento++;

									commandInsert.SetParameterValue("@Az", session.Az);
									commandInsert.SetParameterValue("@Cod", message.Cod);
									commandInsert.SetParameterValue("@NrEvento", nrEvento);
									commandInsert.SetParameterValue("@DataIns", message.DataOraMessage);
									commandInsert.SetParameterValue("@DataMod", message.DataOraMessage);
									commandInsert.SetParameterValue("@UidIns", "PublisherReplicator");
									commandInsert.SetParameterValue("@UidMod", "PublisherReplicator");
									commandInsert.SetParameterValue("@SyncDis", message.SyncDis);
									commandInsert.SetParameterValue("@DataOra", session.DataSync);
									commandInsert.SetParameterValue("@DataOraFine", DateTime.Now);
									// Trim runs on PartId before it is stored.
									commandInsert.SetParameterValue("@PartId", message.PartId.Trim());
									commandInsert.SetParameterValue("@Prov", message.Prov);
									commandInsert.SetParameterValue("@Classe", message.Classe);
									commandInsert.SetParameterValue("@Categoria", message.Categoria);
									commandInsert.SetParameterValue("@Messaggio", message.Messaggio);
									commandInsert.SetParameterValue("@Dettaglio", message.Dettaglio);
									commandInsert.SetParameterValue("@Vers", message.Vers);
									commandInsert.SetParameterValue("@Dati", message.Dati);
									try
									{
										commandInsert.ExecuteNonQuery();
										break;
									}
									catch (Exception ex)
									{
										// count starts at 20, so there are at most 21 insert
										// attempts: the first plus 20 retries. Any other error, or
										// a duplicate once count reaches 0, is rethrown.
										if (session.IsDuplicateKeyException(ex) && count > 0)
										{
											// Tento di nuovo.
											count--;
										}
										else
										{
											throw;
										}
									}
								}
								// This runs only after a successful insert, because every failed
								// attempt either loops or throws.
								message.NrEvento = nrEvento;
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				// Errors from this method, including exhausted duplicate retries, are wrapped here
				// with the original message and the exception kept as the inner exception.
				throw new SyncCommandException(ex.Message, ex);
			}
		}
	}
}
