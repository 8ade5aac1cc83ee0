/*
 * Entity mapped to model "TbStrBar" and keyed by the composite TbStrBarKey. Its plain
 * auto-properties are marked as stored columns, and identity rests on the key alone. Unlike
 * Contatto, the constructor binds no storage, so callers must bind it before use.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo("TbStrBar")]
    public class TbStrBar : OneEntity
    {
        public TbStrBar() : this(new TbStrBarKey())
        {
        }

        public TbStrBar(TbStrBarKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbStrBarKey Key { get; protected set; }

        [DataProperty]
        public byte Tipo
        {
            get;
            set;
        }
        [DataProperty]
        public string Sep
        {
            get;
            set;
        }
        [DataProperty]
        public string Defin
        {
            get;
            set;
        }

        [DataProperty]
        public string AnaTipo
        {
            get;
            set;
        }

        [DataProperty]
        public int AnaCod
        {
            get;
            set;
        }

        [DataProperty]
        public string CodDocTipo
        {
            get;
            set;
        }

        [DataProperty]
        public string CodUm
        {
            get;
            set;
        }

        /// <summary>
        /// The hash comes from the key, matching Equals, so instances behave consistently as
        /// dictionary keys or set members.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        /// <summary>
        /// Two instances with equal keys are equal even when their column values differ; any other
        /// type, or null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TbStrBar e = obj as TbStrBar;
            if (e == null)
            {
                return false;
            }
            return this.Key.Equals(e.Key);
        }
    }
}
