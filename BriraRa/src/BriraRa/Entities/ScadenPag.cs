/*
 * ScadenPag is a payment entity keyed by company, year, agent code, number and row, carrying the
 * account, destination, the instalment it settles and a document reference. BindTo creates the
 * repositories and three lazily loaded lookups for the account, its destination and the agent, so
 * it must run before Anag, AnagDest or TbAgente is read.
 */
using System;

using One.Common.Entities;
using One.Core.Data;

using LorleTec.Core.Data;

using BriraRa.Repositories;

namespace BriraRa.Entities
{
    [ModelInfo]
    public class ScadenPag : OneEntity
    {
        /// <summary>
        /// Set in BindTo from the bound storage; anag loads through AnagRepository, while the other
        /// two lookups build their own repositories.
        /// </summary>
        protected internal AnagRepository AnagRepository;
        protected internal AnagDestRepository AnagDestRepository;
        protected internal TbAgentiRepository TbAgentiRepository;

        private HasOneRelation<Anag> anag;
        private HasOneRelation<AnagDest> anagDest;
        private HasOneRelation<TbAgente> tbAgente;

        public ScadenPag() : this(new ScadenPagKey()) { }
        public ScadenPag(ScadenPagKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty]
        public ScadenPagKey Key { get; protected set; }

        [DataProperty]
        public string Segno { get; set; }

        [DataProperty]
        public DateTime DataPag { get; set; }

        [DataProperty]
        public decimal ImpPag { get; set; }

        [DataProperty]
        public decimal ImpAbb { get; set; }

        [DataProperty]
        public string Saldo { get; set; }

        [DataProperty]
        public string PagDaCont { get; set; }

        [DataProperty]
        public string AnaTipo { get; set; }

        [DataProperty]
        public int AnaCod { get; set; }

        [DataProperty]
        public string CodDest { get; set; }
        
        [DataProperty]
        public short ScaAnno { get; set; }

        [DataProperty]
        public string ScaSerie { get; set; }

        [DataProperty]
        public int ScaNum { get; set; }

        [DataProperty]
        public short ScaRata { get; set; }

        /// <summary>
        /// DocRifTipo and DocRifSerie start as empty text rather than null.
        /// </summary>
        [DataProperty]
        public string DocRifTipo { get; set; } = "";

        [DataProperty]
        public short DocRifAnno { get; set; }

        [DataProperty]
        public string DocRifSerie { get; set; } = "";

        [DataProperty]
        public int DocRifNr { get; set; }

        [DataProperty(FromSchemaVersion = 23)]
        public int IdTurno { get; set; }

        public Anag Anag { get { return anag.Value; } }

        public AnagDest AnagDest { get { return anagDest.Value; } }

        public TbAgente TbAgente { get { return tbAgente.Value; } }

        public override void BindTo(ILocalStorage storage)
        {
            AnagRepository = new AnagRepository((One.Repositories.OneStorage)storage);
            AnagDestRepository = new AnagDestRepository((One.Repositories.OneStorage)storage);
            TbAgentiRepository = new TbAgentiRepository((One.Repositories.OneStorage)storage);

            // Each lookup reads AnaTipo, AnaCod, CodDest or Key.CodAge when first loaded, so
            // values set after binding still count; the agent lookup reads through
            // Application.Current.One instead of the bound storage.
            anag = new HasOneRelation<Anag>(() => AnagRepository.Read(new AnagKey(Key.Az, AnaTipo, AnaCod)));
            anagDest = new HasOneRelation<AnagDest>(() => new Repositories.AnagDestRepository((One.Repositories.OneStorage)storage).Read(new AnagDestKey(Key.Az, AnaTipo, AnaCod, CodDest)));
            tbAgente = new HasOneRelation<TbAgente>(() => new Repositories.TbAgentiRepository(Application.Current.One).Read(new TbAgenteKey(Key.Az, Key.CodAge)));

            base.BindTo(storage);
        }
    }

    /// <summary>
    /// With no Equals or GetHashCode override, two keys are equal only when they are the same
    /// object.
    /// </summary>
    public class ScadenPagKey
    {
        public ScadenPagKey() : this(0, 0, "", 0, 0) { }

        /// <summary>
        /// Parameter order is company, year, agent code, number, row.
        /// </summary>
        public ScadenPagKey(short Az, short Anno, string CodAge, int Nr, short Riga)
        {
            this.Az = Az;
            this.Anno = Anno;
            this.CodAge = CodAge;
            this.Nr = Nr;
            this.Riga = Riga;
        }

        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public short Anno { get; set; }

        [KeyProperty]
        public string CodAge { get; set; }

        [KeyProperty]
        public int Nr { get; set; }

        [KeyProperty]
        public short Riga { get; set; }
    }
}
