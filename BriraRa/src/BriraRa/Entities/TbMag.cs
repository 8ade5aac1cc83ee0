/*
 * Storage-mapped record keyed by a company and an integer code, with Des, Targa and PropSerie
 * columns.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo] 
	public class TbMag : OneEntity
	{		
		#region Attributi

		[CompositeKeyProperty]
        public TbMagKey Key { get; protected set; }
		[DataProperty] public string Des { get; set; }
		[DataProperty] public string Targa { get; set; }
        [DataProperty] public string PropSerie { get; set; }
        /// <summary>
        /// FromSchemaVersion ties CicloXE to schema version 1 and ties AnaTipo, AnaCod and CodDest
        /// to version 18.
        /// </summary>
        [DataProperty(FromSchemaVersion = 1)] public int CicloXE { get; set; }
        [DataProperty(FromSchemaVersion = 18)] public string AnaTipo { get; set; }
        [DataProperty(FromSchemaVersion = 18)] public int AnaCod { get; set; }
        [DataProperty(FromSchemaVersion = 18)] public string CodDest { get; set; }
		#endregion
		
		/// <summary>
		/// The default key is company 0 with code 0.
		/// </summary>
		public TbMag() : this(new TbMagKey()) { }
        public TbMag(TbMagKey key)
        {
            Key = key;
        }
    }
}
