/*
 * Models a call record as a storable entity whose properties raise change notices and that tracks
 * whether it has been edited. Four related records (agent, customer, collection document and job)
 * are loaded on demand. Each is read by a lambda that casts the bound storage to OneStorage, takes
 * the company code from it and uses code fields held on this object. When any of those codes
 * changes, OnPropertyChanged resets the matching relation and announces it. Any other change made
 * outside initialization marks the record dirty. ChiamataKey identifies a call and can compute the
 * next number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Constants;
using BriraRa.Repositories;
using LorleTec.Core.Data;

namespace BriraRa.Entities
{
	#region entity
	[ModelInfo("Chiamate")]
	public class Chiamata : OneEntity, IOriginalValues<Chiamata>
	{
		private Chiamata originalValue;
		private HasOneRelation<Anag> anag;
		private HasOneRelation<Commessa> commessa;
		private HasOneRelation<DocTes> doc;
		private HasOneRelation<TbAgente> agente;

		public Chiamata() : this(new ChiamataKey())
		{
			Key = new ChiamataKey();
		}

		public Chiamata(ChiamataKey key)
		{
			Key = key;
			// Each loader reads the code fields when it runs, not when it is built, so a reload
			// after Reset uses the current codes. The company comes from the storage, not from
			// Key.Az.
			agente = new HasOneRelation<TbAgente>(() =>
			{
				var oneStorage = (One.Repositories.OneStorage)storage;
				var repository = new TbAgentiRepository(oneStorage);
				return repository.Read(new TbAgenteKey(oneStorage.CodAz, this.codAge));
			});
			anag = new HasOneRelation<Anag>(() =>
			{
				var oneStorage = (One.Repositories.OneStorage)storage;
				var repository = new AnagRepository(oneStorage);
				return repository.Read(new AnagKey(oneStorage.CodAz, this.anaTipo, this.anaCod));
			});
			doc = new HasOneRelation<DocTes>(() =>
			{
				var oneStorage = (One.Repositories.OneStorage)storage;
				var repository = new DocTesRepository(oneStorage);
				return repository.Read(new DocTesKey(oneStorage.CodAz, this.docColTipo, this.docColAnno, this.docColSerie, this.docColNr));
			});
			commessa = new HasOneRelation<Commessa>(() =>
			{
				var oneStorage = (One.Repositories.OneStorage)storage;
				var repository = new CommesseRepository(oneStorage);
				return repository.Read(new CommessaKey(oneStorage.CodAz, this.codComm));
			});
		}

		[CompositeKeyProperty]
		public ChiamataKey Key { get; protected set; }

		[DataProperty]
		public string AnaTipo
		{
			get => anaTipo;
			set => SetAndNotifyIfChanged(ref anaTipo, value);
		}

		protected string anaTipo = "";

		[DataProperty]
		public int AnaCod
		{
			get => anaCod;
			set => SetAndNotifyIfChanged(ref anaCod, value);
		}

		protected int anaCod;

		[DataProperty]
		public string CodComm
		{
			get => codComm;
			set => SetAndNotifyIfChanged(ref codComm, value);
		}

		protected string codComm = "";

		[DataProperty]
		public string Motivo
		{
			get => motivo;
			set => SetAndNotifyIfChanged(ref motivo, value);
		}

		protected string motivo = "";

		[DataProperty]
		public string LavEff
		{
			get => lavEff;
			set => SetAndNotifyIfChanged(ref lavEff, value);
		}

		protected string lavEff = "";

		[DataProperty]
		public DateTime DaData
		{
			get => daData;
			set => SetAndNotifyIfChanged(ref daData, value);
		}

		/// <summary>
		/// The dates default to SqlLiterals.SqlDateMin, not to default(DateTime).
		/// </summary>
		protected DateTime daData = SqlLiterals.SqlDateMin;

		[DataProperty]
		public DateTime AData
		{
			get => aData;
			set => SetAndNotifyIfChanged(ref aData, value);
		}

		protected DateTime aData = SqlLiterals.SqlDateMin;

		[DataProperty]
		public bool DirInt
		{
			get => dirInt;
			set => SetAndNotifyIfChanged(ref dirInt, value);
		}

		protected bool dirInt = true;

		[DataProperty]
		public byte[] Firma
		{
			get => firma;
			set => SetAndNotifyIfChanged(ref firma, value);
		}

		protected byte[] firma;

		[DataProperty]
		public short CodOper
		{
			get => codOper;
			set => SetAndNotifyIfChanged(ref codOper, value);
		}

		protected short codOper;

		[DataProperty]
		public string CodAge
		{
			get => codAge;
			set => SetAndNotifyIfChanged(ref codAge, value);
		}

		protected string codAge = "";

		[DataProperty]
		public string DocColTipo
		{
			get => docColTipo;
			set => SetAndNotifyIfChanged(ref docColTipo, value);
		}

		protected string docColTipo = "";

		[DataProperty]
		public short DocColAnno
		{
			get => docColAnno;
			set => SetAndNotifyIfChanged(ref docColAnno, value);
		}

		protected short docColAnno;

		[DataProperty]
		public string DocColSerie
		{
			get => docColSerie;
			set => SetAndNotifyIfChanged(ref docColSerie, value);
		}

		protected string docColSerie = "";

		[DataProperty]
		public int DocColNr
		{
			get => docColNr;
			set => SetAndNotifyIfChanged(ref docColNr, value);
		}

		protected int docColNr;

		[DataProperty]
		public byte Stato
		{
			get => stato;
			set => SetAndNotifyIfChanged(ref stato, value);
		}

		protected byte stato;

		[DataProperty(FromSchemaVersion = 10)]
		public string MotivoOreNonPag
		{
			get => motivoOreNonPag;
			set => SetAndNotifyIfChanged(ref motivoOreNonPag, value);
		}

		protected string motivoOreNonPag = "";

		[DataProperty(FromSchemaVersion = 11)]
		public decimal OreNonPag
		{
			get => oreNonPag;
			set
			{
				// Negative hours are stored as 0, so OrePag never works from a negative amount.
				if (value < 0)
					value = 0;
				SetAndNotifyIfChanged(ref oreNonPag, value);
			}
		}

		protected decimal oreNonPag;

		[DataProperty(FromSchemaVersion = 11)]
		public decimal OreTotali
		{
			get => oreTotali;
			set
			{
				if (value < 0)
					value = 0;
				SetAndNotifyIfChanged(ref oreTotali, value);
			}
		}

		protected decimal oreTotali;

		[DataProperty(FromSchemaVersion = 11)]
		public DateTime Data
		{
			get => data;
			set => SetAndNotifyIfChanged(ref data, value);
		}

		protected DateTime data = SqlLiterals.SqlDateMin;

		public TbAgente Agente
		{
			get
			{
				return agente.Value;
			}
		}

		public Anag Anag
		{
			get
			{
				return anag.Value;
			}
		}

		public DocTes Doc
		{
			get
			{
				return doc.Value;
			}
		}

		public Commessa Commessa
		{
			get
			{
				return commessa.Value;
			}
		}

		public decimal OrePag
		{
			get
			{
				// Paid hours are total minus unpaid, floored at 0. For example, 8 total and 2
				// unpaid give 6, while 2 total and 5 unpaid give 0.
				var orePag = OreTotali - OreNonPag;
				if (orePag < 0)
					orePag = 0;
				return orePag;
			}
		}

		public bool IsDirty
		{
			get => isDirty;
			set => SetAndNotifyIfChanged(ref isDirty, value);
		}

		private bool isDirty;

		public virtual Chiamata OriginalValue
		{
			get
			{
				// The snapshot is created once, empty, and bound to the current storage; BindTo
				// keeps it on the same storage afterwards.
				if (originalValue is null)
				{
					originalValue = new Chiamata();
					originalValue.BindTo(storage);
				}

				return originalValue;
			}
		}

		public override void BindTo(ILocalStorage storage)
		{
			base.BindTo(storage);

			// The snapshot is only rebound if it has already been created; otherwise the getter
			// binds it when it is first read.
			if (originalValue != null)
				originalValue.BindTo(storage);
		}

		public override string ToString()
		{
			// Reading Anag here can trigger a repository read for the customer.
			return $"Chiam. nr {Key?.Nr} - {Anag?.RagSoc}";
		}

		public override bool Equals(object obj)
		{
			Chiamata other = obj as Chiamata;

			if (other is null)
				return false;

			return other.Key.Equals(Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// The base handler runs first. Each branch then resets the relation built from the
			// changed codes and announces the related property, so bindings read it again.
			if (e.PropertyName == nameof(AnaTipo) || e.PropertyName == nameof(AnaCod))
			{
				anag?.Reset();
				NotifyPropertyChanged<Anag>(() => Anag);
			}
			else if (e.PropertyName == nameof(OreTotali) || e.PropertyName == nameof(OreNonPag))
			{
				// OrePag has no setter, so its notice is raised here whenever either of its inputs
				// changes.
				NotifyPropertyChanged<decimal>(() => OrePag);
			}
			else if (e.PropertyName == nameof(CodAge))
			{
				agente.Reset();
				NotifyPropertyChanged<TbAgente>(() => Agente);
			}
			else if (e.PropertyName == nameof(CodComm))
			{
				commessa.Reset();
				NotifyPropertyChanged<Commessa>(() => Commessa);
			}
			else if (e.PropertyName == nameof(DocColTipo) || e.PropertyName == nameof(DocColAnno) ||
				e.PropertyName == nameof(DocColSerie) || e.PropertyName == nameof(DocColNr))
			{
				doc.Reset();
				NotifyPropertyChanged<DocTes>(() => Doc);
			}

			// Changes made during initialization are not edits. IsDirty is excluded so that
			// setting it here does not recurse, and OrePag is excluded so that recomputing paid
			// hours does not by itself mark the record dirty.
			if (Initializing == false &&
				e.PropertyName != nameof(IsDirty) &&
				e.PropertyName != nameof(OrePag))
				IsDirty = true;
		}

		/// <summary>
		/// Returns at most one issue, based on the customer's record state. A blocked customer
		/// gives an issue whose second argument is true when the SbloccoCliente option contains
		/// 'B'. An annulled customer gives a plain issue, and any other state gives an empty list.
		/// </summary>
		public IEnumerable<ValidationIssue> GetValidationIssuesCliente()
		{
			List<ValidationIssue> issues = new List<ValidationIssue>();

			if (Anag.StaRec == FlagStarec.Bloccato)
			{
				issues.Add(new ValidationIssue("Cliente con blocco fisso in anagrafica", Application.Current.Options.SbloccoCliente.IndexOf('B') != -1));
			}
			else if (Anag.StaRec == FlagStarec.Annullato)
			{
				issues.Add(new ValidationIssue("Cliente annullato"));
			}

			return issues;
		}
	}
	#endregion entity

	#region key
	public class ChiamataKey
	{
		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public string PartId { get; set; }

		[KeyProperty]
		public int Nr { get; set; }

		public ChiamataKey() : this(0, "", 0) { }

		public ChiamataKey(short az, string partId, int nr)
		{
			Az = az;
			PartId = partId;
			Nr = nr;
		}

		public override bool Equals(object obj)
		{
			ChiamataKey K = obj as ChiamataKey;
			if (K == null)
				return false;
			// Az and Nr must match exactly, while PartId is compared ignoring case.
			return Az == K.Az && Nr == K.Nr && string.Compare(PartId, K.PartId, true) == 0;
		}

		public override int GetHashCode()
		{
			// PartId is hashed ignoring case, with null treated as an empty string, so keys that
			// are equal under Equals share a hash.
			return $"{Az}-{Nr}".GetHashCode() ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(PartId ?? "");
		}

		/// <summary>
		/// The next number is the repository's highest Nr for this company and part id plus one, so
		/// a highest Nr of 41 gives 42.
		/// </summary>
		internal static ChiamataKey CreateNewKey(short az, string partId)
		{
			var repository = new ChiamateRepository(Application.Current.One);
			return new ChiamataKey(az, partId, repository.MaxNr(az, partId) + 1);
		}

		/// <summary>
		/// A shared key with company 0, an empty part id and number 0.
		/// </summary>
		public static readonly ChiamataKey Empty = new ChiamataKey();
	}
	#endregion key
}
