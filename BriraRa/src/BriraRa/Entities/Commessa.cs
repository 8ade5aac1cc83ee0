/*
 * Models a job as a storable entity with a description, a customer, open and close dates and a
 * linked collection document, keyed by company and code. The customer and the document are loaded
 * on demand by lambdas that read the bound storage's company code and this object's code fields.
 * OnPropertyChanged resets and re-announces the matching relation whenever one of those codes
 * changes. OriginalValue holds a lazily created empty Commessa that follows this object's storage
 * binding.
 */
using System;
using System.Linq.Expressions;
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
	#region entity
	[ModelInfo("Commesse")]
	public class Commessa : OneEntity, IOriginalValues<Commessa>
	{
		private Commessa originalValue;
		private HasOneRelation<Anag> anag;
		private HasOneRelation<DocTes> doc;

		public Commessa() : this(new CommessaKey())
		{
		}

		public Commessa(CommessaKey key)
		{
			Key = key;
			// The loaders read anaTipo, anaCod and the document fields at call time, so after
			// Reset the next read uses the current values. The company comes from the storage, not
			// from Key.Az.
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
		}

		[CompositeKeyProperty]
		public CommessaKey Key { get; protected set; }

		[DataProperty]
		public string Des
		{
			get => des;
			set => SetAndNotifyIfChanged(ref des, value);
		}

		/// <summary>
		/// Unlike in Chiamata, these string fields start as null rather than as empty strings.
		/// </summary>
		protected string des;

		[DataProperty]
		public string AnaTipo
		{
			get => anaTipo;
			set => SetAndNotifyIfChanged(ref anaTipo, value);
		}

		protected string anaTipo;

		[DataProperty]
		public int AnaCod
		{
			get => anaCod;
			set => SetAndNotifyIfChanged(ref anaCod, value);
		}

		protected int anaCod;

		[DataProperty]
		public DateTime DataAper
		{
			get => dataAper;
			set => SetAndNotifyIfChanged(ref dataAper, value);
		}

		protected DateTime dataAper;

		[DataProperty]
		public DateTime DataChius
		{
			get => dataChius;
			set => SetAndNotifyIfChanged(ref dataChius, value);
		}

		protected DateTime dataChius;

		protected DateTime dataScad;

		[DataProperty]
		public string DocColTipo
		{
			get => docColTipo;
			set => SetAndNotifyIfChanged(ref docColTipo, value);
		}

		protected string docColTipo;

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

		protected string docColSerie;

		[DataProperty]
		public int DocColNr
		{
			get => docColNr;
			set => SetAndNotifyIfChanged(ref docColNr, value);
		}

		protected int docColNr;

		protected int docColRiga;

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

		/// <summary>
		/// The line shown under the description in lists: the code, then the customer when the
		/// job is linked to one, e.g. "C01 - Rossi Srl".
		/// </summary>
		public string Details
		{
			get
			{
				// Linked means anaCod is not 0, and only then is the customer loaded. If no
				// customer is found, the text after the dash is empty.
				return anaCod != 0 ? $"{Key.Cod} - {Anag?.RagSoc}" : Key.Cod;
			}
		}

		public virtual Commessa OriginalValue
		{
			get
			{
				if (originalValue == null)
				{
					originalValue = new Commessa();
					originalValue.BindTo(storage);
				}

				return originalValue;
			}
		}

		public override void BindTo(ILocalStorage storage)
		{
			base.BindTo(storage);

			// Only a snapshot that has already been created is rebound; one that has never been
			// read is bound when it is created.
			if (originalValue != null)
				originalValue.BindTo(storage);
		}

		public override string ToString()
		{
			// A null description yields an empty string.
			return $"{des}";
		}

		public override bool Equals(object obj)
		{
			Commessa other = obj as Commessa;

			if (other is null)
				return false;

			return other.Key.Equals(Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Here the relation is reset and re-announced before the base handler runs, which is
			// the reverse of the order in Chiamata.
			if (e.PropertyName == nameof(AnaTipo) || e.PropertyName == nameof(AnaCod))
			{
				anag.Reset();
				NotifyPropertyChanged<Anag>(() => Anag);
			}
			else if (e.PropertyName == nameof(DocColTipo) || e.PropertyName == nameof(DocColAnno) ||
				e.PropertyName == nameof(DocColSerie) || e.PropertyName == nameof(DocColNr))
			{
				doc.Reset();
				NotifyPropertyChanged<DocTes>(() => Doc);
			}

			base.OnPropertyChanged(e);
		}
	}
	#endregion entity

	#region key
	public class CommessaKey
	{
		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public string Cod { get; set; }

		public CommessaKey() : this(0, "") { }

		public CommessaKey(short az, string cod)
		{
			Az = az;
			Cod = cod;
		}

		public override bool Equals(object obj)
		{
			CommessaKey K = obj as CommessaKey;
			if (K == null)
				return false;
			// Unlike the other keys here, Cod is compared with ==, so case matters.
			return Az == K.Az && Cod == K.Cod;
		}

		public override int GetHashCode()
		{
			// Hashes the "Az-Cod" text, so company 1 with code C01 hashes "1-C01"; this is
			// consistent with the case-sensitive Equals.
			return $"{Az}-{Cod}".GetHashCode();
		}

		public static readonly CommessaKey Empty = new CommessaKey();
	}
	#endregion key
}
