/*
 * Reads and writes budget rows identified by company, agent code and budget code. GetBudget finds
 * the budget whose date range covers a given day and returns its amount and remaining value
 * through ref parameters. The public UpdateResiduo and RestoreResiduo take a document entity,
 * derive a remaining value from it and pass it to the private overload, which writes it back.
 */
using System;
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using LorleTec.Core;
using LorleTec.Core.Data;

namespace BriraRa.Repositories
{
	public class BudgetRepository : OneRepository<Budget, BudgetKey>
	{
		public BudgetRepository(OneStorage storage) : base(storage)
		{
		}

		/// <summary>
		/// Three outcomes: true with both refs set from the matching row; false with the refs left
		/// as passed when no range covers the day; false with both refs zeroed when codage or cod
		/// is empty or dataval is DateTime.MinValue.
		/// </summary>
		public bool GetBudget(string codage, string cod, DateTime dataval, ref decimal budget, ref decimal residuo)
		{
			try
			{
				if (codage != "" && cod != "" && dataval != DateTime.MinValue)
				{
					// data indicata è tra daData e aData
					string query = "SELECT budget, residuo FROM Budget WHERE ";
					query += "Az = @p1 AND ";
					query += "CodAge = @p2 AND ";
					query += "Cod = @p3 AND ";
					// Only the first row is read, so when ranges overlap the one ending soonest
					// wins; for 15 March, ranges ending 30 June and 31 December both match and the
					// 30 June row is used.
					query += "(DaData <= @p4 AND AData >= @p5) ORDER BY AData ASC";

					using (var cmd = storage.CreateCommand())
					{
						cmd.CommandText = query;
						cmd.AddParameter("@p1", System.Data.DbType.Int16);
						cmd.AddParameter("@p2", System.Data.DbType.String, 5);
						cmd.AddParameter("@p3", System.Data.DbType.String, 5);
						cmd.AddParameter("@p4", System.Data.DbType.Date);
						cmd.AddParameter("@p5", System.Data.DbType.Date);
						// The company comes from the current profile, not from the caller.
						cmd.SetParameterValue("@p1", Application.Current.CurrentProfile.CodAz);
						cmd.SetParameterValue("@p2", codage);
						cmd.SetParameterValue("@p3", cod);
						cmd.SetParameterValue("@p4", dataval.Date);
						cmd.SetParameterValue("@p5", dataval.Date);

						using (var reader = cmd.ExecuteReader())
						{
							if (reader.Read())
							{
								budget = reader.ToDecimal("budget");
								residuo = reader.ToDecimal("residuo");

								return true;
							}
							else
							{
								return false;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			// Reached only when the input guard fails.
			budget = 0;
			residuo = 0;
			return false;
		}

		/// <summary>
		/// The WHERE has no date condition, so every budget row for that company, agent and budget
		/// code gets the same residuo, whatever its date range.
		/// </summary>
		void UpdateResiduo(short codAz, string codage, string cod, decimal residuo)
		{
			string query = "UPDATE Budget SET residuo=@p1";
			query += " WHERE Az=@p2 AND CodAge=@p3 AND Cod=@p4";

			using (var cmd = storage.CreateCommand())
			{
				cmd.AddParameter("@p1", System.Data.DbType.Double);
				cmd.AddParameter("@p2", System.Data.DbType.Int16);
				cmd.AddParameter("@p3", System.Data.DbType.String, 5);
				cmd.AddParameter("@p4", System.Data.DbType.String, 5);

				cmd.SetParameterValue("@p1", residuo);
				cmd.SetParameterValue("@p2", codAz);
				cmd.SetParameterValue("@p3", codage);
				cmd.SetParameterValue("@p4", cod);

				cmd.CommandText = query;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Does nothing without a budget code; otherwise writes BudgetResiduo plus the original
		/// TotOmag, e.g. 200 + 50 gives 250.
		/// </summary>
		public void UpdateResiduo(DocTesEntity entity)
		{
			if (!string.IsNullOrEmpty(entity.CodBudget))
			{
				UpdateResiduo(entity.Key.Az, entity.CodAge, entity.CodBudget, entity.BudgetResiduo + entity.OriginalValue.TotOmag);
			}
		}

		/// <summary>
		/// Writes exactly the same value as UpdateResiduo(DocTesEntity).
		/// </summary>
		public void RestoreResiduo(DocTesEntity entity)
		{
			if (!string.IsNullOrEmpty(entity.CodBudget))
			{
				UpdateResiduo(entity.Key.Az, entity.CodAge, entity.CodBudget, entity.BudgetResiduo + entity.OriginalValue.TotOmag);
			}
		}
	}
}
