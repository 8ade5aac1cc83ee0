/*
 * Base for commands that set one option value in the Opzioni table, keyed by the session's company
 * (Azienda) plus the Fam and Nome the subclass supplies. It first tries an UPDATE of Val. Only
 * when no row was affected does it insert a new row with a generated Id, a fresh Guid, "system"
 * user stamps, Tipo 5, and the subclass's Ambito and KeyValue. Subclasses provide only the four
 * abstract properties.
 */
using System;
using System.Data;
using LorleTec.Core;
using LorleTec.Core.Extensions;
using One.Core.Extensions;

namespace LorleTec.Sync.Common.Commands
{
    public abstract class UpdateOpzioniCommand : SyncCommandBase
    {
        public UpdateOpzioniCommand(SyncSessionBase session, string transactionId) : base(session, transactionId)
        {
        }

        #region Properties

        abstract protected string Fam
        {
            get;
        }

        abstract protected string Nome
        {
            get;
        }

        abstract protected string Ambito
        {
            get;
        }

        abstract protected string KeyValue
        {
            get;
        }

        #endregion Properties

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                int num = 0;

                // tentativo di update del record
                var sql = $"UPDATE Opzioni SET Val = {Conversions.ToSql(this.KeyValue)} WHERE Azienda = {Conversions.ToSql(session.Az)} AND Fam = {Conversions.ToSql(this.Fam)} AND Nome = {Conversions.ToSql(this.Nome)}";

                using (var cmd = session.CreateCommand(sql))
                {
                    num = cmd.ExecuteNonQuery();
                }

                // se non c'era allora inserisco un record
                if (num == 0)
                {
                    // Zero rows updated means no option row exists for this company, Fam and Nome,
                    // so one is inserted. The UPDATE does not filter on Ambito, so Ambito matters
                    // only for new rows.
                    sql = "insert into opzioni (Id, Guid, StaRec, VerRec, DataIns, DataMod, UidIns, UidMod, Fam, Nome, Area, Azienda, " +
                        "Dispositivo, Username, Ambito, Tipo, Val) values (@Id, @Guid, 0, null, @DataIns, @DataMod, @UidIns, @UidMod, @Fam, @Nome, null, @Azienda, " +
                        "null, null, @Ambito, 5, @Val)";

                    using (var cmd = session.CreateCommand(sql))
                    {
                        // The Id comes from string hash codes of Ambito, Fam, Azienda and Nome,
                        // and hash codes may differ between runtimes.
                        cmd.AddParameter("@Id", DbType.Int64).Value = CalculateNewId($"{this.Ambito}|{this.Fam}|{(int)session.Az}", this.Nome);
                        cmd.AddParameter("@Guid", DbType.Guid).Value = Guid.NewGuid();
                        cmd.AddParameter("@DataIns", DbType.DateTime).Value = DateTime.Now;
                        cmd.AddParameter("@DataMod", DbType.DateTime).Value = DateTime.Now;
                        cmd.AddParameter("@UidIns", DbType.String).Value = "system";
                        cmd.AddParameter("@UidMod", DbType.String).Value = "system";
                        // Null values from subclasses are stored as empty strings rather than
                        // NULL.
                        cmd.AddParameter("@Fam", DbType.String).Value = this.Fam ?? "";
                        cmd.AddParameter("@Nome", DbType.String).Value = this.Nome ?? "";
                        cmd.AddParameter("@Azienda", DbType.Int16).Value = session.Az;
                        cmd.AddParameter("@Ambito", DbType.String).Value = Ambito ?? "";
                        cmd.AddParameter("@Val", DbType.String).Value = this.KeyValue ?? "";

                        num = cmd.ExecuteNonQuery();
                    }
                }

                // Returns true whether the row was updated or inserted; any database error
                // surfaces as SyncCommandException.
                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion Methods

        /// <summary>
        /// Adds the two string hash codes. The sum is computed in int and then widened to long, so
        /// the Id stays within the int range. Example: the key text "|SYS|1" for a null Ambito and
        /// company 1 is hashed together with Nome, and hash codes 10 and -3 give Id 7.
        /// </summary>
        private long CalculateNewId(string ambito, string nome)
        {
            int ambitoHashCode = 0;

            if (ambito != null)
            {
                ambitoHashCode = ambito.GetHashCode();
            }

            int nomeHashCode = nome.GetHashCode();
            return ambitoHashCode + nomeHashCode;
        }
    }
}
