/*
 * Describes one view of a statistic: its key, description, type and group, and tagged definition
 * strings for up to eight measures and ten dimensions. It also holds a Meta string of tags for the
 * whole view. The constructor wraps each definition in a Lazy that parses it into a
 * StatVistaDefDim on first use, and DefVals, DefDims, QtaDefDim, ValDefDim and FindDim all work
 * from these. The is-linkable and is-browsable tags in Meta are read into fields at EndInit and
 * again whenever Meta changes. Equality and hashing rest only on StatVistaKey.
 */
using System;
using System.ComponentModel;
using One.Common.Entities;
using One.Core;
using One.Core.Data;
using BriraRa.Core;
using BriraRa.Constants;

namespace BriraRa.Entities
{
	[ModelInfo("StatViste")]
	public class StatVista : OneEntity
	{
		public StatVista()
			: this(new StatVistaKey()) {
		}

		/// <summary>
		/// Both flags stay true until UpdateMetaProperties reads Meta.
		/// </summary>
		private bool isLinkable = true;
		private bool isBrowsable = true;
		private string meta;

		/// <summary>
		/// Slot i holds definition i+1, and the array sizes fix the counts at ten dimensions and
		/// eight values.
		/// </summary>
		Lazy<StatVistaDefDim>[] defDims = new Lazy<StatVistaDefDim>[10];
		Lazy<StatVistaDefDim>[] defVals = new Lazy<StatVistaDefDim>[8];

