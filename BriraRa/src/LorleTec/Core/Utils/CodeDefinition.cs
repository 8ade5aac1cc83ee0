/*
 * Describes one barcode layout and decides whether a scanned code fits it. A fixed-length layout
 * is checked by its length plus the literal characters it contains. A variable-length one is
 * checked by how many separators it has, or else by being longer than its prefix and suffix
 * together. CodeDefinitions takes the first definition that fits and slices the code by Structure.
 */
using System;

namespace LorleTec.Core.Utils
{
	public class CodeDefinition
	{
		public string FilterAnaTipo { get; set; }
		public int FilterAnaCod { get; set; }
		public string FilterCodDocTipo { get; set; }
		public string CodUm { get; set; }
		public short LungPref { get; set; }
		public short LungSuff { get; set; }
		public string CodBarDefin { get; set; }
		public string Structure;
		public BarcodeDefinitionTypes Type;
		public string Separator = "";
		private string mask = "";
		public char PadLeft;
		private bool maskAssigned = false;
		/// <summary>
		/// Number of separator characters in the structure; a variable-length code must contain
		/// exactly as many.
		/// </summary>
		private int separatorOccurenceCount = 0;

		public CodeDefinition(string structure, BarcodeDefinitionTypes type)
				: this(structure, type, "")
		{
		}

		public CodeDefinition(string structure, BarcodeDefinitionTypes type, string separator)
				: this(structure, type, separator, "", 0, "", "", 0, 0, "")
		{
		}

		public CodeDefinition(string structure, BarcodeDefinitionTypes type, string separator, string filterAnaTipo, int filterAnaCod, string filterCodDocTipo, string codUm, short lungPref,
				short lungSuff, string codBarDefin)
		{
			this.Structure = structure;
			this.Type = type;
			this.Separator = separator;
			// Without a separator, prefix or suffix nothing would mark a variable-length code, so
			// such a definition is refused.
			if (type == BarcodeDefinitionTypes.VariableLength && string.IsNullOrEmpty(separator) && lungPref == 0 && lungSuff == 0)
			{
				throw new Exception("Non e' possibile definire un barcode a lunghezza variabile con separatore vuoto e senza prefisso o suffisso");
			}
			if (!string.IsNullOrEmpty(separator))
			{
				separatorOccurenceCount = Barcode.CountChar(structure, separator[0]);
			}
			if (type == BarcodeDefinitionTypes.FixedLength)
			{
				// A backslash makes the next character a literal, and digits are literals on their
				// own; every other character becomes '_'. Example: structure AAAA\X99LL gives mask
				// ____X99__ and, once backslashes are removed, Structure AAAAX99LL.
				bool skipChar = false;
				foreach (char c in structure)
				{
					if (skipChar)
					{
						mask += c;
						skipChar = false;
						if (!maskAssigned)
						{
							maskAssigned = true;
						}
						continue;
					}
					if (char.IsNumber(c))
					{
						mask += c;
						if (!maskAssigned)
						{
							maskAssigned = true;
						}
						continue;
					}
					if (c == '\\')
					{
						skipChar = true;
					}
					else
					{
						mask += "_";
					}
				}
			}
			// With no literal at all the mask stays empty, and IsDefinitionValidFor then never
			// accepts a fixed-length code.
			if (!maskAssigned)
			{
				mask = "";
			}
			Structure = Structure.Replace("\\", "");
			FilterAnaTipo = filterAnaTipo;
			FilterAnaCod = filterAnaCod;
			FilterCodDocTipo = filterCodDocTipo;
			CodUm = codUm;
			LungPref = lungPref;
			LungSuff = lungSuff;
			CodBarDefin = codBarDefin;
			if (type == BarcodeDefinitionTypes.FixedLength)
			{
				// For fixed-length layouts the separator's first character is reused as the left
				// padding trimmed from CodArt, Barcode and Lotto.
				if ((separator ?? "").Length > 0)
				{
					PadLeft = separator[0];
				}
			}
		}

		public bool IsDefinitionValidFor(string barcode)
		{
			bool res = false;
			if (Type == BarcodeDefinitionTypes.VariableLength)
			{
				if (!string.IsNullOrEmpty(Separator))
				{
					res = (Barcode.CountChar(barcode, Separator[0]) == separatorOccurenceCount);
				}
				else if (LungPref > 0 || LungSuff > 0)
				{
					res = (barcode.Length > (LungPref + LungSuff));
				}
				return res;
			}
			else
			{
				if (barcode.Length == Structure.Length)
				{
					if (maskAssigned)
					{
						string barcodeMask = "";
						// The scanned character is copied wherever the mask holds a literal and
						// '_' elsewhere, then the two are compared ignoring case: with mask
						// ____X99__, 1234x99ab matches but 1234X98ab does not.
						for (int i = 0; i < barcode.Length; i++)
						{
							if (mask[i] == '_')
							{
								barcodeMask += "_";
							}
							else
							{
								barcodeMask += barcode[i];
							}
						}
						res = (string.Compare(mask, barcodeMask, StringComparison.CurrentCultureIgnoreCase) == 0);
					}
				}
				return res;
			}
		}
	}
}
