/*
 * Groups DataSelect objects by name and reports over all of them. HasData is true if any select
 * has data and RowsCount is the sum of their rows; with no selects these are false and 0.
 */
namespace LorleTec.Sync.Common
{
	public class DataHolder
	{
		protected System.Collections.Generic.IDictionary<string, DataSelect> dataSelects;

		public DataHolder()
		{
			dataSelects = new System.Collections.Generic.Dictionary<string, DataSelect> ();
		}
		
		public System.Collections.Generic.IDictionary<string, DataSelect> DataSelects
		{
			get { return dataSelects; }
		}
		
		public void AddDataSelect(DataSelect ds)
		{
			// A second select with the same Name throws.
			dataSelects.Add(ds.Name, ds);
		}

		public bool HasData
		{
			get
			{
				bool has = false;
				foreach (DataSelect dataSelect in dataSelects.Values)
				{
					has |= dataSelect.HasData;
				}
				
				return has;
			} 
		}
		
		public int RowsCount
		{
			get
			{
				int rows = 0;
				foreach (DataSelect dataSelect in dataSelects.Values)
				{
					rows += dataSelect.RowsCount;
				}
				
				return rows;
			}
		}
	}
}
