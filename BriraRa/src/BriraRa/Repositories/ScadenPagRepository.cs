/*
 * Reads and saves ScadenPag rows through the repository base. Each query method takes the query
 * builder's select command for ScadenPag, appends SQL conditions, adds typed parameters, fills
 * them from a key, and hands the command to the base GetAll. Any exception is rethrown as a
 * ReadEntityException. Four of the five queries use the company where clause, which already
 * supplies the Az parameter; the join query writes its own WHERE and adds Az itself.
 * CreateOrUpdate numbers new rows from a TbNum counter and refreshes the linked document's paid
 * amount inside one transaction scope, while UpdateDocScadenPags detaches or deletes the rows that
 * point at a document.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using One.Core.Data;
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class ScadenPagRepository : OneRepository<ScadenPag, ScadenPagKey>
    {
        public ScadenPagRepository(OneStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Returns the payment rows recorded against one instalment, matching all six instalment
        /// key fields of scaden plus its company.
        /// </summary>
        public IEnumerable<ScadenPag> GetAll(Scaden scaden)
        {
            try
            {
                using (var cmd = queryBuilder.GetSelectCommand(storage, typeof(ScadenPag), WhereClauseTypes.Company))
                {
                    // The appended conditions narrow the company select to the single
                    // instalment identified by the full key of scaden.
                    cmd.CommandText += " AND ScaAnno = @ScaAnno AND ScaSerie = @ScaSerie AND ScaNum = @ScaNum AND ScaRata = @ScaRata AND AnaTipo = @AnaTipo AND AnaCod = @AnaCod;";

                    // The parameters are declared with their types only; their values are assigned
                    // below, after the SQL text is complete.
                    cmd.AddParameter("ScaAnno", DbType.Int16);
                    cmd.AddParameter("ScaSerie", DbType.String);
                    cmd.AddParameter("ScaNum", DbType.Int32);
                    cmd.AddParameter("ScaRata", DbType.Int16);
                    cmd.AddParameter("AnaTipo", DbType.String);
                    cmd.AddParameter("AnaCod", DbType.Int32);

                    // The Az parameter comes from the company select built above; the extra
                    // conditions only add to it.
                    cmd.Parameters["Az"].Value = scaden.Key.Az;
                    cmd.Parameters["ScaAnno"].Value = scaden.Key.Anno;
                    cmd.Parameters["ScaSerie"].Value = scaden.Key.Serie;
                    cmd.Parameters["ScaNum"].Value = scaden.Key.Num;
                    cmd.Parameters["ScaRata"].Value = scaden.Key.Rata;
                    cmd.Parameters["AnaTipo"].Value = scaden.Key.AnaTipo;
                    cmd.Parameters["AnaCod"].Value = scaden.Key.AnaCod;
                    return GetAll(cmd);
                }
            }
            catch (Exception ex)
            {
                // The wrapper also catches failures from the base GetAll, so callers see one
                // exception type for both building and running the query.
                throw new ReadEntityException(typeof(ScadenPag), ex);
            }
        }

        /// <summary>
        /// Returns every payment row of one Tipo/Cod anagraphic pair within the company, whatever
        /// instalment or document it refers to.
        /// </summary>
        public IEnumerable<ScadenPag> GetAll(AnagKey anagKey)
        {
            try
            {
                using (var cmd = queryBuilder.GetSelectCommand(storage, typeof(ScadenPag), WhereClauseTypes.Company))
                {
                    cmd.CommandText += " AND AnaTipo = @AnaTipo AND AnaCod = @AnaCod";

                    cmd.AddParameter("AnaTipo", DbType.String);
                    cmd.AddParameter("AnaCod", DbType.Int32);

                    cmd.Parameters["Az"].Value = anagKey.Az;
                    cmd.Parameters["AnaTipo"].Value = anagKey.Tipo;
                    cmd.Parameters["AnaCod"].Value = anagKey.Cod;

                    return GetAll(cmd);
                }
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(typeof(ScadenPag), ex);
            }
        }

        /// <summary>
        /// Both date bounds are inclusive and compare full date-time values, so if aDataPag carries
        /// a midnight time, rows paid later that same day fall outside the range.
        /// </summary>
        public IEnumerable<ScadenPag> GetAll(TbAgente agente, DateTime daDataPag, DateTime aDataPag)
        {
            try
            {
                using (var cmd = queryBuilder.GetSelectCommand(storage, typeof(ScadenPag), WhereClauseTypes.Company))
                {
                    cmd.CommandText += " AND DataPag >= @DaDataPag AND DataPag <= @ADataPag AND CodAge = @CodAge;";

                    cmd.AddParameter("DaDataPag", DbType.DateTime);
                    cmd.AddParameter("ADataPag", DbType.DateTime);
                    cmd.AddParameter("CodAge", DbType.String);

                    cmd.Parameters["Az"].Value = agente.Key.Az;
                    cmd.Parameters["CodAge"].Value = agente.Key.Cod;
                    cmd.Parameters["DaDataPag"].Value = daDataPag;
                    cmd.Parameters["ADataPag"].Value = aDataPag;
                    return GetAll(cmd);
                }
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(typeof(ScadenPag), ex);
            }
        }

        /// <summary>
        /// With onlyDoc true, the result holds only rows tied to the document and not to an
        /// instalment. With false, it holds every row referencing the document, and
        /// UpdateDocScadenPags relies on that.
        /// </summary>
        public IEnumerable<ScadenPag> GetAllDocPags(DocTesKey key, bool onlyDoc = true)
        {
            try
            {
                using (var cmd = queryBuilder.GetSelectCommand(storage, typeof(ScadenPag), WhereClauseTypes.Company))
                {
                    // coalesce makes a null ScaNum count as 0, so rows with no instalment number
                    // are kept as well.
                    if (onlyDoc)
                        cmd.CommandText += " AND coalesce(ScaNum,0) = 0";

                    cmd.CommandText += " AND DocRifTipo = @DocRifTipo AND DocRifAnno = @DocRifAnno AND DocRifSerie = @DocRifSerie AND DocRifNr = @DocRifNr;";

                    cmd.AddParameter("DocRifTipo", DbType.String);
                    cmd.AddParameter("DocRifAnno", DbType.Int16);
                    cmd.AddParameter("DocRifSerie", DbType.String);
                    cmd.AddParameter("DocRifNr", DbType.Int32);

                    cmd.Parameters["Az"].Value = key.Az;
                    cmd.Parameters["DocRifTipo"].Value = key.Tipo;
                    cmd.Parameters["DocRifAnno"].Value = key.Anno;
                    cmd.Parameters["DocRifSerie"].Value = key.Serie;
                    cmd.Parameters["DocRifNr"].Value = key.Nr;

                    return GetAll(cmd);
                }
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(typeof(ScadenPag), ex);
            }
        }

        /// <summary>
        /// Ritorna la lista di scadenze pag poste in base ad una chiave documento testata.
        /// </summary>
        /// <param name="ins">Inserire null per non filtrare sul campo Ins della scadenza.</param>
        public IEnumerable<ScadenPag> GetAll(DocTesKey docTesKey, bool? ins = null)
        {
            // Returns only rows linked to an instalment (non-zero ScaNum) whose DocRif fields
            // match the document. The join to Scaden makes the instalment's Ins flag available for
            // filtering.
            try
            {
                // This query builds its own FROM-join-WHERE, so Az is added here instead of coming
                // from the company clause.
                using (var cmd = queryBuilder.GetSelectCommand(storage, typeof(ScadenPag), WhereClauseTypes.None))
                {
                    cmd.CommandText += " INNER JOIN Scaden ON Scaden.Az = ScadenPag.Az AND Scaden.AnaTipo = ScadenPag.AnaTipo AND Scaden.AnaCod = ScadenPag.AnaCod AND Scaden.Anno = ScadenPag.ScaAnno AND Scaden.Serie = ScadenPag.ScaSerie AND Scaden.Num = ScadenPag.ScaNum AND Scaden.Rata = ScadenPag.ScaRata";

                    // With WhereClauseTypes.None, this appended text opens the where clause, so
                    // every condition, Az included, must be written here.
                    cmd.CommandText += " WHERE coalesce(ScadenPag.ScaNum,0) <> 0 AND ScadenPag.Az = @Az AND ScadenPag.DocRifTipo = @DocRifTipo AND ScadenPag.DocRifAnno = @DocRifAnno AND ScadenPag.DocRifSerie = @DocRifSerie AND ScadenPag.DocRifNr = @DocRifNr";

                    // Coalesce treats a null Ins as false, so ins = false matches instalments
                    // whose Ins is null or 0.
                    if (ins != null)
                        cmd.CommandText += " AND Coalesce(Scaden.Ins, 0) = @Ins";

                    cmd.AddParameter("Az", DbType.Int16);
                    cmd.AddParameter("DocRifTipo", DbType.String);
                    cmd.AddParameter("DocRifAnno", DbType.Int16);
                    cmd.AddParameter("DocRifSerie", DbType.String);
                    cmd.AddParameter("DocRifNr", DbType.Int32);
                    // Ins is declared and given a value even when ins is null and the condition is
                    // absent from the SQL; ins == true turns null into false.
                    cmd.AddParameter("Ins", DbType.Boolean);

                    cmd.Parameters["Az"].Value = docTesKey.Az;
                    cmd.Parameters["DocRifTipo"].Value = docTesKey.Tipo;
                    cmd.Parameters["DocRifAnno"].Value = docTesKey.Anno;
                    cmd.Parameters["DocRifSerie"].Value = docTesKey.Serie;
                    cmd.Parameters["DocRifNr"].Value = docTesKey.Nr;
                    cmd.Parameters["Ins"].Value = ins == true;

                    return GetAll(cmd);
                }
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(typeof(ScadenPag), ex);
            }
        }

        /// <summary>
        /// Saves a batch of payment rows. New rows get a fresh number, and any row paid directly on
        /// a document updates that document's total, all before Complete is reached.
        /// </summary>
        public void CreateOrUpdate(IEnumerable<ScadenPag> items)
        {
            TbNum num = null;

            // A null or empty batch returns before any repository or transaction is created. Note
            // that items is enumerated here and again by both loops below.
            if (items == null || items.Count() == 0)
                return;

            var documentiRepository = new DocumentiRepository((OneStorage)Storage);
            using (var ts = new TransactionScope())
            {
                foreach (var item in items)
                {
                    if (!item.Exists)
                    {
                        //numerazione
                        var tbNumRepository = new TbNumRepository((OneStorage)storage);
                        // Reads one counter per company, agent (CodAge) and year under the "SP"
                        // series. For example, a stored Nr of 41 gives the new row Nr 42 and Riga
                        // 1.
                        num = tbNumRepository.Read(new TbNumKey(item.Key.Az, "SP", item.Key.CodAge, "", item.Key.Anno));
                        num.Nr = num.Nr + 1;
                        num.Data = DateTime.Now.Date;
                        // Exists decides whether the counter row is updated or inserted for the
                        // first time.
                        if (num.Exists)
                            tbNumRepository.Update(num);
                        else
                            tbNumRepository.Create(num);
                        // The key is set before Create so the row is stored under the newly
                        // reserved number.
                        item.Key.Nr = num.Nr;
                        item.Key.Riga = 1;
                        Create(item);
                    }
                    else
                        Update(item);

                    // Only direct document payments (DocRifNr set, ScaNum 0) trigger this. The
                    // document's ImpPag is recomputed as the sum of its ScadenPags' ImpPag; for
                    // example, payments of 100 and 50 give 150.
                    if (item.DocRifNr != 0 && item.ScaNum == 0)
                    {
                        var doc = documentiRepository.Read(new DocTesKey(item.Key.Az, item.DocRifTipo, item.DocRifAnno, item.DocRifSerie, item.DocRifNr));
                        doc.ImpPag = doc.ScadenPags.Sum(x => x.ImpPag);
                        documentiRepository.Update(doc);
                    }
                }

                // Complete runs only after every item is processed, so an exception in any item
                // skips it.
                ts.Complete();
            }

            // SaveCompleted runs for each item only once the scope has ended, and never if an
            // exception escaped the loop.
            foreach (var item in items)
                item.SaveCompleted(storage);
        }

        /// <summary>
        /// Clears a document's links from its payment rows. Rows tied to an instalment keep
        /// existing with their DocRif fields emptied, while rows tied only to the document are
        /// deleted.
        /// </summary>
        internal void UpdateDocScadenPags(DocTesKey key)
        {
            foreach (var item in GetAllDocPags(key, false))
            {
                if (item.ScaNum != 0)
                {
                    item.DocRifTipo = "";
                    item.DocRifAnno = 0;
                    item.DocRifSerie = "";
                    item.DocRifNr = 0;

                    // Both branches go through a new repository on Application.Current.One, not
                    // through this instance's storage.
                    new ScadenPagRepository(Application.Current.One).Update(item);
                }
                else
                    new ScadenPagRepository(Application.Current.One).Delete(item);
            }
        }
    }
}
