/*
 * Describes one table column by name, storage type, nullability, length, scale and default, with
 * the .NET type derived from the storage type on each read.
 */
using System;

namespace LorleTec.Core.Data.DatabaseSchema
{
    public class Column : IColumn
    {
        #region Constructors
        private Column()
        {
        }

        /// <summary>
        /// Columns start as not nullable; Length, Scale and Default keep their default values
        /// unless set inside the assembly.
        /// </summary>
        public Column(string name)
            : this()
        {
            this.Name = name;
            this.Nullable = false;
        }

        public Column(string name, StorageType type)
            : this(name)
        {
            this.StorageType = type;
        }
        #endregion

        #region Properties
        public string Name { get; internal set; }

        public StorageType StorageType { get; set; }

        public bool Nullable { get; internal set; }

        public int Length { get; internal set; }

        public int Scale { get; internal set; }

        public string Default { get; internal set; }

        public Type ColumnType =>this.StorageType.ToNetType();

		#endregion
	}
}
