/*
 * Holds DataTables in a dictionary keyed by name, empty on construction.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public class DataSet
	{
		public Dictionary<String, DataTable> Tables { get; set; }

		public DataSet()
		{
			Tables = new Dictionary<String, DataTable>();
		}
	}
}
