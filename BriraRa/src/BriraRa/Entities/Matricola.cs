/*
 * Entity stored under the "Matricole" model whose data properties are set through
 * SetAndNotifyIfChanged. RifDocTipo drives a lazily loaded TbDocTipo lookup that BindTo creates,
 * so BindTo has to run before TbDocTipo is read, and each change of RifDocTipo drops the cached
 * lookup.
 */
using System;

using One.Common.Entities;
using One.Core.Data;

using LorleTec.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo("Matricole")]
    public class Matricola : OneEntity
    {
        private HasOneRelation<TbDocTipo> tbDocTipo;

        public Matricola() : this(new MatricolaKey()) { Key = new MatricolaKey(); }

        public Matricola(MatricolaKey key) { Key = key; }

        [CompositeKeyProperty]
        public MatricolaKey Key { get; protected set; }

        protected string codArt = "";
        [DataProperty]
        public string CodArt { get { return codArt; } set { SetAndNotifyIfChanged(ref codArt, value); } }

        protected string des = "";
        [DataProperty]
        public string Des { get { return des; } set { SetAndNotifyIfChanged(ref des, value); } }

        protected string ultAnaTipo = "";
        [DataProperty]
        public string UltAnaTipo { get { return ultAnaTipo; } set { SetAndNotifyIfChanged(ref ultAnaTipo, value); } }

        protected int ultAnaCod = 0;
        [DataProperty]
        public int UltAnaCod { get { return ultAnaCod; } set { SetAndNotifyIfChanged(ref ultAnaCod, value); } }

        protected string rifDocTipo = "";
        [DataProperty]
        public string RifDocTipo
        {
            get { return rifDocTipo; }
            set
            {
                // Only a real change resets the relation, so the next TbDocTipo read loads the row
                // for the new code; the null check covers an entity not yet bound.
                if(SetAndNotifyIfChanged(ref rifDocTipo, value))
                {
                    if(tbDocTipo != null) tbDocTipo.Reset();
                    NotifyPropertyChanged(() => TbDocTipo);
                }
            }
        }

        protected short rifDocAnno;
        [DataProperty]
        public short RifDocAnno { get { return rifDocAnno; } set { SetAndNotifyIfChanged(ref rifDocAnno, value); } }

        protected string rifDocSerie = "";
        [DataProperty]
        public string RifDocSerie { get { return rifDocSerie; } set { SetAndNotifyIfChanged(ref rifDocSerie, value); } }

        protected int rifDocNum;
        [DataProperty]
        public int RifDocNum { get { return rifDocNum; } set { SetAndNotifyIfChanged(ref rifDocNum, value); } }

        protected int rifDocRiga;
        [DataProperty]
        public int RifDocRiga { get { return rifDocRiga; } set { SetAndNotifyIfChanged(ref rifDocRiga, value); } }

        /// <summary>
        /// Starts at SqlLiterals.SqlDateMin rather than DateTime.MinValue.
        /// </summary>
        protected DateTime rifDocData = SqlLiterals.SqlDateMin;
        [DataProperty]
        public DateTime RifDocData { get { return rifDocData; } set { SetAndNotifyIfChanged(ref rifDocData, value); } }

        public TbDocTipo TbDocTipo { get { return tbDocTipo.Value; } }

        /// <summary>
        /// Returns true for every input; the arguments are not read.
        /// </summary>
        public static bool CheckEsiCliente(string codMatr, string anaTipo, int anaCod)
        {
            return true;
        }

        /// <summary>
        /// The lookup reads Key.Az and RifDocTipo when the value is first loaded, not when BindTo
        /// runs; storage must be a One.Repositories.OneStorage or the cast throws on that first
        /// load.
        /// </summary>
        public override void BindTo(ILocalStorage storage)
        {
            tbDocTipo = new HasOneRelation<TbDocTipo>(() => new Repositories.TbDocTipoRepository((One.Repositories.OneStorage)storage).Read(new TbDocTipoKey(Key.Az, RifDocTipo)));

            base.BindTo(storage);
        }
    }
}
