/*
 * Holds one row of a statistic's results and one value taken from such a row. StatVal is a stored
 * entity keyed by StatValKey, made of company, statistic code and row. It carries eight decimal
 * measures and ten dimension code/description pairs. StatValue pairs one labelled decimal from
 * such a row with its StatVista, a series name and a grid position.
 */
using System;
using One.Core;
using One.Core.Data;
using One.Common.Entities;

namespace BriraRa.Entities
{
	public class StatVal : OneEntity
	{
		public StatVal()
			: this(new StatValKey()) {
		}

		/// <summary>
		/// The key is kept as passed; the parameterless constructor supplies a fresh StatValKey
		/// built from zeros.
		/// </summary>
		public StatVal(StatValKey key) {
			Key = key;
		}

		[CompositeKeyProperty]
		public StatValKey Key { get; private set; }

		[DataProperty] public byte CodStatVista { get; set; }

		/// <summary>
		/// The measures line up with StatVista's value definitions, so DefVal1 maps to Val1 and so
		/// on up to DefVal8 and Val8.
		/// </summary>
		[DataProperty] public decimal Val1 { get; set; }
		[DataProperty] public decimal Val2 { get; set; }
		[DataProperty] public decimal Val3 { get; set; }
		[DataProperty] public decimal Val4 { get; set; }
		[DataProperty] public decimal Val5 { get; set; }
		[DataProperty] public decimal Val6 { get; set; }
		[DataProperty] public decimal Val7 { get; set; }
		[DataProperty] public decimal Val8 { get; set; }

		/// <summary>
		/// Dimension N keeps its code in ValDimN and its text in DesDimN, which are the names
		/// StatVistaDefDim derives from DefDimN.
		/// </summary>
		[DataProperty] public string ValDim1 { get; set; }
		[DataProperty] public string DesDim1 { get; set; }
		[DataProperty] public string ValDim2 { get; set; }
		[DataProperty] public string DesDim2 { get; set; }
		[DataProperty] public string ValDim3 { get; set; }
		[DataProperty] public string DesDim3 { get; set; }
		[DataProperty] public string ValDim4 { get; set; }
		[DataProperty] public string DesDim4 { get; set; }
		[DataProperty] public string ValDim5 { get; set; }
		[DataProperty] public string DesDim5 { get; set; }
		[DataProperty] public string ValDim6 { get; set; }
		[DataProperty] public string DesDim6 { get; set; }
		[DataProperty] public string ValDim7 { get; set; }
		[DataProperty] public string DesDim7 { get; set; }
		[DataProperty] public string ValDim8 { get; set; }
		[DataProperty] public string DesDim8 { get; set; }
		[DataProperty] public string ValDim9 { get; set; }
		[DataProperty] public string DesDim9 { get; set; }
		[DataProperty] public string ValDim10 { get; set; }
		[DataProperty] public string DesDim10 { get; set; }

		/// <summary>
		/// This property and the next have no DataProperty attribute, unlike the columns above.
		/// </summary>
		public string OrderKey { get; set; }

		public StatVistaDefDim LabelStatVistaDefDim { get; set; }
	}

	public class StatValKey
	{
		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public int CodStat { get; set; }

		[KeyProperty]
		public int Riga { get; set; }

		public StatValKey()
			: this(0, 0, 0) {
		}

		public StatValKey(short az, int codStat, int riga) {
			Az = az;
			CodStat = codStat;
			Riga = riga;
		}

		public override bool Equals(Object obj)
		{
			StatValKey statValKeyToCompare = obj as StatValKey;
			if (statValKeyToCompare == null)
			{
				return false;
			}

			return Az == statValKeyToCompare.Az &&
				   CodStat == statValKeyToCompare.CodStat &&
				   Riga == statValKeyToCompare.Riga;
		}

		public override int GetHashCode()
		{
			// Equal keys format to the same text, so they always hash alike; for example (1, 20,
			// 3) gives "1-20-3".
			return String.Format("{0}-{1}-{2}", Az, CodStat, Riga).GetHashCode();
		}
	}

	public class StatValue
	{
		public string Serie 
		{
			get;
			set;
		}

		public string Label
		{
			get;
			set;
		}

		public decimal? Value
		{
			get;
			set;
		}

		public StatVal StatVal
		{
			get;
			private set;
		}

		public StatVista StatVista
		{
			get;
			private set;
		}

		public int CurrentGridRow
		{
			get;
			set;
		}

		public int CurrentGridCol
		{
			get;
			set;
		}

		public StatVistaDefDim ValueStatVistaDefDim
		{
			get;
			set;
		}

		/// <summary>
		/// StatVal and StatVista can be set only here. A null or empty label becomes "(nessuno)",
		/// and serie defaults to an empty string.
		/// </summary>
		public StatValue(StatVista statVista, StatVal statVal, string label, decimal? value, string serie = "")
		{
			StatVista = statVista;
			StatVal = statVal;
			Serie = serie;
			Label = string.IsNullOrEmpty(label) ? "(nessuno)" : label;
			Value = value;

		}

		public override string ToString()
		{
			// With serie "A", label "North" and value 12.5 this gives "[A-North: 12.5]", and a
			// null Value prints nothing after the colon.
			return $"[{Serie}-{Label}: {Value}]";
		}
	}
}