		public StatVista(StatVistaKey key) {
			Key = key;
			StaRec = FlagStarec.Normale;
			// Each Lazy reads its DefVal property only on first access and then keeps the result,
			// so a later change to the string is not seen. The column names are overridden because
			// "DefVal1".Substring(3) would give ValFieldName "ValVal1".
			defVals[0] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal1), DefVal1) { ValFieldName = "Val1", DesFieldName = "" };
			});
			defVals[1] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal2), DefVal2) { ValFieldName = "Val2", DesFieldName = "" };
			});
			defVals[2] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal3), DefVal3) { ValFieldName = "Val3", DesFieldName = "" };
			});
			defVals[3] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal4), DefVal4) { ValFieldName = "Val4", DesFieldName = "" };
			});
			defVals[4] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal5), DefVal5) { ValFieldName = "Val5", DesFieldName = "" };
			});
			defVals[5] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal6), DefVal6) { ValFieldName = "Val6", DesFieldName = "" };
			});
			defVals[6] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal7), DefVal7) { ValFieldName = "Val7", DesFieldName = "" };
			});
			defVals[7] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim(nameof(DefVal8), DefVal8) { ValFieldName = "Val8", DesFieldName = "" };
			});

			// Here the derived names already match StatVal: "DefDim3" gives "ValDim3" and
			// "DesDim3".
			defDims[0] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim1", DefDim1);
			});
			defDims[1] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim2", DefDim2);
			});
			defDims[2] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim3", DefDim3);
			});
			defDims[3] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim4", DefDim4);
			});
			defDims[4] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim5", DefDim5);
			});
			defDims[5] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim6", DefDim6);
			});
			defDims[6] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim7", DefDim7);
			});
			defDims[7] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim8", DefDim8);
			});
			defDims[8] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim9", DefDim9);
			});
			defDims[9] = new Lazy<StatVistaDefDim>(() =>
			{
				return new StatVistaDefDim("DefDim10", DefDim10);
			});

			// Returns the first value definition, from Val1 to Val8, whose meta contains "qta" in
			// any case, and null if none does. Each definition it passes is parsed along the way.
			this.QtaDefDim = new Lazy<StatVistaDefDim>(() =>
			{
				foreach (var defVal in this.DefVals)
				{
					if (defVal.Value.Meta?.Contains("qta", StringComparison.InvariantCultureIgnoreCase) ?? false)
					{
						return defVal.Value;
					}
				}
				return null;
			});

			// Same search for "valore". IsMoney needs an exact match, but this one accepts any
			// meta that contains the word.
			this.ValDefDim = new Lazy<StatVistaDefDim>(() =>
			{
				foreach (var defVal in this.DefVals)
				{
					if (defVal.Value.Meta?.Contains("valore", StringComparison.InvariantCultureIgnoreCase) ?? false)
					{
						return defVal.Value;
					}
				}
				return null;
			});
			BindTo(Application.Current.One);
		}

		[CompositeKeyProperty]
		public StatVistaKey Key { get; private set; }

		[DataProperty]
		public string Des { get; set; }

		[DataProperty]
		public TipiStat Tipo { get; set; }

		[DataProperty]
		public string Gruppo { get; set; }

		[DataProperty] public string DefVal1 { get; set; }
		[DataProperty] public string DefVal2 { get; set; }
		[DataProperty] public string DefVal3 { get; set; }
		[DataProperty] public string DefVal4 { get; set; }
		[DataProperty] public string DefVal5 { get; set; }
		[DataProperty] public string DefVal6 { get; set; }
		[DataProperty] public string DefVal7 { get; set; }
		[DataProperty] public string DefVal8 { get; set; }

		[DataProperty] public string DefDim1 { get; protected set; }
		[DataProperty] public string DefDim2 { get; protected set; }
		[DataProperty] public string DefDim3 { get; protected set; }
		[DataProperty] public string DefDim4 { get; protected set; }
		[DataProperty] public string DefDim5 { get; protected set; }
		[DataProperty] public string DefDim6 { get; protected set; }
		[DataProperty] public string DefDim7 { get; protected set; }
		[DataProperty] public string DefDim8 { get; protected set; }
		[DataProperty] public string DefDim9 { get; protected set; }
		[DataProperty] public string DefDim10 { get; protected set; }

		[DataProperty(FromSchemaVersion = 18)]
		public string Meta
		{
			get { return meta; }
			protected set { SetAndNotifyIfChanged(ref meta, value, nameof(Meta)); }
		}

		public override string ToString()
		{
			return Des;
		}

		public override bool Equals(Object obj)
		{
			StatVista statVistaToCompare = obj as StatVista;
			if (statVistaToCompare == null)
			{
				return false;
			}

			return this.Key.Equals(statVistaToCompare.Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		public Lazy<StatVistaDefDim>[] DefDims => defDims;
		public Lazy<StatVistaDefDim>[] DefVals => defVals;
		public Lazy<StatVistaDefDim> QtaDefDim { get; private set; }
		public Lazy<StatVistaDefDim> ValDefDim { get; private set; }

		/// <summary>
		/// Reads the flags once loading has set Meta, before the base initialization completes.
		/// </summary>
		public override void EndInit()
		{
			UpdateMetaProperties();
			base.EndInit();
		}

		/// <summary>
		/// The flags are refreshed before the base call, so code notified of a Meta change already
		/// reads the new IsLinkable and IsBrowsable.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Meta))
			{
				UpdateMetaProperties();
			}

			base.OnPropertyChanged(e);
		}

		private void UpdateMetaProperties()
		{
			// A null Meta counts as "true". If bool.TryParse fails it sets its result to false, so
			// a value such as is-linkable=yes turns the flag off.
			var is_linkable = meta?.ExtractTag("is-linkable", "true") ?? "true";
			bool.TryParse(is_linkable, out isLinkable);

			var is_browsable = meta?.ExtractTag("is-browsable", "true") ?? "true";
			bool.TryParse(is_browsable, out isBrowsable);
		}

		public bool IsLinkable => this.isLinkable;
		public bool IsBrowsable => this.isBrowsable;

		/// <summary>
		/// Walks dimensions 1 to 10 in order and tries every name on each one. The first dimension
		/// whose meta ends with a name wins, whatever order the names are given in; null means no
		/// match.
		/// </summary>
		public StatVistaDefDim FindDim(params string[] fieldNames)
		{
			foreach (var defDim in this.DefDims)
			{
				foreach (var fieldName in fieldNames)
				{
					// A bare name gets a leading dot, so "Cod" matches "Anag.Cod" but not
					// "AnagCod". A dotted name is used as it is, so "Anag.Cod" also matches
					// "TbAnag.Cod".
					var str = fieldName.IndexOf('.') > -1 ? fieldName : "." + fieldName;

					if (defDim.Value.Meta.EndsWith(str, StringComparison.CurrentCultureIgnoreCase))
					{
						return defDim.Value;
					}
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Parsed form of one definition string: the StatVal columns it reads, its description, meta,
	/// level, sort order, limit and filter settings.
	/// </summary>
	public class StatVistaDefDim
	{
		public bool IsFilterVisible { get; set; } = true;

		public string FieldName { get; private set; }
		public string ValFieldName { get; set; }
		public string DesFieldName { get; set; }
		public string OrderByFieldName { get; set; }
		public string Des { get; set; }
		public string Meta { get; set; }
		public string XYZ { get; set; }
		public int Liv { get; set; }
		public OrderMode Order { get; set; }
		public int Limit { get; set; }
		public bool IsFilterRequired { get; set; }
		public bool IsMoney { get; set; }

		/// <summary>
		/// fieldName needs at least three characters, because the column names come from the text
		/// after them. For example "DefDim2" gives "ValDim2" and "DesDim2", and sorting defaults to
		/// the description column.
		/// </summary>
		public StatVistaDefDim(string fieldName, string defDim)
		{
			this.FieldName = fieldName;
			this.ValFieldName = "Val" + fieldName.Substring(3);
			this.DesFieldName = "Des" + fieldName.Substring(3);
			this.OrderByFieldName = "Des" + fieldName.Substring(3);

			// An empty definition gives empty strings, never null, so Meta checks such as FindDim
			// stay safe.
			if (string.IsNullOrEmpty(defDim))
			{
				this.Des = "";
				this.Meta = "";
				this.Liv = 0;
				this.XYZ = "";
				this.Order = OrderMode.Asc;
				this.IsFilterRequired = false;
				return;
			}
			this.Des = defDim.ExtractTag("des");
			this.Meta = defDim.ExtractTag("meta");
			this.XYZ = defDim.ExtractTag("xyz");

			// Only "desc", in any case, sorts descending; anything else sorts ascending. A liv
			// that does not parse leaves Liv at 0.
			this.Order = string.Compare(defDim.ExtractTag("order"), "desc", true) == 0 ? OrderMode.Desc : OrderMode.Asc;
			int.TryParse(defDim.ExtractTag("liv"), out var liv);
			this.Liv = liv;

			var orderByFieldName = defDim.ExtractTag("order-fieldname");
			if (!string.IsNullOrEmpty(orderByFieldName))
			{
				OrderByFieldName = orderByFieldName;
			}

			// Money only when meta is exactly "valore", ignoring case.
			this.IsMoney = string.Compare(this.Meta, "valore", true) == 0;

			if (string.Compare(defDim.ExtractTag("filter-visibility") ?? "", "hide", true) == 0)
			{
				this.IsFilterVisible = false;
			}

			// An unparsable filter-required or limit keeps the default of false or 0.
			if (bool.TryParse(defDim.ExtractTag("filter-required", "false"), out var isFilterRequired))
			{
				this.IsFilterRequired = isFilterRequired;
			}

			if (int.TryParse(defDim.ExtractTag("limit"), out var limit))
			{
				this.Limit = limit;
			}
		}

		/// <summary>
		/// Needs the filter to be visible and the meta to be one of the three code fields below,
		/// ignoring case.
		/// </summary>
		public bool IsFilterSupported()
		{
			return IsFilterVisible &&
				(string.Compare(this.Meta, "TbAgenti.Cod", true) == 0 ||
				string.Compare(this.Meta, "Anag.Cod", true) == 0 ||
				string.Compare(this.Meta, "TbRaggr.Cod", true) == 0);
		}
	}

	public class StatVistaKey
	{
		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public int CodStat { get; set; }

		[KeyProperty]
		public byte Cod { get; set; }

		public StatVistaKey()
			: this(0, 0, 0) { }

		public StatVistaKey(short az, int codStat, byte cod) {
			Az = az;
			CodStat = codStat;
			Cod = cod;
		}

		public override bool Equals(Object obj)
		{
			StatVistaKey statVistaKeyToCompare = obj as StatVistaKey;
			if (statVistaKeyToCompare == null)
			{
				return false;
			}

			return Az == statVistaKeyToCompare.Az &&
				   CodStat == statVistaKeyToCompare.CodStat &&
				   Cod == statVistaKeyToCompare.Cod;
		}

		public override int GetHashCode()
		{
			// Formats the same three parts that Equals compares, so (1, 20, 3) hashes "1-20-3".
			return String.Format("{0}-{1}-{2}", Az, CodStat, Cod).GetHashCode();
		}
	}
}
