/*
 * Queries promotions: headers of a type that have a row valid today, either for one article or
 * matching a code or description pattern, plus a quick check of whether an article is on promotion
 * and the rows of a header. A row is valid when DaData <= today <= AData, comparing dates only.
 */
namespace BriraRa.Repositories
{
    using BriraRa.Constants;
    using BriraRa.Entities;
    using One.Repositories;
    using System;
    using System.Collections.Generic;
    using LorleTec.Core;
    using System.Data.Common;
    using System.Data;

    public class PromoRepository : OneRepository<Promo, PromoTesKey>
    {
        public PromoRepository(OneStorage storage)
            : base(storage)
        {
        }

        /// <summary>
        /// Extends the base select-all for the article's company. EXISTS keeps only promotions with
        /// at least one row for this article valid today, and results are ordered by start date,
        /// then end date.
        /// </summary>
        public IEnumerable<Promo> GetAll(TipiPromo tipo, ArticoloKey artKey)
        {
            IEnumerable<Promo> query;

            using (var cmd = this.GetCommandSelectAll(artKey.Az))
            {
                cmd.CommandText += String.Format(" " +
                    "AND Tipo = {0} " +
                    "AND EXISTS (SELECT CodArt FROM PromoRig WHERE PromoTes.Az = PromoRig.Az AND PromoTes.Cod = PromoRig.Cod AND PromoRig.CodArt = {1} AND DaData <= {2} AND {2} <= AData) ORDER BY DaData,AData",
                    Conversions.ToSql((byte)tipo), Conversions.ToSql(artKey.Cod), Conversions.ToSqlDateOnly(DateTime.Now.Date));

                query = base.GetAll(cmd);
            }

            return query;
        }

        /// <summary>
        /// The company comes from Application.Current.One.CodAz. likeDescription is used as the
        /// LIKE pattern as given, so the caller supplies any wildcards. Only rows whose article
        /// exists in Articoli count.
        /// </summary>
        public IEnumerable<Promo> GetAll(TipiPromo tipo, string likeDescription)
        {
            IEnumerable<Promo> query;

            using(var cmd = this.GetCommandSelectAll(Application.Current.One.CodAz))
            {
                cmd.CommandText += String.Format(" AND Tipo = {0} AND (Cod LIKE {1} OR Des LIKE {1}) AND EXISTS (SELECT PromoRig.Riga FROM PromoRig INNER JOIN Articoli ON PromoRig.Az = Articoli.Az AND PromoRig.CodArt = Articoli.Cod WHERE PromoTes.Az = PromoRig.Az AND PromoTes.Cod = PromoRig.Cod AND DaData <= {2} AND {2} <= AData) ORDER BY DaData,AData",
                       Conversions.ToSql((byte)tipo), Conversions.ToSql(likeDescription), Conversions.ToSqlDateOnly(DateTime.Now.Date));

                query = base.GetAll(cmd);
            }

            return query;
        }

        public bool InPromo(ArticoloKey artKey)
        {
            bool res = false;

            DateTime now = DateTime.Now.Date;

            string commandText = base.storage.DataProvider.AddClauseLimit(1, "SELECT Az FROM PromoRig WHERE Az = @p0 AND CodArt = @p1 AND DaData <= @p2 AND @p3 <= AData");
            using(IDbCommand cmd = base.storage.CreateCommand(commandText, artKey.Az, artKey.Cod, now, now))
            using(IDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
            {
                res = dr.Read();
            }

            return res;
        }
    }

    public class PromoRigRepository : OneRepository<PromoRig, PromoRigKey>
    {
        public PromoRigRepository(OneStorage storage)
            : base(storage)
        {
        }

        /// <summary>
        /// Returns all rows of a promotion header ordered by Ord, then Riga, regardless of dates.
        /// </summary>
        public IEnumerable<PromoRig> GetAll(PromoTesKey key)
        {
            using(var cmd = base.GetCommandSelectAll(key.Az))
            {
                cmd.CommandText += String.Format(" AND Cod = {0} ORDER BY Ord,Riga",
                    Conversions.ToSql(key.Cod));

                return base.GetAll(cmd);
            }
        }

        /// <summary>
        /// Same as GetAll, but keeps only rows whose date range contains today.
        /// </summary>
        public IEnumerable<PromoRig> GetAllValid(PromoTesKey key)
        {
            using(var cmd = base.GetCommandSelectAll(key.Az))
            {
                DateTime now = DateTime.Now.Date;

                cmd.CommandText += String.Format(" AND Cod = {0} AND DaData <= {1} AND {1} <= AData ORDER BY Ord,Riga",
                    Conversions.ToSql(key.Cod), Conversions.ToSqlDateOnly(now));

                return base.GetAll(cmd);
            }
        }
    }

    public class PromoTesRepository : OneRepository<PromoTes, PromoTesKey>
    {
        public PromoTesRepository(OneStorage storage)
            : base(storage)
        {
        }
    }
}
