using System;

namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
    /// <summary>
    /// Describes one table column. StorageType has no default value, so ColumnType throws until a
    /// type is set.
    /// </summary>
    public class Column : IColumn
    {
        /// <summary>Crea una colonna vuota</summary>
        /// <remarks>Privato perche' alcuni parametri obbligatori sono inizializzati dietro le quinte e non esponibili in creazione</remarks>
        private Column() { }


        /// <summary>Crea una nuova colonna del nome indicato</summary>
        /// <param name="name">Nome della colonna</param>
        public Column(string name) : this()
        {
            this.Name = name;
            this.Nullable = false;
        }

        /// <summary>Crea una nuova colonna del nome e di tipo indicato</summary>
        /// <param name="name">Nome della colonna</param>
        /// <param name="type">Tipo della colonna</param>
        public Column(string name, StorageType type) : this(name)
        {
            this.StorageType = type;
        }

        public string Name
        {
            get;
            internal set;
        }

        public StorageType StorageType
        {
            get;
            set;
        }

        public bool Nullable
        {
            get;
            internal set;
        }

        public int Length
        {
            get;
            internal set;
        }

        public int Scale
        {
            get;
            internal set;
        }

        public string Default
        {
            get;
            internal set;
        }

        public Type ColumnType
        {
            get
            {
                return this.StorageType.ToNetType();
            }
        }
    }
}
