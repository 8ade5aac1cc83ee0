/*
 * Loads Articolo entities for codAz from SQL built as text, and fills each one's DefaultListino
 * from Listini and Sconti rows and its file links from FilesRig. Public reads turn a filter into a
 * WHERE fragment: an expression, an IN subquery (daily documents or ArticoliFreq), or a key. The
 * private Query runs up to four queries with that same fragment. It first builds the article list
 * ordered by Cod, then matches Listini, Sconti and FilesRig rows back to it by binary search on Az
 * and Cod. Read does the same for a single article, while GetArtQtaSalesOfTheDay and GetUltVen run
 * their own DocRig/DocTes queries.
 */
using One.Core.Data;
using BriraRa.Data;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Threading;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    /// <summary>
    /// Articolo repository keyed by ArticoloKey; the Az filter in every generated select comes from
    /// codAz, which this class reads but does not declare, not from the keys passed in.
    /// </summary>
    public class ArticoliRepository : OneRepository<Articolo, ArticoloKey>
    {
        #region Constructors

        public ArticoliRepository(One.Repositories.OneStorage storage)
            : base(storage)
        { }

        #endregion

        #region Private Methods

        /// <summary>
        /// whereSql is wrapped in parentheses and ANDed after the Az test, so any caller fragment
        /// stays limited to codAz. The LEFT JOIN to TbGMerc adds its Des as Gruppo while keeping
        /// articles with no matching TbGMerc row. The ORDER BY Articoli.Cod is what the binary
        /// searches in Query depend on.
        /// </summary>
        private string GetSelectArticoloSql(string whereSql)
        {
            var sql = String.Format(@"SELECT Articoli.Az as Az, Articoli.Cod as Cod, Articoli.DataIns, Articoli.DataMod, Articoli.UidIns, Articoli.UidMod, Articoli.Guid, Articoli.Des as Des, DesAna, CodUm, CodUmVen, CodUmAcq, CodUmPrzVen, CodUmPrzAcq, QtaConf, CodIva, CodClsSco, 
					Articoli.StaRec, Esaur, GesLotti, GesKit, GesMatr, CodGMerc, CodSGMerc, CodRagr1, QtaMinOrd, DepAli, CodAlt, Articoli.CodCls,
					TbGMerc.Des as Gruppo 
				  FROM Articoli
				  LEFT JOIN TbGMerc ON Articoli.Az = TbGMerc.Az AND Articoli.CodGMerc = TbGMerc.Cod
				  WHERE Articoli.Az = {0} AND ({1}) ORDER BY Articoli.Cod",
                    Conversions.ToSql(codAz), whereSql);
            return sql;
        }

        /// <summary>
        /// Only FilesRig rows with a non-empty Url, an empty Cod and Tipo 0 are returned, and the
        /// inner join limits them to articles that pass the same whereSql used for the article
        /// list.
        /// </summary>
        private string GetSelectCatalogoSql(string whereSql)
        {
            var sql = String.Format(@"SELECT FilesRig.Az as Az, FilesRig.Cod, FilesRig.Id, FilesRig.CodArt, FilesRig.Url
				  FROM FilesRig 
				  INNER JOIN Articoli ON FilesRig.Az = Articoli.Az AND FilesRig.CodArt = Articoli.Cod
				  WHERE FilesRig.Az = {0} AND FilesRig.Url <> '' AND FilesRig.Cod = '' AND FilesRig.Tipo = 0 AND ({1}) ORDER BY Articoli.Cod
				  ",
                    Conversions.ToSql(codAz), whereSql);
            return sql;
        }
        /// <summary>
        /// Selects the generic Listini row per article. It must carry the CodLisDefault option as
        /// Cod and be valid today (DaData &lt;= today &lt;= AData). AQta must be 0 or more, and
        /// CodPromo, AnaTipo, AnaCod, CodClsAna and CodClsArt must be empty, 0 or NULL. Its CodUm
        /// must equal the article's CodUm. Because the WHERE tests Listini columns, articles with
        /// no such row produce no row at all.
        /// </summary>
        private string GetSelectListinoSql(string whereSql)
        {
            var sql = String.Format(@"SELECT Listini.Az, Listini.CodArt, Listini.Cod, Listini.AQta, Listini.AnaTipo, Listini.AnaCod, Listini.CodPromo, Listini.CodUm, Listini.DaData, Listini.AData, Listini.CodClsAna, Listini.CodClsArt,
                    Prz, Netto
				  FROM Articoli 
				  LEFT JOIN Listini ON 
					Articoli.Az = Listini.Az 
					AND Articoli.Cod = Listini.CodArt
					AND Articoli.CodUm = Listini.CodUm
				  WHERE Articoli.Az = {0} AND Listini.Az = {0} AND Listini.Cod = {1} AND (Listini.CodPromo = '' OR Listini.CodPromo IS NULL)
						AND DaData <= {2} AND {2} <= AData
						AND 0 <= AQta 
						AND (AnaTipo = '' OR AnaTipo IS NULL)
						AND (AnaCod = 0 OR AnaCod IS NULL)
						AND (Listini.CodClsAna = '' OR Listini.CodClsAna IS NULL)
						AND (Listini.CodClsArt = '' OR Listini.CodClsArt IS NULL)
						AND ({3}) ORDER BY Articoli.Cod", Conversions.ToSql(codAz), Conversions.ToSql(Application.Current.Options.CodLisDefault), Conversions.ToSqlDateOnly(DateTime.Now), whereSql);
            return sql;
        }
        /// <summary>
        /// Same pattern for Sconti: Cod, CodPromo, AnaTipo, CodClsAna and CodClsArt empty, AnaCod
        /// 0, and valid today. These tests use only '' and 0, so a NULL in any of those columns
        /// does not match.
        /// </summary>
        private string GetSelectScontiSql(string whereSql)
        {
            var sql = string.Format(@"SELECT Sconti.Az, Sconti.CodArt, Sconti.Sco1, Sconti.Sco2, Sconti.Sco3, Sconti.Sco4, Sconti.Sco5, Sconti.Sco6
				  FROM Articoli 
				  LEFT JOIN Sconti ON 
					Articoli.Az = Sconti.Az 
					AND Articoli.Cod = Sconti.CodArt
				  WHERE Articoli.Az = {0} AND Sconti.Cod = '' AND Sconti.CodPromo = ''
						AND DaData <= {1} AND {1} <= AData
						AND 0 <= AQta 
						AND AnaTipo = ''
						AND AnaCod = 0
						AND Sconti.CodClsAna = '' 
						AND Sconti.CodClsArt = ''
						AND ({2}) ORDER BY Articoli.Cod", Conversions.ToSql(codAz), Conversions.ToSqlDateOnly(DateTime.Now), whereSql);
            return sql;
        }

        #endregion

        #region IOneRepository overrides

        /// <summary>
        /// PredicateBuilder.True translates to an always-true condition, so every article of codAz
        /// is loaded, with no way to cancel.
        /// </summary>
        public override IEnumerable<Articolo> GetAll()
        {
            return Query(Query().ToSql(PredicateBuilder.True<Articolo>()), CancellationToken.None);
        }
        /// <summary>
        /// Legge tutti i dati dell'entità.
        /// </summary>
        /// <param name="cancel">.</param>
        /// <returns> a una lista di entità..</returns>
        public IEnumerable<Articolo> GetAll(CancellationToken cancel)
        {
            return Query(Query().ToSql(PredicateBuilder.True<Articolo>()), cancel);
        }

        /// <summary>
        /// Legge i dati dell'entità in base al modello di filtro passato.
        /// </summary>
        /// <param name="where"></param>
        /// <returns> a una lista di entità.</returns>

        public IEnumerable<Articolo> GetAll(Expression<Func<Articolo, bool>> where)
        {
            return GetAll(where, CancellationToken.None);
        }

        /// <summary>
        /// Legge i dati dell'entità in base al modello di filtro passato.
        /// </summary>
        /// <param name="where"></param>
        /// <returns> a una lista di entità..</returns>
        public IEnumerable<Articolo> GetAll(Expression<Func<Articolo, bool>> where, CancellationToken cancel)
        {
            // The parameterless Query() helper turns the expression into SQL text, which is then
            // passed to the private Query(string, CancellationToken) overload that runs the loads;
            // the two overloads share a name but do different jobs.
            string sql = Query().ToSql(where);
            return Query(sql, cancel);
        }

        public IEnumerable<Articolo> GetAllDailySales(DateTime date)
        {
            // Drops the time so the test against DocTes.Data compares calendar days only.
            date = date.Date;
            // The subquery takes CodArt from DocRig lines of any document type whose DocTes date
            // is that day; the outer article select still limits the result to codAz.
            string sql = $"Articoli.Cod IN (SELECT DISTINCT CodArt FROM DocRig dr left join DocTes dt on dt.az=dr.az and dt.tipo=dr.tipo and dt.anno=dr.anno and dt.serie=dr.serie and dt.nr = dr.nr WHERE dt.Data={Conversions.ToSql(Conversions.ToDateForSql(Conversions.ToString(date)))})";
            return Query(sql, CancellationToken.None);
        }
        public decimal GetArtQtaSalesOfTheDay(DateTime date, Articolo? articolo)
        {
            // Sums DocRig.Qta for the article over documents of type OV, BV or FV dated on that
            // day. The inner COALESCE counts a NULL Qta as 0, and the outer one turns no matching
            // lines into 0; for example, lines of 3, NULL and 2 give 5.
            string sql = "SELECT COALESCE(SUM(COALESCE(Qta, 0)), 0) AS Qta " +
                            $"FROM DocRig dr INNER JOIN DocTes dt ON dt.Az = dr.Az AND dt.Tipo = dr.Tipo AND dt.Anno = dr.Anno AND dt.Serie = dr.Serie AND dt.Nr = dr.Nr " +
                            $"WHERE dr.CodArt={Conversions.ToSql(articolo?.Key.Cod)} AND dt.DocTipo IN ('OV', 'BV', 'FV') AND dt.Data={Conversions.ToSql(Conversions.ToDateForSql(date.ToShortDateString()))}";

            // The zero default covers a missing scalar result.
            return Storage.ExecuteScalar(sql, defaultValue: decimal.Zero);
        }

        public IEnumerable<Articolo> GetAllPreferred(AnagKey? anag = null, AnagDestKey? anagDest = null)
        {
            // Conditions are concatenated. With anag only, the result is the anag match AND Az =
            // codAz AND CodDest empty, '0' or NULL. With anag and an anagDest that has a Cod, it
            // is the anag match AND the destination match. With neither, only the codAz and
            // empty-CodDest tests remain.
            var whereSql = "";
            if (anag != null)
            {
                whereSql = string.Format(@"  (ArticoliFreq.Az = {0} AND ArticoliFreq.AnaTipo = {1} AND ArticoliFreq.AnaCod = {2})",
                                                                        Conversions.ToSql(anag.Az), Conversions.ToSql(anag.Tipo), Conversions.ToSql(anag.Cod));

            }
            // The joiner can be added whenever the anag part exists, because one of the two
            // branches below always appends a further condition.
            if (!string.IsNullOrEmpty(whereSql))
                whereSql += " AND ";
            if (anagDest != null && !string.IsNullOrEmpty(anagDest.Cod))
                whereSql += string.Format(@"  (ArticoliFreq.Az = {0} AND ArticoliFreq.AnaTipo = {1} AND ArticoliFreq.AnaCod = {2} AND ArticoliFreq.CodDest = {3})",
                                                 Conversions.ToSql(anagDest.Az), Conversions.ToSql(anagDest.AnaTipo), Conversions.ToSql(anagDest.AnaCod), Conversions.ToSql(anagDest.Cod));
            else
                whereSql += " ArticoliFreq.Az = " + Conversions.ToSql(codAz) + " AND (ArticoliFreq.CodDest = '' OR ArticoliFreq.CodDest = '0' OR ArticoliFreq.CodDest IS NULL)";

            if (string.IsNullOrEmpty(whereSql))
                whereSql = "ArticoliFreq.Az = " + Conversions.ToSql(codAz);

            // Excludes ArticoliFreq rows whose StaRec is non-zero, treating NULL as 0.
            whereSql += " AND COALESCE(ArticoliFreq.StaRec, 0)=0";

            // aggiungo al Where del listino
            string whereArticoliPreferiti = $"Articoli.Cod IN (SELECT DISTINCT CodArt FROM ArticoliFreq WHERE {whereSql})";
            // The ArticoliFreq filter becomes an IN subquery on Articoli.Cod, so these articles
            // get the same Listini, Sconti and FilesRig loading as any other query.
            return Query(whereArticoliPreferiti, CancellationToken.None);
        }

        private IEnumerable<Articolo> Query(string whereSql, CancellationToken cancel)
        {
            // Filled by the first reader in Cod order; the later readers only look articles up in
            // it and never add to it.
            List<Articolo> articoli = new List<Articolo>();
            // Captured by the second ExecuteReader callback from the reader, then passed by the
            // per-row callback to LoadProperties.
            LoadEntityContext? context = null;
            Storage.ExecuteReader(GetSelectArticoloSql(whereSql),
                m_ =>
                {
                    // Checked on every row of every reader, so a cancelled token ends the load
                    // with OperationCanceledException and no partial list is returned.
                    cancel.ThrowIfCancellationRequested();
                    Articolo articolo = new Articolo();
                    articolo.BindTo(Storage);
                    LoadProperties(articolo, context);
                    articoli.Add(articolo);
                },
                m_ =>
                {
                    context = new LoadEntityContext(typeof(Articolo), m_);
                }
            );

            // A single probe object serves every lookup; only its Key.Az and Key.Cod are rewritten
            // per row, and it is never added to the list.
            var dummyArticolo = new Articolo();
            Storage.ExecuteReader(GetSelectListinoSql(whereSql),
                m_ =>
                {
                    Articolo? articolo = null;
                    cancel.ThrowIfCancellationRequested();
                    dummyArticolo.Key.Az = Conversions.ToShort(m_, $"Az");
                    dummyArticolo.Key.Cod = Conversions.ToString(m_, $"CodArt");
                    // List.BinarySearch without a comparer uses Articolo's default comparison, so
                    // it finds rows only while that comparison agrees with the ORDER BY
                    // Articoli.Cod order of the list. A negative result means no loaded article
                    // matches, and the row is skipped.
                    var i = articoli.BinarySearch(dummyArticolo);
                    if (i > -1)
                    {
                        articolo = articoli[i];
                    }
                    if (articolo != null)
                    {
                        // Each matching Listini row overwrites DefaultListino, so when several
                        // rows qualify for one article (for example different AQta values), the
                        // last one read is kept.
                        LoadListinoProperties(articolo.DefaultListino, m_);
                    }
                }
            );

            Storage.ExecuteReader(GetSelectScontiSql(whereSql),
                m_ =>
                {
                    Articolo? articolo = null;
                    cancel.ThrowIfCancellationRequested();
                    dummyArticolo.Key.Az = Conversions.ToShort(m_, $"Az");
                    dummyArticolo.Key.Cod = Conversions.ToString(m_, $"CodArt");
                    var i = articoli.BinarySearch(dummyArticolo);
                    if (i > -1)
                    {
                        articolo = articoli[i];
                    }
                    // Sconti values go into the same DefaultListino object as the Listini fields;
                    // articles whose DefaultListino is null are skipped.
                    if (articolo != null && articolo.DefaultListino != null)
                    {
                        LoadScontiProperties(articolo.DefaultListino, m_);
                    }
                }
            );

            // The FilesRig query runs only when that table exists, so articles and Listini still
            // load without it.
            if (Storage.ExistsTable("FilesRig"))
            {
                Storage.ExecuteReader(GetSelectCatalogoSql(whereSql),
                    m_ =>
                    {
                        Articolo? articolo = null;
                        cancel.ThrowIfCancellationRequested();
                        dummyArticolo.Key.Az = Conversions.ToShort(m_, $"Az");
                        dummyArticolo.Key.Cod = Conversions.ToString(m_, $"CodArt");
                        var i = articoli.BinarySearch(dummyArticolo);
                        if (i > -1)
                        {
                            articolo = articoli[i];
                        }
                        if (articolo != null)
                        {
                            var catalogo = new FileRig();
                            LoadCatalogoProperties(catalogo, m_);
                            // An article can receive several FilesRig rows, each as its own
                            // FileRig.
                            articolo.AddFilesRig(catalogo);
                        }
                    }
                );
            }
            return articoli;
        }

        /// <summary>
        /// Restituisce il dettaglio di una entità del repository..
        /// </summary>
        /// <param name="key"></param>
        /// <returns>può restituire null se non è stata trovata l'entità.</returns>
        public override Articolo Read(ArticoloKey key)
        {
            // The filter below uses only key.Cod; Az comes from codAz inside GetSelectArticoloSql,
            // so key.Az does not change which row is read.
            var articolo = new Articolo(key);
            var where = PredicateBuilder.And(PredicateBuilder.True<Articolo>(), a => a.Key.Cod == key.Cod);
            string sql = Query().ToSql(where);
            LoadEntityContext? context = null;
            // Paired with EndInit in the finally block, so init mode ends even when a query
            // throws.
            BeginInit(articolo);
            articolo.BindTo(Storage);
            try
            {
                Storage.ExecuteReader(GetSelectArticoloSql(sql), m_ =>
                {
                    LoadProperties(articolo, context);
                },
                m_ =>
                {
                    context = new LoadEntityContext(typeof(Articolo), m_);
                });
                // The Listini, Sconti and FilesRig queries run only when the article row was
                // found; otherwise the new, unfilled article is still returned, not null.
                if (articolo.Exists)
                {
                    // Listino ed eventuali sconti fissi..
                    Storage.ExecuteReader(GetSelectListinoSql(sql), m_ => LoadListinoProperties(articolo.DefaultListino, m_));
                    Storage.ExecuteReader(GetSelectScontiSql(sql), m_ => LoadScontiProperties(articolo.DefaultListino!, m_));

                    if (Storage.ExistsTable("FilesRig"))
                    {
                        Storage.ExecuteReader(GetSelectCatalogoSql(sql), m_ =>
                        {
                            var catalogo = new FileRig();
                            LoadCatalogoProperties(catalogo, m_);
                            articolo.AddFilesRig(catalogo);
                        });
                    }
                }
            }
            catch
            {
                // Only rethrows; the finally block is the part that matters.
                throw;
            }
            finally
            {
                EndInit(articolo);
            }
            return articolo;
        }

        protected override void LoadProperties(Articolo entity, LoadEntityContext context)
        {
            // The base loader fills the mapped columns; Gruppo comes separately from the alias on
            // TbGMerc.Des, which is NULL when no TbGMerc row matched.
            base.LoadProperties(entity, context);
            entity.Gruppo = Conversions.ToString(context.Reader, "Gruppo");
        }

        /// <summary>
        /// Valorizza i campi di <see cref="Listino"/> ad eccezione di sconti.
        /// </summary>
        private void LoadListinoProperties(Listino entity, IDataReader reader)
        {
            // Carico il primo listino possibile..
            entity.Key.Az = Conversions.ToShort(reader, "Az");
            entity.Key.AnaTipo = Conversions.ToString(reader, "AnaTipo");
            entity.Key.AnaCod = Conversions.ToInt(reader, "AnaCod");
            entity.Key.Cod = Conversions.ToString(reader, "Cod");
            entity.Key.CodArt = Conversions.ToString(reader, "CodArt");
            entity.Key.AQta = Conversions.ToDecimal(reader, "AQta");
            entity.Key.DaData = Conversions.ToDate(reader, "DaData");
            entity.Key.AData = Conversions.ToDate(reader, "AData");
            entity.Key.CodClsAna = Conversions.ToString(reader, "CodClsAna");
            entity.Key.CodClsArt = Conversions.ToString(reader, "CodClsArt");
            entity.Key.CodUm = Conversions.ToString(reader, "CodUm");
            entity.Prz = Conversions.ToDecimal(reader, "Prz");
            entity.Netto = Conversions.ToBool(reader, "Netto");
            // Marks the Listino as read from a row, so callers can tell a loaded one from an
            // untouched object.
            entity.Exists = true;
        }
        /// <summary>
        /// Valorizza i campi di <see cref="Listino"/> relativi agli sconti.
        /// </summary>
        private void LoadScontiProperties(Listino entity, IDataReader reader)
        {
            // Writes only Sco1 to Sco6; the key, Prz and Netto set by LoadListinoProperties stay
            // as they were.
            entity.Sco1 = Conversions.ToDecimal(reader, "Sco1");
            entity.Sco2 = Conversions.ToDecimal(reader, "Sco2");
            entity.Sco3 = Conversions.ToDecimal(reader, "Sco3");
            entity.Sco4 = Conversions.ToDecimal(reader, "Sco4");
            entity.Sco5 = Conversions.ToDecimal(reader, "Sco5");
            entity.Sco6 = Conversions.ToDecimal(reader, "Sco6");
        }
        private void LoadCatalogoProperties(FileRig entity, IDataReader reader)
        {
            entity.Key.Az = Conversions.ToShort(reader, "Az");
            entity.Key.Cod = Conversions.ToString(reader, "Cod");
            entity.Key.Id = Conversions.ToInt(reader, "Id");
            entity.CodArt = Conversions.ToString(reader, "CodArt");
            // The Url column goes to FullUrl; Cod is always empty here because of the FilesRig
            // filter in GetSelectCatalogoSql.
            entity.FullUrl = Conversions.ToString(reader, "Url");
        }

        #endregion

        public ArticoloUltVen? GetUltVen(ArticoloKey articoloKey, AnagKey anagKey)
        {
            // The query takes DocRig lines of type FV, BV or OV for the article and anag. It
            // orders them by newest DocTes date, then highest Anno, and highest Nr within Tipo and
            // Serie. The provider's limit clause keeps only the first row, and the method returns
            // null when none exists.
            var sql = "SELECT t.Az, t.Tipo, t.Anno, t.Serie, t.Nr," +
                " t.Data, r.CodArt, r.CodUm, r.Qta, r.Prz," +
                    " r.Sco1, r.Sco2, r.Sco3, r.Sco4, r.Sco5, r.Sco6" +
                " FROM DocRig r INNER JOIN DocTes t ON" +
                " r.Az=t.Az AND r.Tipo=t.Tipo AND r.Anno=t.Anno AND r.Serie=t.Serie AND r.Nr=t.Nr" +
                " WHERE r.Az=@p0 AND r.DocTipo IN ('FV', 'BV', 'OV') AND r.CodArt=@p1 AND t.AnaTipo=@p2 AND t.AnaCod=@p3" +
                " ORDER BY t.Data DESC, t.Anno DESC, t.Tipo, t.Serie, t.Nr DESC";
            sql = storage.DataProvider.AddClauseLimit(1, sql);
            ArticoloUltVen? result = null;
            // Values bind to @p0..@p3 in order: the article's Az and Cod, then the anag Tipo and
            // Cod.
            using (var cmd = Storage.CreateCommand(sql, articoloKey.Az, articoloKey.Cod, anagKey.Tipo, anagKey.Cod))
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    result = new ArticoloUltVen
                    {
                        DocKey = new DocTesKey
                        {
                            Az = Conversions.ToShort(reader, "Az"),
                            Tipo = Conversions.ToString(reader, "Tipo"),
                            Anno = Conversions.ToShort(reader, "Anno"),
                            Serie = Conversions.ToString(reader, "Serie"),
                            Nr = Conversions.ToInt(reader, "Nr"),
                        },
                        Data = Conversions.ToDate(reader, "Data"),
                        CodUm = Conversions.ToString(reader, "CodUm"),
                        Qta = Conversions.ToDecimal(reader, "Qta"),
                        Prz = Conversions.ToDecimal(reader, "Prz"),
                        Sco1 = Conversions.ToDecimal(reader, "Sco1"),
                        Sco2 = Conversions.ToDecimal(reader, "Sco2"),
                        Sco3 = Conversions.ToDecimal(reader, "Sco3"),
                        Sco4 = Conversions.ToDecimal(reader, "Sco4"),
                        Sco5 = Conversions.ToDecimal(reader, "Sco5"),
                        Sco6 = Conversions.ToDecimal(reader, "Sco6")
                    };
                }
            }
            return result;
        }
    }
}
