/*
 * Carries options for a document: its key, an AnagKey, a default number of quantity decimals and a
 * list of user mandatory fields.
 */
using System.Collections.Generic;
using One.Common;
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Constants;

namespace BriraRa.Entities
{
	public class DocumentoOptions
	{
		public List<string> UserMandatoryFields { get; private set; } = new List<string>();

		public DocTesKey DocKey { get; set; }

		public AnagKey AnagKey { get; set; }

		public int DefaultQtyNrDec { get; set; }
	}
}
