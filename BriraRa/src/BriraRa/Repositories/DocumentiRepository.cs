/*
 * Stores Documento headers with their DocRig rows and keeps related data in step:
 * ProgrAnagRepository totals, BudgetRepository residuals, the TbNume numerator and, on delete, the
 * ScadenPag schedule. Create, Update and Delete each open a TransactionScope, write the header
 * through the base repository, pass the rows to a DocRigRepository built for the same entity, and
 * then call the helper repositories on the same storage. Create and Delete also move the numerator
 * row for the document's type, year and series. LoadProperties runs when an entity is read and
 * attaches the DocRigDet records to their rows. GetReportData must run PrepareTotalsTable first,
 * because GetTotali reads the TotInLinea row it writes; it then builds one named DataTable per
 * query for printing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using BriraRa.Entities;
using One.Core.Data;
using One.Core.Extensions;
using LorleTec.Core;
using LorleTec.Core.Data;
using One.Repositories;
using One.Common.Exceptions;
using One.Common;

namespace BriraRa.Repositories
{
    /// <summary>
    /// Repository for Documento keyed by DocTesKey; each helper repository it creates is built on
    /// this repository's storage, cast to OneStorage, except the ScadenPag one in Delete.
    /// </summary>
    public class DocumentiRepository: OneRepository<Documento, DocTesKey>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentiRepository"/> class.
        /// </summary>
        /// <param name="storage">The storage.</param>
        public DocumentiRepository(OneStorage storage)
            : base(storage)
        {
        }

        /// <summary>
        /// Inserts the header and all rows, updates totals and budget, and raises the numerator; if
        /// the insert hits a duplicate key it tries again with the next document number.
        /// </summary>
        public override void Create(Documento entity)
        {
            // A failed validation is allowed only when SaveIfInvalid is set; otherwise
            // ValidateEntityException is thrown before any database work starts.
            if (!entity.Validate() && !entity.SaveIfInvalid)
                throw new ValidateEntityException(entity);

            // Counts renumbering retries. With the check rewriteCounter < 10 the loop makes at
            // most eleven attempts, the original number plus ten renumbered ones, before the
            // duplicate key exception is rethrown.
            short rewriteCounter = 0;
            // The loop ends only through break after a successful save or through a rethrown
            // exception.
            while (true)
            {
                try
                {
                    // Complete is reached only after the numerator update, so an exception from
                    // any earlier step skips it and goes to the catch below.
                    using (TransactionScope trans = new TransactionScope())
                    {
                        // SyncSta comes from the current profile's agent PrivDoc: 0 gives 2 and
                        // any other value gives 1. IsModificable reports a stored 2 as not
                        // modifiable.
                        if (Application.Current.CurrentProfile.TbAgente.PrivDoc == 0)
                        {
                            entity.SyncSta = 2;
                        }
                        else
                        {
                            entity.SyncSta = 1;
                        }

                        // The header is written before its rows.
                        base.Create(entity);

                        // Every row in Rows is created with no Exists check, unlike Update, which
                        // creates only rows that do not exist yet.
                        DocRigRepository rowRepo = new DocRigRepository(entity, (OneStorage)storage);
                        foreach (DocRig row in entity.Rows)
                            rowRepo.Create(row);

                        //aggiorno mobil tot
                        ProgrAnagRepository prgaRepo = new ProgrAnagRepository((OneStorage)storage);
                        // A new document only adds its contribution; there is no earlier state to
                        // subtract, unlike Update and Delete.
                        prgaRepo.AddMobTot(entity);

                        // aggiorno il residuo sul budget associato
                        BudgetRepository bdgtRepo = new BudgetRepository((OneStorage)storage);
                        // UpdateResiduo gets the new entity, the same call Update makes after its
                        // row changes.
                        bdgtRepo.UpdateResiduo(entity);

                        //aggiorno il numeratore
                        TbNumeRepository tbNumeRepo = new TbNumeRepository((OneStorage)storage);
                        // The numerator key uses Key.Az, the document type's CodNume, Anno and
                        // Serie but not Nr, so every document of that type, year and series shares
                        // one counter row.
                        TbNume nume = tbNumeRepo.Read(new TbNumeKey(entity.Key.Az, entity.TbDocTipo.CodNume, entity.Key.Anno, entity.Key.Serie));
                        // A missing counter row stops the save with an ArgumentException that
                        // names the CodNume, year and series.
                        if (!nume.Exists)
                            throw new ArgumentException(String.Format("Numeratore inesistente {0}-{1}/'{2}'", entity.TbDocTipo.CodNume, entity.Key.Anno, entity.Key.Serie));
                        // The counter only moves forward. Counter 41 with document 42 becomes 42
                        // and takes this document's date; counter 45 with document 42 stays 45.
                        if (nume.Nr < entity.Key.Nr)
                        {
                            nume.Nr = entity.Key.Nr;
                            nume.Data = entity.Data;
                        }
                        
                        // Update is called even when the counter did not change.
                        tbNumeRepo.Update(nume);
                        trans.Complete();
                    }
                    // SaveCompleted runs only after the scope is disposed without an exception, so
                    // a failed attempt never reaches it.
                    entity.SaveCompleted(storage);
                    break;
                }
                catch (Exception ex)
                {
                    // Renumbering happens only for a duplicate key error while fewer than ten
                    // retries have been used; any other exception, or the duplicate after the
                    // tenth retry, is rethrown.
                    if ((rewriteCounter < 10) && storage.DataProvider.IsDuplicateKeyException(ex))
                    {
                        // The number moves up by one, for example 42 to 43. The next pass reads
                        // the numerator again and raises it to 43 if it is lower.
                        entity.ChangeDocNr(entity.Key.Nr + 1);
                        rewriteCounter++;
                    }
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Restituisce l'entità associato alla chiave specificata.
        /// </summary>
        /// <param name="key">La chiave primaria dell'entità che desideriamo restituire.</param>
        public override Documento Read(DocTesKey key)
        {
            // The result is checked through Exists, not null. Exists and HasRows must agree: a
            // header without rows, or rows without a header, throws.
            Documento result = base.Read(key);
            if ((result.Exists) && (!result.HasRows))
                throw new Exception("Documento inesistente [righe]");
            else if ((!result.Exists) && (result.HasRows))
                throw new Exception("Documento esistente [righe]");
            // Only consistent cases get here, an existing document with rows or a missing one with
            // none, so callers still check Exists.
            return result;
        }

        /// <summary>
        /// Updates the header, deletes rows marked deleted, updates existing rows and inserts new
        /// ones, and swaps the old totals contribution for the new one. Returns the sum of the
        /// affected counts, with one for each inserted row.
        /// </summary>
        public override int Update(Documento entity)
        {
            int result = 0;
            // Same validation rule as Create: a failed validation passes only with SaveIfInvalid.
            if (!entity.Validate() && !entity.SaveIfInvalid)
                throw new ValidateEntityException(entity);

            // The CanModifyRows lock check runs only when Exists is false; an entity that exists
            // skips it.
            if (!entity.Exists)
            {
                if (!entity.CanModifyRows)
                    throw new LockDocException(entity.MessaggioBlocco);
            }

            using (TransactionScope trans = new TransactionScope())
            {
                // Same PrivDoc rule as Create, except that with a nonzero PrivDoc a SyncSta
                // already at 2 stays 2 instead of going back to 1.
                if (Application.Current.CurrentProfile.TbAgente.PrivDoc == 0)
                {
                    entity.SyncSta = 2;
                }
                else
                {
                    if (entity.SyncSta != 2)
                    {
                        entity.SyncSta = 1;
                    }
                }

                // The header's update count starts the result; row counts are added below.
                result = base.Update(entity);

                DocRigRepository rowRepo = new DocRigRepository(entity, (OneStorage)storage);
                // Rows removed in memory are deleted before the remaining rows are written. Their
                // delete counts are not added to the result, unlike in Delete.
                foreach (DocRig r in entity.GetChangedRows(Constants.ChangeTypes.Deleted))
                    rowRepo.Delete(r);
                foreach (DocRig r in entity.Rows)
                {
                    // Existing rows add their update count; new rows are inserted and count one
                    // each. For example, header 1 plus two updated rows at 1 plus one new row
                    // gives 4.
                    if (r.Exists)
                        result += rowRepo.Update(r);
                    else
                    {
                        rowRepo.Create(r);
                        result++;
                    }
                }

                // aggiorno mobil tot
                ProgrAnagRepository prgaRepo = new ProgrAnagRepository((OneStorage)storage);
                // The old contribution, from OriginalValue, is subtracted before the current one
                // is added, so an edited amount replaces the old figure instead of adding to it.
                prgaRepo.SubtractMobTot(entity.OriginalValue);
                prgaRepo.AddMobTot(entity);

                // aggiorno il residuo sul budget associato
                BudgetRepository bdgtRepo = new BudgetRepository((OneStorage)storage);
                // Update calls UpdateResiduo with the current entity and never calls
                // RestoreResiduo on the original, which Delete does.
                bdgtRepo.UpdateResiduo(entity);

                trans.Complete();
            }
            // SaveCompleted runs only after the scope has been left normally.
            entity.SaveCompleted(storage);
            return result;
        }

        /// <summary>
        /// Deletes all rows, reverses the totals and budget from OriginalValue, refreshes the
        /// payment schedule, deletes the header, and steps the numerator back when this was the
        /// highest number. Returns the total of all delete counts.
        /// </summary>
        public override int Delete(Documento entity)
        {
            int result = 0;
            // A Bloccato document cannot be deleted at all; the lock message goes into the
            // exception. Update checks CanModifyRows instead.
            if (entity.Bloccato)
                throw new LockDocException(entity.MessaggioBlocco);

            using (TransactionScope trans = new TransactionScope())
            {
                DocRigRepository rowRepo = new DocRigRepository(entity, (OneStorage)storage);
                // Rows removed in memory are deleted in the database only if their original state
                // existed; rows added and then removed before saving are skipped.
                foreach (DocRig r in entity.GetChangedRows(Constants.ChangeTypes.Deleted))
                {
                    if (r.OriginalValue.Exists)
                        result += rowRepo.Delete(r);
                }
                // The rows still in the collection are deleted only if they exist in the database.
                foreach (DocRig r in entity.Rows)
                {
                    if (r.Exists)
                        result += rowRepo.Delete(r);
                }
                // aggiorno mobil tot
                ProgrAnagRepository prgaRepo = new ProgrAnagRepository((OneStorage)storage);
                // The totals, budget and schedule calls all use OriginalValue, the state as
                // loaded, so unsaved edits do not change what is reversed.
                prgaRepo.SubtractMobTot(entity.OriginalValue);

                // aggiorno residuo di budget in base al tipo di documento
                BudgetRepository bdgtRepo = new BudgetRepository((OneStorage)storage);
                bdgtRepo.RestoreResiduo(entity.OriginalValue);

                // aggiorno scadenziario
                ScadenPagRepository scaRP = new ScadenPagRepository(Application.Current.One);
                // Called with the original key before the header itself is deleted.
                scaRP.UpdateDocScadenPags(entity.OriginalValue.Key);

                // elimino documento
                var eliminazioni = base.Delete(entity);

                // The numerator is changed only when base.Delete reports at least one deleted
                // header.
                if (eliminazioni > 0)
                {
                    //aggiorno il numeratore
                    TbNumeRepository tbNumeRepo = new TbNumeRepository((OneStorage)storage);
                    TbNume nume = tbNumeRepo.Read(new TbNumeKey(entity.Key.Az, entity.TbDocTipo.CodNume, entity.Key.Anno, entity.Key.Serie));
                    if (!nume.Exists)
                        throw new ArgumentException(String.Format("Numeratore inesistente {0}-{1}/'{2}'", entity.TbDocTipo.CodNume, entity.Key.Anno, entity.Key.Serie));
                    // The counter steps back only when this document has its number. Counter 42
                    // and document 42 give 41; deleting 40 leaves 42, so gaps stay.
                    if (nume?.Nr == entity.Key.Nr)
                    {
                        nume.Nr = nume.Nr - 1;
                        tbNumeRepo.Update(nume);
                    }
                }
                // The result adds the row deletes and the header delete.
                result += eliminazioni;

                trans.Complete();
            }
            // DeleteCompleted runs only after the scope has been left without an exception.
            entity.DeleteCompleted(storage);
            return result;
        }

        /// <summary>
        /// Goes through Read, so its header and row consistency checks run before anything is
        /// deleted.
        /// </summary>
        public void Delete(DocTesKey key)
        {
            Documento documento = Read(key);
            Delete(documento);
        }

        /// <summary>
        /// Returns false only when the stored SyncSta is 2; if no document matches, the fallback 0
        /// is used and the result is true.
        /// </summary>
        public bool IsModificable(DocTesKey key)
        { 
            // The WHERE clause matches all five DocTes key columns; the values are put into the
            // text through Conversions.ToSql.
            var sql = "SELECT SyncSta FROM DocTes WHERE ";
            sql += "Az = " + Conversions.ToSql(key.Az) + " and tipo = " + Conversions.ToSql(key.Tipo) + " and ";
            sql += "anno = " + Conversions.ToSql(key.Anno) + " and serie = " + Conversions.ToSql(key.Serie) + " and ";
            sql += "nr = " + Conversions.ToSql(key.Nr);

            int syncSta = storage.ExecuteScalar<int>(sql, 0);

            if (syncSta == 2)
                return false;

            return true;
        }

        /// <summary>
        /// Restituisce le informazioni su un documento OV.
        /// Utilizzato nella ricerca articoli per ordini cliente.
        /// </summary>
        /// <param name="filterDoc">Chiave documento per esclusione dalla ricerca.</param>
        public DocRigInfo GetArticoloInBackOrder(string anaTipo, int anaCod, string codart, DocTesKey filterDoc)
        {
            // Stays null when no matching line is found.
            DocRigInfo result = null;

            // Finds one open line for this article and party on a document whose line DocTipo is
            // 'OV'. A line counts as open when neither it nor its header has Evas 'S'; NULL also
            // counts as open.
            String sql = "SELECT r.Tipo, r.Anno, r.Serie, r.Nr, r.Riga, t.Data, r.CodUmMag, r.QtaMag, r.DataCons as DataCons, t.DataCons as TesDataCons, t.Bozza ";
            sql += "FROM DocRig r ";
            sql += "INNER JOIN DocTes t ON r.Az = t.Az AND r.Tipo = t.Tipo AND r.Anno = t.Anno AND r.Serie = t.Serie AND r.Nr = t.Nr ";
            // The exclusion compares only Nr with filterDoc.Nr, not type, year or series. AnaTipo
            // and AnaCod are not prefixed with a table alias.
            sql += "WHERE r.Az = @Az AND r.DocTipo = 'OV' AND (r.Evas <> 'S' OR r.Evas IS NULL) AND r.CodArt = @CodArt AND r.Nr <> @Nr AND AnaTipo = @AnaTipo AND AnaCod = @AnaCod AND (t.Evas <> 'S' OR t.Evas IS NULL) ";
            // Sorts by Anno ascending, then Data and Nr descending; LIMIT 1 keeps the first row of
            // that order.
            sql += "ORDER BY t.Anno, t.Data DESC, t.Nr DESC LIMIT 1"; 

            using (DbCommand cmd = storage.CreateCommand(sql))
            {
                // Parameters are declared with their DbType before values are set. Az comes from
                // filterDoc, not from the current profile.
                cmd.AddParameter("@Az", DbType.Int16);
                cmd.AddParameter("@Nr", DbType.Int32);
                cmd.AddParameter("@CodArt", DbType.String);
                cmd.AddParameter("@AnaTipo", DbType.String);
                cmd.AddParameter("@AnaCod", DbType.Int32);
                cmd.Parameters["@Az"].Value = filterDoc.Az;
                cmd.Parameters["@Nr"].Value = filterDoc.Nr;
                cmd.Parameters["@CodArt"].Value = codart;
                cmd.Parameters["@AnaTipo"].Value = anaTipo;
                cmd.Parameters["@AnaCod"].Value = anaCod;

                using (DbDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        result = new DocRigInfo();
                        // Az is copied from filterDoc because the query does not select it.
                        result.Key.Az = filterDoc.Az;
                        result.Key.Tipo = Conversions.ToString(r, "Tipo");
                        result.Key.Anno = Conversions.ToShort(r, "Anno");
                        result.Key.Serie = Conversions.ToString(r, "Serie");
                        result.Key.Nr = Conversions.ToInt(r, "Nr");
                        result.Key.Riga = Conversions.ToInt(r, "Riga");
                        result.Data = Conversions.ToDate(r, "Data");
                        result.CodUmMag = Conversions.ToString(r, "CodUmMag");
                        result.QtaMag = Conversions.ToDecimal(r, "QtaMag");
                        result.DataCons = Conversions.ToDate(r, "DataCons");
                        result.Bozza = Conversions.ToBool(r, "Bozza");
                        // If the line's delivery date is missing, at or below SqlDateMin, the
                        // header's delivery date is used instead.
                        if (result.DataCons <= SqlLiterals.SqlDateMin)
                            result.DataCons = Conversions.ToDate(r, "TesDataCons");  // data consegna testata se data consegna riga non c'è
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Selects nr for the full key; if no row matches, the fallback 0 is returned. Because the
        /// test is nr == 0, a stored document with number 0 also returns false.
        /// </summary>
        public bool Exists(DocTesKey key)
        {
            var sql = "SELECT nr FROM DocTes WHERE ";
            sql += "Az = " + Conversions.ToSql(key.Az) + " and tipo = " + Conversions.ToSql(key.Tipo) + " and ";
            sql += "anno = " + Conversions.ToSql(key.Anno) + " and serie = " + Conversions.ToSql(key.Serie) + " and ";
            sql += "nr = " + Conversions.ToSql(key.Nr);

            int nr = storage.ExecuteScalar<int>(sql, 0);

            if (nr == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Highest Nr for the given type, year and series; 0 is the fallback passed to
        /// ExecuteScalar.
        /// </summary>
        public int GetMaxNr(short codAz, string tipo, short anno, string serie)
        {
            var sql = "SELECT MAX(Nr) FROM DocTes WHERE ";
            sql += "Az = " + Conversions.ToSql(codAz) + " and tipo = " + Conversions.ToSql(tipo) + " and ";
            sql += "anno = " + Conversions.ToSql(anno) + " and serie = " + Conversions.ToSql(serie);

            return storage.ExecuteScalar<int>(sql, 0);
        }
        
        /// <summary>
        /// Adds up delivered quantity per line: lines with Evas 'S' count their full QtaMag, others
        /// their QtaEvas, with NULL as 0. Lines with 0 and 3 give 3 and true. A fully delivered
        /// document also returns true, and Az is taken from the current profile, not from the key.
        /// </summary>
        public bool IsPartialDelivered(DocTesKey key)
        {
            var sql = "SELECT SUM(CASE WHEN Evas = 'S' THEN COALESCE(QtaMag, 0) ELSE COALESCE(QtaEvas, 0) END) FROM DocRig WHERE ";
            sql += "Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz) + " and tipo = " + Conversions.ToSql(key.Tipo) + " and ";
            sql += "anno = " + Conversions.ToSql(key.Anno) + " and serie = " + Conversions.ToSql(key.Serie) + " and ";
            sql += "nr = " + Conversions.ToSql(key.Nr);

            decimal qtaevasa = storage.ExecuteScalar<decimal>(sql, Decimal.Zero);

            return qtaevasa != decimal.Zero;
        }

        protected override void LoadProperties(Documento entity, LoadEntityContext context)
        {
            // The base load comes first, so entity.Key is filled before it is used to fetch rows
            // and details.
            base.LoadProperties(entity, context);

            // carico  i dettagli di tutte le righe del documento
            DocRigDetRepository rigaDetRepo = new DocRigDetRepository((OneStorage)storage);
            // All details of the document are loaded in one call and then shared out to rows in
            // memory.
            var dets = rigaDetRepo.GetAll(entity.Key);

            DocRigRepository rigaRepo = new DocRigRepository(entity, (OneStorage)storage);
            var rows = rigaRepo.GetAll();

            // compongo i dettagli riga con il det del documento
            foreach (DocRig row in rows)
            {
                // A detail belongs to a row when all six key parts match; Tipo and Serie are
                // compared ignoring case, the numbers exactly. Each row scans the whole detail
                // list, so the cost grows with rows times details.
                foreach (DocRigDet d in dets.Where(item => item.Key.Riga == row.Key.Riga
                                                           && item.Key.Nr == row.Key.Nr
                                                           && String.Compare(item.Key.Serie, row.Key.Serie, true) == 0
                                                           && item.Key.Anno == row.Key.Anno
                                                           && String.Compare(item.Key.Tipo, row.Key.Tipo, true) == 0
                                                           && item.Key.Az == row.Key.Az))
                {
                    row.DocRigDets.Add(d);
                    // The link is set both ways: the row lists the detail, and the detail points
                    // back to the row as Parent.
                    d.Parent = row;
                }
            }

            // associo al documento
            entity.RowCollection = new System.Collections.ObjectModel.ObservableCollection<DocRig>(rows);
        }

        /// <summary>
        /// Format template with three placeholders, {0} Anag.Az, {1} Tipo and {2} Cod, filled by
        /// GetAnag and GetAnagRifat; callers pass values already quoted. The LEFT JOIN keeps the
        /// party row when AnagAbb has no match for its AnaCodFat.
        /// </summary>
        private string SqlAnag
        {
            get
            {
                return " SELECT Anag.RagSoc" +
                    " ,Anag.Ind" +
                    " ,Anag.Cap" +
                    " ,Anag.Citta" +
                    " ,Anag.Prov" +
                    " ,Anag.CodFis" +
                    " ,Anag.ParIva" +
                    " ,Anag.Tel" +
                    " ,Anag.Fax" +
                    " ,Anag.Cel" +
                    " ,Anag.Contatto" +
                    " ,Anag.Email" +
                    " ,Anag.Rifat" +
                    " ,Anag.TipoUM" +
                    " ,Anag.AnaTipofat" +
                    " ,Anag.AnaCodFat" +
                    " ,AnagAbb.CodExtTras" +
                    " FROM Anag" +
                    " LEFT JOIN AnagAbb ON Anag.Az = AnagAbb.Az AND Anag.Cod = AnagAbb.AnaCod1 AND Anag.AnaCodFat = AnagAbb.AnaCod2" +
                    " WHERE Anag.Az = {0} AND Anag.Tipo = {1} AND Anag.Cod = {2}";
            }
        }

        /// <summary>
        /// Restituisce il DataSet per la stampa di un documento in ordine cliente.
        /// </summary>
        /// <param name="doc">Documento.</param>
        /// <returns>DataSet per la stampa di un documento.</returns>
        public DataSet GetReportData(Documento doc)
        {
            // calcolo e aggiorno i totali in linea
            // lo faccio a mano perché la routine tsql lavora
            // su uno scopo abbastanza vasto che adesso non mi interessa.
            PrepareTotalsTable(doc);

            // Each table carries the name its query method gives it; DocRig and DocRigDet are
            // looked up by those names further down.
            DataSet result = new DataSet();
            try
            {
                // testata documento
                DataTable tDocTes = GetDocTes(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr);
                // A missing header returns null, not an empty DataSet, even though
                // PrepareTotalsTable has already written the totals row.
                if (tDocTes.Rows.Count == 0)
                    return null;
                result.Tables.Add(tDocTes);
                DataRow rDocTes = tDocTes.Rows[0];
                
                // anagrafica cliente
                string anaTipo = Conversions.ToString(rDocTes, "AnaTipo");
                // The header's AnaTipo and AnaCod drive both the party lookup and the article code
                // joins in GetDocRig.
                int anaCod = Conversions.ToInt(rDocTes, "AnaCod");
                DataTable tAnag = GetAnag(doc.Key.Az, anaTipo, anaCod);
                result.Tables.Add(tAnag);

                // The defaults, empty type and code 0, make GetAnagRifat return an empty AnagRifat
                // table and make GetDocRig leave out the billing party join.
                string anaTipoFat = "";
                int anaCodFat = 0;
                if (tAnag.Rows.Count > 0)
                {
                    anaTipoFat = Conversions.ToString(tAnag.Rows[0], "AnaTipoFat");
                    anaCodFat = Conversions.ToInt(tAnag.Rows[0], "AnaCodFat");
                }
                result.Tables.Add(GetAnagRifat(doc.Key.Az, anaTipoFat, anaCodFat));
                
                // totali
                result.Tables.Add(GetTotali(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr));

                // righe documento
                result.Tables.Add(GetDocRig(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr, anaTipo, anaCod, anaTipoFat, anaCodFat, false));
                // GetDocRig runs with lottiEsplosi false, so rows are not expanded here; lot
                // details come separately from GetDocRigDet and are nested below.
                result.Tables.Add(GetDocRigDet(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr));

                // anagrafica e luogo di destinazione merce
                result.Tables.Add(GetAnagDest(doc.Key.Az, anaTipo, anaCod, Conversions.ToString(rDocTes, "CodDest")));
                        
                // tabelle di footer
                result.Tables.Add(GetTbAgenti(doc.Key.Az, Conversions.ToString(rDocTes, "CodAge")));
                // Payment, carriage, carrier, transport reason and price list each go through
                // GetTable, which returns only Des.
                result.Tables.Add(GetTbPaga(doc.Key.Az, Conversions.ToString(rDocTes, "CodPag")));
                result.Tables.Add(GetTbPorto(doc.Key.Az, Conversions.ToString(rDocTes, "CodPorto")));
                result.Tables.Add(GetTbVett(doc.Key.Az, Conversions.ToString(rDocTes, "CodVett")));
                result.Tables.Add(GetTbCauTra(doc.Key.Az, Conversions.ToString(rDocTes, "CodCauTra")));
                result.Tables.Add(GetTbDocTipo(doc.Key.Az, Conversions.ToString(rDocTes, "Tipo")));
                result.Tables.Add(GetTbListini(doc.Key.Az, Conversions.ToString(rDocTes, "CodList")));

                // These lookups depend on GetDocRig naming its table DocRig and GetDocRigDet
                // naming its table DocRigDet.
                DataTable tDet = result.Tables["DocRigDet"];
                DataTable tRig = result.Tables["DocRig"];

                // The column is always added, so it exists even when the nesting below is skipped;
                // in that case every row holds DBNull.
                tRig.Columns.Add("DocRigDet", typeof(System.Data.DataTable));

                // Nesting happens only when the GestLotti option is nonzero and the document has
                // at least one detail.
                if (Application.Current.Options.GestLotti != 0 && tDet.Rows.Count > 0)
                {
                    // metto i dettagli di riga nella tbella tRig in maniera che
                    //possa utilizzare la figlio formTabX
                    //in fare di stampa lo faccio gestendo da codice un array di scostamenti (doff)
                    // ma in questo caso non ne ho bisogno visto che non devo fare le prove di stampa
                    foreach (DataRow row in tRig.Rows)
                    {
                        // For each row, all details are scanned and those with the same Riga are
                        // copied. Details with Riga 1, 1 and 2 give row 1 a two-row table and row
                        // 2 a one-row table.
                        var riga = Conversions.ToInt(row, "Riga");
                        DataTable detTable = null;
                        foreach (DataRow det in tDet.Rows)
                        {
                            if (Conversions.ToInt(det, "Riga") == riga)
                            {
                                // Clone copies only the schema; the table is created on the first
                                // match, so rows with no detail never get one.
                                if (detTable == null)
                                    detTable = tDet.Clone();
                                // Values are copied through ItemArray because a DataRow can belong
                                // to only one table.
                                detTable.Rows.Add(det.ItemArray);
                            }
                        }

                        if (detTable != null && detTable.Rows.Count > 0)
                        {
                            row["DocRigDet"] = detTable;
                        }
                        else
                        {
                            // Rows without details get DBNull, not an empty table.
                            row["DocRigDet"] = DBNull.Value;
                        }
                    }
                }

                return result;
            }
            catch
            {
                throw;
            }
        }

        #region Printing

        /// <summary>
        /// Genera una matrice di oggetti pronta per aggiornare il database
        /// </summary>
        /// <param name="doc">Documento</param>
        private void PrepareTotalsTable(Documento doc)
        {
            //prima creo la tabella dei totali in linea se non esiste
            //dopo cancello i totali in linea del documento
            //poi calcolo i totali i basa al documento
            //li inserisco sul database in una tabella temporanea

            PrintingTotalsCreateTable();
            // Any earlier totals row for this document is removed first, because TotInLinea's
            // primary key allows only one row per document.
            PrintingTotalsDeleteData(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr);
            // The dictionary keys are the VAT rates and each value's Imp is that rate's taxable
            // amount; the insert below works out the tax from both.
            Dictionary<decimal, Totali> castaliq = doc.RicalcolaTotali();
            // The table has five rate slots. More than five keys throw before the insert, after
            // the old row has already been deleted.
            if (castaliq.Count > 5)
            {
                // se ci sono più di 5 aliquote non c'è spazio sulla tabella
                throw new Exception("Castelletto aliquote iva con più di 5 aliquote diverse non supportato");
            }
            // The document totals follow the key and rates in the same order as the table's last
            // six columns.
            PrintingTotalsInsertData(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr, castaliq, doc.TotFatSosp, doc.TotDocDaPag, doc.TotInsSosp, doc.TotDdtSosp, doc.ImpPagFat, doc.ImpPagIns);
        }


        /// <summary>
        /// Crea la tabella per i totali in linea
        /// </summary>
        private void PrintingTotalsCreateTable()
        {
            try
            {
                // The table is created only when missing, so a schema change here does not reach
                // databases that already have it.
                if (storage.ExistsTable("TotInLinea"))
                {
                    //la tabella c'è già
                    //quindi non devo creare niente
                    return;
                }

                // Column order matters because PrintingTotalsInsertData uses INSERT without a
                // column list.
                var sql = "CREATE TABLE TotInLinea ( ";
                sql += "Az smallint NOT NULL, ";
                sql += "Tipo nvarchar(4) NOT NULL,";
                sql += "Anno smallint NOT NULL ,";
                sql += "Serie nvarchar(3) NOT NULL,";
                sql += "Nr int NOT NULL ,";
                sql += "AlIva1 money,";
                sql += "Impon1 money,";
                sql += "Impos1 money,";
                sql += "AlIva2 money,";
                sql += "Impon2 money,";
                sql += "Impos2 money,";
                sql += "AlIva3 money,";
                sql += "Impon3 money,";
                sql += "Impos3 money,";
                sql += "AlIva4 money,";
                sql += "Impon4 money,";
                sql += "Impos4 money,";
                sql += "AlIva5 money,";
                sql += "Impon5 money,";
                sql += "Impos5 money,";
                sql += "TotFatSosp money,";
                sql += "TotDocDaPag money,";
                sql += "TotInsSosp money,";
                sql += "TotDdtSosp money,";
                sql += "TotPagFat money,";
                sql += "TotPagIns money,";
                // The primary key covers the five document key columns, one totals row per
                // document.
                sql += "CONSTRAINT PK_TotInLinea PRIMARY KEY";
                sql += "(";
                sql += "\tAz,";
                sql += "\tTipo,";
                sql += "\tAnno,";
                sql += "\tSerie,";
                sql += "\tNr";
                sql += ") ";
                sql += ") ";
                storage.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Cancella i totali in linea relativi ad un documento
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="tipo">tipo documento</param>
        /// <param name="anno">anno documento</param>
        /// <param name="serie">serie documento</param>
        /// <param name="nr">nr documento</param>
        private void PrintingTotalsDeleteData(Int16 az, string tipo, Int16 anno, string serie, Int32 nr)
        {
            try
            {
                // Removes the single totals row for this document key, if there is one.
                var sql = "DELETE FROM TotInLinea ";
                sql = sql + " WHERE az = " + Conversions.ToSql(az) + " and";
                sql = sql + " tipo = " + Conversions.ToSql(tipo) + " and";
                sql = sql + " anno = " + Conversions.ToSql(anno) + " and";
                sql = sql + " serie = " + Conversions.ToSql(serie) + " and";
                sql = sql + " nr = " + Conversions.ToSql(nr);

                storage.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserisce i totali in linea relativi ad un documento
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="tipo">tipo documento</param>
        /// <param name="anno">anno documento</param>
        /// <param name="serie">serie documento</param>
        /// <param name="nr">nr documento</param>
        /// <param name="castaliq">castelletto iva del documento</param>
        /// <param name="totFat">totale fatture sospese</param>
        /// <param name="totDocDaPag">totale fatture da pagare</param>
        /// <param name="totIns">totale insoluti</param>
        /// <param name="totDdtSosp">totale ddt sospesi</param>
        /// <param name="totPagFat">totale pagamenti fatture</param>
        /// <param name="totPagIns">totale pagamenti ddt</param>
        private void PrintingTotalsInsertData(Int16 az, string tipo, Int16 anno, string serie, Int32 nr, Dictionary<decimal, Totali> castaliq, decimal totFat, decimal totDocDaPag, decimal totIns, decimal totDdtSosp, decimal totPagFat, decimal totPagIns)
        {
            try
            {
                // Builds one comma-separated VALUES list: five key values, three values per rate
                // padded to five slots, then six totals, 26 values in all to match the table's
                // columns.
                var values = "";
                values += Conversions.ToSql(az) + ",";
                values += Conversions.ToSql(tipo) + ",";
                values += Conversions.ToSql(anno) + ",";
                values += Conversions.ToSql(serie) + ",";
                values += Conversions.ToSql(nr) + ",";

                // Slots are filled in the dictionary's enumeration order.
                foreach (KeyValuePair<decimal, Totali> iter in castaliq)
                {
                    decimal impon = iter.Value.Imp;
                    // Tax is taxable times rate over 100 and is not rounded here; taxable 200 at
                    // rate 22 gives 44.
                    decimal impos = impon * iter.Key / 100;

                    values += Conversions.ToSql(iter.Key) + ",";
                    values += Conversions.ToSql(impon) + ",";
                    values += Conversions.ToSql(impos) + ",";
                }
                // Empty slots are filled with zeros; two rates leave three slots of 0,0,0.
                for (int i = castaliq.Count; i < 5; i++)
                    values += "0,0,0,";

                // The list's trailing comma is cut before the totals, which are added with their
                // own leading commas.
                var sql = "INSERT INTO TotInLinea VALUES (" + values.Substring(0, values.Length - 1);
                // TotDdtSosp comes fourth and the two payment totals last, matching the CREATE
                // TABLE order.
                sql += string.Format(",{0},{1},{2},{3}", Conversions.ToSql(totFat), Conversions.ToSql(totDocDaPag), Conversions.ToSql(totIns), Conversions.ToSql(totDdtSosp));
                sql += string.Format(",{0},{1}", Conversions.ToSql(totPagFat), Conversions.ToSql(totPagIns));
                sql += ")";

                storage.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Restituisce il recordset di testata del documento di vendita
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="tipo">tipo documento</param>
        /// <param name="anno">anno documento</param>
        /// <param name="serie">serie documento</param>
        /// <param name="nr">nr documento</param>
        /// <returns></returns>
        public DataTable GetDocTes(Int16 az, string tipo, Int16 anno, string serie, Int32 nr)
        {
            // calcolo totale lordo per il documento
            var sql = "SELECT";
            // The gross total adds, for each line, QtaMag times Prz after the six discounts in
            // cascade, rounded to 6 decimals per line. Qty 2 at 10.00 with Sco1 10 and Sco2 5
            // gives 20 x 0.90 x 0.95 = 17.10.
            sql += " Sum(ROUND((DocRig.QtaMag * DocRig.Prz * (100 - DocRig.Sco1) / 100 * (100 - DocRig.Sco2) / 100 * (100-DocRig.Sco3) / 100 * (100-DocRig.Sco4) / 100 * (100-DocRig.Sco5)/100*(100-DocRig.Sco6) / 100), 6)) as TotLordo";
            sql += " FROM DocRig";
            // Az, anno and nr are added as plain numbers; only the strings go through
            // Conversions.ToSql.
            sql += " WHERE DocRig.az = " + az + " and";
            sql += " DocRig.tipo = " + Conversions.ToSql(tipo) + " and";
            sql += " DocRig.anno = " + anno + " and";
            sql += " DocRig.serie = " + Conversions.ToSql(serie) + " and";
            sql += " DocRig.nr = " + nr;

            // If the document has no lines, the fallback 0 is used.
            decimal totlordo = storage.ExecuteScalar<decimal>(sql, 0);

            sql = "select ";
            sql += " DocTes.Az";
            sql += " ,DocTes.Tipo";
            sql += " ,DocTes.Anno";
            sql += " ,DocTes.Serie";
            sql += " ,DocTes.Nr";
            sql += " ,DocTes.AnaTipo";
            sql += " ,DocTes.AnaCod";
            sql += " ,DocTes.Data";
            sql += " ,DocTes.Sco1";
            sql += " ,DocTes.Sco2";
            sql += " ,DocTes.ScoComm";
            sql += " ,DocTes.CodBudget";
            sql += " ,DocTes.ImpPag";
            sql += " ,DocTes.DataPag";
            sql += " ,DocTes.ImpOmag";
            sql += " ,DocTes.TotOmag";
            sql += " ,DocTes.TotImp";
            // The gross total becomes a literal column TotImpRig, formatted to two decimals with
            // any comma turned into a dot so it stays a valid SQL number under a comma-decimal
            // culture; 17.1 becomes 17.10.
            sql += " ," + string.Format("{0:#########0.00} as TotImpRig", totlordo).Replace(',', '.');
            sql += " ,DocTes.TotIva";
            sql += " ,DocTes.Totale";
            sql += " ,DocTes.TotColli";
            sql += " ,DocTes.Abi";
            sql += " ,DocTes.Cab";
            sql += " ,DocTes.AbiDes";
            sql += " ,DocTes.CabDes";
            sql += " ,DocTes.CodPag";
            sql += " ,TbPaga.Des as DesPag";
            sql += " ,DocTes.CodPorto";
            sql += " ,DocTes.CodVett";
            sql += " ,DocTes.CodDest";
            sql += " ,DocTes.CodAge";
            sql += " ,DocTes.CodList";
            sql += " ,DocTes.CodSped";
            sql += " ,DocTes.CodCauTra";
            sql += " ,DocTes.DataCons";
            sql += " ,DocTes.Targa";
            // A NULL Note comes back as an empty string.
            sql += " ,coalesce(DocTes.Note, '') as Note";
            sql += " ,DocTes.TipoNote";
            sql += " ,DocTes.FlgInvio";
            sql += " ,DocTes.InvEmAge";
            sql += " ,DocTes.NoFat";
            sql += " ,DocTes.Evas";
            sql += " ,DocTes.Stadoc";
            sql += " ,DocTes.Starec";
            sql += " ,DocTes.CodDocPro";
            sql += " ,DocTes.Bozza";
            sql += " ,DocTes.Firma";
            sql += " ,TbDocPro.StamPrz as StamPrz";
            sql += " ,TbDocPro.StamTot as StamTot";
            sql += " ,TbDocPro.StamSitCF as StamSitCF";
            sql += " FROM DocTes ";
            // The LEFT JOINs keep the header even when no payment or TbDocPro row matches.
            sql += " LEFT JOIN TbPaga ON DocTes.Az = TbPaga.Az and DocTes.CodPag = TbPaga.Cod";
            sql += " LEFT JOIN TbDocPro ON DocTes.Az = TbDocPro.Az and DocTes.CodDocPro = TbDocPro.Cod";
            sql += " where DocTes.az = " + az + " and";
            sql += " DocTes.tipo = " + Conversions.ToSql(tipo) + " and";
            sql += " DocTes.anno = " + anno + " and";
            sql += " DocTes.serie = " + Conversions.ToSql(serie) + " and";
            sql += " DocTes.nr = " + nr;

            // The table is named DocTes, the name GetReportData adds it under.
            return storage.Execute(sql, "DocTes");
        }


        /// <summary>
        /// Reads the row written by PrepareTotalsTable, so it returns data only after that call.
        /// Each slot also gets TotAliqN, taxable plus tax.
        /// </summary>
        public DataTable GetTotali(Int16 az, string tipo, Int16 anno, string serie, Int32 nr)
        {
            var sql = "SELECT";
            sql += " TotInLinea.AlIva1 as Aliquota1";
            sql += " ,TotInLinea.Impon1 as Imponibile1";
            sql += " ,TotInLinea.Impos1 as Imposta1";
            sql += " ,(TotInLinea.Impon1 + TotInLinea.Impos1) AS TotAliq1";

            sql += " ,TotInLinea.AlIva2 as Aliquota2";
            sql += " ,TotInLinea.Impon2 as Imponibile2";
            sql += " ,TotInLinea.Impos2 as Imposta2";
            sql += " ,(TotInLinea.Impon2 + TotInLinea.Impos2) AS TotAliq2";

            sql += " ,TotInLinea.AlIva3 as Aliquota3";
            sql += " ,TotInLinea.Impon3 as Imponibile3";
            sql += " ,TotInLinea.Impos3 as Imposta3";
            sql += " ,(TotInLinea.Impon3 + TotInLinea.Impos3) AS TotAliq3";

            sql += " ,TotInLinea.AlIva4 as Aliquota4";
            sql += " ,TotInLinea.Impon4 as Imponibile4";
            sql += " ,TotInLinea.Impos4 as Imposta4";
            sql += " ,(TotInLinea.Impon4 + TotInLinea.Impos4) AS TotAliq4";

            sql += " ,TotInLinea.AlIva5 as Aliquota5";
            sql += " ,TotInLinea.Impon5 as Imponibile5";
            sql += " ,TotInLinea.Impos5 as Imposta5";
            sql += " ,(TotInLinea.Impon5 + TotInLinea.Impos5) AS TotAliq5";

            // The totals are selected by name, so their order here can differ from the table's
            // column order.
            sql += " ,TotFatSosp, TotDocDaPag, TotInsSosp, TotPagFat, TotPagIns, TotDdtSosp";

            sql += " FROM TotInLinea ";
            sql += " where TotInLinea.az = " + az + " and";
            sql += " TotInLinea.tipo = " + Conversions.ToSql(tipo) + " and";
            sql += " TotInLinea.anno = " + anno + " and";
            sql += " TotInLinea.serie = " + Conversions.ToSql(serie) + " and";
            sql += " TotInLinea.nr = " + nr;

            return storage.Execute(sql, "Totali");
        }

        /// <summary>
        /// Restituisce il recordset delle righe documento
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="tipo">tipo documento</param>
        /// <param name="anno">anno documento</param>
        /// <param name="serie">serie documento</param>
        /// <param name="nr">nr documento</param>
        /// <param name="anaTipo">tipo cliente</param>
        /// <param name="anaCod">codice cliente</param>
        /// <param name="anaTipoFat">tipo cliente di fatturazione</param>
        /// <param name="anaCodFat">codice cliente di fatturazione</param>
        /// <returns></returns>
        public DataTable GetDocRig(Int16 az, string tipo, Int16 anno, string serie, Int32 nr, string anaTipo, Int32 anaCod, string anaTipoFat, Int32 anaCodFat, bool lottiEsplosi)
        {
            // Builds two shapes. With lottiEsplosi, lines are joined with their details through a
            // union and sorted by Riga and SubRiga; without it, plain lines are sorted by Ord and
            // Riga.
            var sql = "SELECT";
            sql += " DocRig.Az";
            sql += " ,DocRig.Tipo";
            sql += " ,DocRig.Anno";
            sql += " ,DocRig.Serie";
            sql += " ,DocRig.Nr";
            sql += " ,DocRig.Riga";
            // DocRigDet_SubRiga is selected only in exploded mode, and the final ORDER BY there
            // needs it.
            if (lottiEsplosi) sql += " ,coalesce(DocRigDet.SubRiga, 0) as DocRigDet_SubRiga";
            sql += " ,DocRig.Ord";
            sql += " ,coalesce(DocRig.CodArt, '') as CodArt";
            sql += " ,coalesce(DocRig.DesArt, '') as DesArt";
            sql += " ,coalesce(DocRig.DesAna, '') as DesAna";
            sql += " ,coalesce(DocRig.CodUm, '') as CodUm";
            sql += " ,DocRig.Qta";
            sql += " ,coalesce(DocRig.CodUmMag, '') as CodUmMag";
            sql += " ,DocRig.QtaMag";
            sql += " ,coalesce(DocRig.CodUmAnag, '') as CodUmAnag";
            sql += " ,DocRig.QtaAnag";
            // QtaEvas shows the full QtaMag when the line's Evas is 'S', the same rule
            // IsPartialDelivered uses.
            sql += " ,CASE WHEN DocRig.Evas = 'S' THEN DocRig.QtaMag ELSE DocRig.QtaEvas END AS QtaEvas";
            sql += " ,coalesce(DocRig.Evas, '') as Evas";
            sql += " ,DocRig.QtaPren";
            sql += " ,DocRig.TipoOmag";
            sql += " ,ROUND(DocRig.Prz, 6) AS Prz";
            sql += " ,DocRig.Sco1";
            sql += " ,DocRig.Sco2";
            sql += " ,DocRig.Sco3";
            sql += " ,DocRig.Sco4";
            sql += " ,DocRig.Sco5";
            sql += " ,DocRig.Sco6";
            sql += " ,ROUND(DocRig.PrzNetto, 6) AS PrzNetto";
            // PrzNettoScoRig applies the six discounts to the unit price and Imp also multiplies
            // by QtaMag, while ImpNetto is the stored Imp. Prz 10 with Sco1 10 gives 9.
            sql += " ,ROUND((DocRig.Prz * (100 - DocRig.Sco1) / 100 * (100 - DocRig.Sco2) / 100 * (100 - DocRig.Sco3) / 100 * (100 - DocRig.Sco4) / 100 * (100 - DocRig.Sco5) / 100 * (100 - DocRig.Sco6) / 100), 6) as PrzNettoScoRig";
            sql += " ,ROUND((DocRig.QtaMag * DocRig.Prz * (100 - DocRig.Sco1) / 100 * (100 - DocRig.Sco2) / 100 * (100 - DocRig.Sco3) / 100 * (100 - DocRig.Sco4) / 100 * (100 - DocRig.Sco5) / 100 * (100 - DocRig.Sco6) / 100), 6) as Imp";
            sql += " ,ROUND(DocRig.Imp, 6) as ImpNetto";
            sql += " ,coalesce(DocRig.CodIva, '') as CodIva";
            sql += " ,DocRig.DataCons";
            sql += " ,coalesce(DocRig.CodCau, '') as CodCau";
            sql += " ,DocRig.CodMag";
            // Note and TipoNote are selected only when lottiEsplosi is false.
            if (!lottiEsplosi)
            {
                sql += " ,coalesce(DocRig.Note, '') as Note";
                sql += " ,DocRig.TipoNote";
            }
            sql += " ,DocRig.Starec";
            sql += " ,Coalesce(DocRig.PromoCod, '') as PromoCod";
            sql += " ,Coalesce(DocRig.PromoRiga, 0) as PromoRiga";
            sql += " ,DocRig.AnaCodCes";
            sql += " ,articoliclifor.codartcf AS ArtCliFor_CodArtCF";
            // The billing article code column exists only when anaCodFat is nonzero, together with
            // its join below; both checks use the same condition, since the column refers to that
            // join's alias.
            if (anaCodFat != 0)
            {
                sql += " ,articolicliforFat.codartcf AS ArtCliFor_CodArtCFFat";
            }
            sql += " ,tbCauMag.ValResoCli AS tbCauMag_ValResoCli";
            sql += " ,tbCauMag.DesSint AS tbCauMag_DesSint";
            sql += " ,tbIva.Aliq AS tbIva_Aliq";
            sql += " ,AnagCes.RagSoc as AnagCes_RagSoc";
            sql += " ,AnagCes.Ind as AnagCes_Ind";
            sql += " ,AnagCes.Cap as AnagCes_Cap";
            sql += " ,AnagCes.Citta as AnagCes_Citta";
            sql += " ,AnagCes.Prov as AnagCes_Prov";
            sql += " ,AnagCes.ParIva as AnagCes_ParIva";
            sql += " ,COALESCE(Articoli.DesEcr, '') as Articoli_DesEcr";
            sql += " ,Articoli.QtaConf as Articoli_QtaConf";
            sql += " ,COALESCE(Articoli.CodRagr1, '') as Articoli_CodRagr1";
            sql += " ,COALESCE(Articoli.CodGMerc, '') as Articoli_CodGMerc";
            sql += " ,COALESCE(Articoli.CodSGMerc, '') as Articoli_CodSGMerc";
            sql += " ,Articoli.GesLotti as Articoli_GesLotti";
            sql += " ,Articoli.GesKit as Articoli_GesKit";
            sql += " ,Articoli.GesMatr as Articoli_GesMatr";
            if (lottiEsplosi)
            {
                sql += " ,DocRigDet.CodLotto as DocRigDet_CodLotto";
                sql += " ,DocRigDet.CodUm as DocRigDet_CodUm";
                sql += " ,DocRigDet.Qta as DocRigDet_Qta";
                sql += " ,DocRigDet.CodUmMag as DocRigDet_CodUmMag";
                sql += " ,DocRigDet.QtaMag as DocRigDet_QtaMag";
                sql += " ,DocRigDet.CodUmAnag as DocRigDet_CodUmAnag";
                sql += " ,DocRigDet.QtaAnag as DocRigDet_QtaAnag";
                sql += " ,COALESCE(DocRigDet.CodMatr, '') as DocRigDet_CodMatr";
                sql += " ,ArticoliLotti.CodAlt as ArticoliLotti_CodAlt";
            }
            sql += " FROM DocRig ";
            sql += " LEFT JOIN Articoli ON";
            sql += " Articoli.Az = DocRig.Az AND";
            sql += " Articoli.Cod = DocRig.CodArt";
            sql += " LEFT JOIN tbIva ON";
            sql += " tbIva.Az = DocRig.Az AND";
            sql += " tbIva.Cod = DocRig.CodIva ";
            // anagrafica luogo cespite
            sql += " LEFT JOIN Anag AnagCes ON";
            sql += " DocRig.Az = AnagCes.Az";
            sql += " AND DocRig.AnaCodCes = AnagCes.Cod";
            // The location party is matched only against Anag rows of Tipo 'C'.
            sql += " AND 'C' = AnagCes.Tipo";
            // causale di magazzino
            sql += " LEFT JOIN tbCauMag ON";
            sql += " tbCauMag.Az = DocRig.Az AND";
            sql += " tbCauMag.Cod = DocRig.CodCau";
            // codice articolo cliente
            sql += " LEFT JOIN articoliclifor ON";
            sql += " DocRig.az = articoliclifor.az and";
            // The customer article code join uses the header's party, passed in as literals, not a
            // DocRig column.
            sql += " " + Conversions.ToSql(anaTipo) + " = articoliclifor.anatipo and";
            sql += " " + Conversions.ToSql(anaCod) + " = articoliclifor.anacod and";
            sql += " DocRig.codart = articoliclifor.codart";
            if (anaCodFat != 0)
            {
                sql += " LEFT JOIN articoliclifor articolicliforFat on";
                sql += " DocRig.az = articolicliforFat.az and";
                sql += " " + Conversions.ToSql(anaTipoFat) + " = articolicliforFat.anatipo and";
                sql += " " + Conversions.ToSql(anaCodFat) + "  = articolicliforFat.anacod and";
                sql += " DocRig.codart = articolicliforFat.codart";
            }

            var final_sql = "";
            if (lottiEsplosi)
            {
                sql += " LEFT JOIN DocRigDet ON ";
                sql += " DocRig.Az = DocRigDet.Az";
                sql += " AND DocRig.Tipo = DocRigDet.Tipo";
                sql += " AND DocRig.Anno = DocRigDet.Anno";
                sql += " AND DocRig.Serie = DocRigDet.Serie";
                sql += " AND DocRig.Nr = DocRigDet.Nr";
                sql += " AND DocRig.Riga = DocRigDet.Riga";
                sql += " AND DocRigDet.SubRiga = -1"; // prendi solo le righe di riga
                sql += " LEFT JOIN ArticoliLotti ON ";
                sql += " DocRigDet.Az = ArticoliLotti.Az";
                sql += " AND DocRig.CodArt = ArticoliLotti.CodArt";
                sql += " AND DocRigDet.CodLotto = ArticoliLotti.Cod";

                sql += " WHERE DocRig.az = " + az + " and";
                sql += " DocRig.tipo = " + Conversions.ToSql(tipo) + " and";
                sql += " DocRig.anno = " + anno + " and";
                sql += " DocRig.serie = " + Conversions.ToSql(serie) + " and";
                sql += " DocRig.nr = " + nr + " and";
                // Leaves out lines with PromoRiga 0 or NULL whose CodArt is empty or 'D'; lines
                // with a nonzero PromoRiga stay whatever their CodArt.
                sql += " NOT (Coalesce(DocRig.PromoRiga,0) = 0 AND (Coalesce(DocRig.CodArt, '') = 'D' OR Coalesce(DocRig.CodArt, '') = ''))";

                // Unions the query with a copy that drops the SubRiga -1 condition, so every
                // detail appears. UNION removes identical rows, so a line without details appears
                // once with SubRiga 0; the Replace needs the exact text added above, leading space
                // included.
                final_sql = "SELECT * FROM (" + sql + " UNION " + sql.Replace(" AND DocRigDet.SubRiga = -1", "") + ") DocRig";
                // Sorted by line, then by SubRiga with lower values first.
                final_sql += " ORDER BY DocRig.riga, DocRig.DocRigDet_SubRiga";
            }
            else
            {
                // In plain mode the filter is added straight to the query, with no union.
                final_sql = sql;
                final_sql = final_sql + " WHERE DocRig.az = " + az + " and";
                final_sql = final_sql + " DocRig.tipo = " + Conversions.ToSql(tipo) + " and";
                final_sql = final_sql + " DocRig.anno = " + anno + " and";
                final_sql = final_sql + " DocRig.serie = " + Conversions.ToSql(serie) + " and";
                final_sql = final_sql + " DocRig.nr = " + nr + " and";
                final_sql += " NOT (Coalesce(DocRig.PromoRiga,0) = 0 AND (Coalesce(DocRig.CodArt, '') = 'D' OR Coalesce(DocRig.CodArt, '') = ''))";
                // Plain rows follow the user order Ord, with Riga breaking ties.
                final_sql += " ORDER BY DocRig.Ord, DocRig.Riga";
            }

            return storage.Execute(final_sql, "DocRig");
        }

        /// <summary>
        /// Restituisce il recordset del dettaglio lotto
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="tipo">tipo documento</param>
        /// <param name="anno">anno documento</param>
        /// <param name="serie">serie documento</param>
        /// <param name="nr">nr documento</param>
        /// <returns></returns>
        public DataTable GetDocRigDet(Int16 az, string tipo, Int16 anno, string serie, Int32 nr)
        {
            // Returns every detail of the document with its line's CodArt and, when the lot exists
            // in ArticoliLotti, its CodAlt; the INNER JOIN drops details with no matching line.
            var sql = "SELECT DocRigDet.Az";
            sql += "       ,DocRigDet.Tipo";
            sql += "       ,DocRigDet.Anno";
            sql += "       ,DocRigDet.Serie";
            sql += "       ,DocRigDet.Nr";
            sql += "       ,DocRigDet.Riga";
            sql += "       ,DocRigDet.CodLotto";
            sql += "       ,DocRigDet.CodUm";
            sql += "       ,DocRigDet.Qta";
            sql += "       ,DocRigDet.CodUmMag";
            sql += "       ,DocRigDet.QtaMag";
            sql += "       ,DocRigDet.CodUmAnag";
            sql += "       ,DocRigDet.QtaAnag";
            sql += "       ,COALESCE(DocRigDet.CodMatr, '') AS CodMatr";
            sql += "       ,DocRig.CodArt";
            sql += "       ,ArticoliLotti.CodAlt";
            sql += " FROM DocRigDet INNER JOIN DocRig ON ";
            sql += " DocRigDet.Az = DocRig.Az";
            sql += " AND DocRigDet.Tipo = DocRig.Tipo";
            sql += " AND DocRigDet.Anno = DocRig.Anno";
            sql += " AND DocRigDet.Serie = DocRig.Serie";
            sql += " AND DocRigDet.Nr = DocRig.Nr";
            sql += " AND DocRigDet.Riga = DocRig.Riga";
            sql += " LEFT JOIN ArticoliLotti ON ";
            sql += " DocRigDet.Az = ArticoliLotti.Az";
            sql += " AND DocRig.CodArt = ArticoliLotti.CodArt";
            sql += " AND DocRigDet.CodLotto = ArticoliLotti.Cod";

            sql = sql + " WHERE DocRigDet.az = " + az + " and";
            sql = sql + " DocRigDet.tipo = " + Conversions.ToSql(tipo) + " and";
            sql = sql + " DocRigDet.anno = " + anno + " and";
            sql = sql + " DocRigDet.serie = " + Conversions.ToSql(serie) + " and";
            sql = sql + " DocRigDet.nr = " + nr;

            return storage.Execute(sql, "DocRigDet");
        }

        /// <summary>
        /// Restituisce il recordset relativo all'anagrafica cliente
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="anaTipo">tipo cliente</param>
        /// <param name="anaCod">codice cliente</param>
        /// <returns></returns>
        public DataTable GetAnag(Int16 az, string anaTipo, Int32 anaCod)
        {
            // SqlAnag's {0} gets the plain number, while type and code are quoted by ToSql.
            var sql = string.Format(SqlAnag, az, Conversions.ToSql(anaTipo), Conversions.ToSql(anaCod));
            return storage.Execute(sql, "Anag");
        }

        /// <summary>
        /// Restituisce il recordset relativo all'anagrafica cliente di fatturazione se diversa da quella del cliente
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="anaTipoFat">tipo cliente di fatturazione</param>
        /// <param name="anaCodFat">codice cliente di fatturazione</param>
        /// <returns></returns>
        public DataTable GetAnagRifat(Int16 az, string anaTipoFat, Int32 anaCodFat)
        {
            DataTable result = null;
            // Queries only when anaCodFat is nonzero. Otherwise, or when Execute returns null, an
            // empty table named AnagRifat is returned, so the DataSet always has that table.
            if (anaCodFat != 0)
            {
                string sql = string.Format(SqlAnag, az.ToString(), Conversions.ToSql(anaTipoFat), Conversions.ToSql(anaCodFat));
                result = storage.Execute(sql, "AnagRifat");
            }

            if (result == null)
                return new DataTable("AnagRifat");

            return result;
        }



        /// <summary>
        /// Restituisce il recordset relativo all'anagrafica luogo custodia merce
        /// </summary>
        /// <param name="az">az documento</param>
        /// <param name="anaTipo">tipo cliente</param>
        /// <param name="anaCod">codice cliente</param>
        /// <param name="codDest">codice luogo custodia</param>
        public DataTable GetAnagDest(Int16 az, string anaTipo, Int32 anaCod, string codDest)
        {
            // Returns the destination for the party and CodDest, or an empty table if none
            // matches.
            var sql = "SELECT AnagDest.RagSoc";
            sql += " ,AnagDest.Ind";
            sql += " ,AnagDest.Cap";
            sql += " ,AnagDest.Citta";
            sql += " ,AnagDest.Prov";
            sql += " FROM AnagDest WHERE Az = " + az;
            sql += " AND AnaTipo = " + Conversions.ToSql(anaTipo);
            sql += " AND AnaCod = " + Conversions.ToSql(anaCod);
            sql += " AND Cod = " + Conversions.ToSql(codDest);
            return storage.Execute(sql, "AnagDest");
        }

        public DataTable GetTbAgenti(Int16 az, string codAge)
        {
            // The left join on the agent's codmag adds the warehouse code and its description as
            // DesMag, or NULLs when there is no match.
            var sql = "SELECT tbAgenti.Des, tbMag.Cod, tbMag.Des as DesMag FROM tbAgenti ";
            sql += " left join tbmag on";
            sql += " tbagenti.az = tbmag.az AND ";
            sql += " tbagenti.codmag = tbmag.cod";
            sql += " WHERE tbAgenti.Az = " + az;
            sql += " AND tbAgenti.Cod = " + Conversions.ToSql(codAge);
            return storage.Execute(sql, "tbAgenti");
        }

        public DataTable GetTbPaga(Int16 az, string cod)
        {
            return GetTable("tbPaga", az, cod);
        }
        public DataTable GetTbPorto(Int16 az, string cod)
        {
            return GetTable("tbPorto", az, cod);
        }
        public DataTable GetTbVett(Int16 az, string cod)
        {
            return GetTable("tbVett", az, cod);
        }
        public DataTable GetTbCauTra(Int16 az, string cod)
        {
            return GetTable("tbCauTra", az, cod);
        }
        public DataTable GetTbDocTipo(Int16 az, string cod)
        {
            // tbDocTipo needs three columns, so it has its own query instead of GetTable.
            var sql = "SELECT tbDocTipo.Des, tbDocTipo.DesSint, tbDocTipo.DocTipo FROM tbDocTipo WHERE Az = " + az;
            sql += " AND Cod = " + Conversions.ToSql(cod);
            return storage.Execute(sql, "tbDocTipo");
        }
        public DataTable GetTbListini(Int16 az, string cod)
        {
            return GetTable("tbListini", az, cod);
        }
        /// <summary>
        /// Shared lookup that returns only Des for one code; tableName is used both in FROM and as
        /// the DataTable name, which is the name the report DataSet uses.
        /// </summary>
        private DataTable GetTable(string tableName, Int16 az, string cod)
        {
            var sql = "SELECT Des FROM " + tableName + " WHERE Az = " + az;
            sql += " AND Cod = " + Conversions.ToSql(cod);
            return storage.Execute(sql, tableName);
        }

        #endregion
    }
}
