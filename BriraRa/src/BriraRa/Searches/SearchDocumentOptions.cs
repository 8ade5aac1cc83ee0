/*
 * Holds the criteria for searching documents: type, year, series and number, state flags, date
 * range, customer, destination and article keys, and collection state. Every property except
 * MerceDaRibaltare raises a change notification when its value changes.
 */
using BriraRa.Constants;
using BriraRa.Entities;
using System;
using LorleTec.Core.Data;

namespace BriraRa.Searches
{
	public class SearchDocumentOptions : LorleTec.Foundations.ObservableObject
	{
		private string tipo = "";
		public string Tipo
		{
			get => tipo;
			set => this.SetAndNotifyIfChanged(ref tipo, value);
		}

		private string docTipo = "";
		public string DocTipo
		{
			get => docTipo;
			set => this.SetAndNotifyIfChanged(ref docTipo, value);
		}

		private short anno;
		public short Anno
		{
			get => anno;
			set => this.SetAndNotifyIfChanged(ref anno, value);
		}

		private string serie = "";
		public string Serie
		{
			get => serie;
			set => this.SetAndNotifyIfChanged(ref serie, value);
		}

		private int nr;
		public int Nr
		{
			get => nr;
			set => this.SetAndNotifyIfChanged(ref nr, value);
		}

		/// <summary>
		/// Nullable, and it starts as false rather than null.
		/// </summary>
		private bool? evasi = false;
		public bool? Evasi
		{
			get => evasi;
			set => this.SetAndNotifyIfChanged(ref evasi, value);
		}

		private bool sospesi;
		public bool Sospesi
		{
			get => sospesi;
			set => this.SetAndNotifyIfChanged(ref sospesi, value);
		}

		/// <summary>
		/// The default range, from SqlDateMin to SqlDateMax, sets no limit on document dates.
		/// </summary>
		private DateTime daData = SqlLiterals.SqlDateMin;
		public DateTime DaData
		{
			get => daData;
			set => this.SetAndNotifyIfChanged(ref daData, value);
		}

		private DateTime aData = SqlLiterals.SqlDateMax;
		public DateTime AData
		{
			get => aData;
			set => this.SetAndNotifyIfChanged(ref aData, value);
		}

		/// <summary>
		/// Copied from the app options when the instance is created, so later option changes don't
		/// reach an existing instance.
		/// </summary>
		public bool enablePrzList = BriraRa.Forms.App.Current.Options.EnablePrzList;
		public bool EnablePrzList
		{
			get => enablePrzList;
			set => this.SetAndNotifyIfChanged(ref enablePrzList, value);
		}

		private bool visPrzList;
		public bool VisPrzList
		{
			get => visPrzList;
			set => this.SetAndNotifyIfChanged(ref visPrzList, value);
		}

		/// <summary>
		/// The keys start as their Empty values rather than null.
		/// </summary>
		private AnagKey anagKey = AnagKey.Empty;
		public AnagKey AnagKey
		{
			get => anagKey;
			set => this.SetAndNotifyIfChanged(ref anagKey, value);
		}

		private AnagDestKey anagDestKey = AnagDestKey.Empty;
		public AnagDestKey AnagDestKey
		{
			get => anagDestKey;
			set => this.SetAndNotifyIfChanged(ref anagDestKey, value);
		}

		private int syncState;
		public int SyncState
		{
			get => syncState;
			set => this.SetAndNotifyIfChanged(ref syncState, value);
		}

		private ArticoloKey articoloKey = ArticoloKey.Empty;
		public ArticoloKey ArticoloKey
		{
			get => articoloKey;
			set => this.SetAndNotifyIfChanged(ref articoloKey, value);
		}

		private StatoIncasso incassati;
		public StatoIncasso Incassati
		{
			get => incassati;
			set => this.SetAndNotifyIfChanged(ref incassati, value);
		}

		/// <summary>
		/// A plain auto-property, so assigning it raises no change notification.
		/// </summary>
		public bool? MerceDaRibaltare { get; set; }
	}
}
