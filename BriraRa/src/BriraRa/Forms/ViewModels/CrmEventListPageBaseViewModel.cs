/*
 * Loads activities and calls for a date range into bindable collections, keeps IsEmpty in step
 * with the activity list, and supplies the commands and colours that event list pages use.
 * UpdateView cancels any load still running, remembers the range for RefreshView, and awaits Read,
 * which subclasses extend. Each load owns a fresh cancellation source. A superseded load ends in
 * an OperationCanceledException, which UpdateView swallows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using BriraRa.Core;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Repositories;
using LorleTec.Core.Data;
using One.Forms.Commands;
using One.Core;
using One.ViewModels;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	public abstract class CrmEventListPageBaseViewModel : ViewModel 
	{
		#region fields

		protected INavigation navigation;
		protected CancellationTokenSource cancellationSource;
		protected DateTime? lastFromDate;
		protected DateTime? lastToDate;
		protected bool isReadOnly;
		IEnumerable<Attiv> attivsCollection;
		IEnumerable<Chiamata> chiamateCollection;
		bool isEmpty;


		#endregion


		static readonly Color DefaultEventColor = Color.FromHex("#008ae6");

		public CrmEventListPageBaseViewModel(INavigation navigation, ContattoKey contattoKey)
			: this(navigation)
		{
			EventNewCommand = new EventNewCommand(navigation, contattoKey);
		}


		public CrmEventListPageBaseViewModel(INavigation navigation)
		{
			this.navigation = navigation;
			EventEditCommand = new ViewModelCommandProxy(this, new EventEditCommand(navigation));
			ChiamataEditCommand = new ViewModelCommandProxy(this, new ChiamataEditCommand(navigation));
		}


		#region public properties

		public ICommand EventNewCommand { get; protected set; }

		public ICommand EventEditCommand { get; private set; }

		public ICommand ChiamataEditCommand { get; private set; }

		/// <summary>
		/// False whenever the list is read-only; otherwise true if the user may edit either
		/// activities or calls.
		/// </summary>
		public bool CanEdit => !isReadOnly && (Application.Current.CanEditAttiv || Application.Current.CanEditChiam);

		#endregion

		internal async Task RefreshView()
		{
			// If no range was loaded before, it reads from the SQL minimum to the SQL maximum
			// date, and no contact key is passed on.
			await UpdateView(lastFromDate ?? SqlLiterals.SqlDateMin,
				lastToDate ?? SqlLiterals.SqlDateMax);
		}

		internal async Task UpdateView(DateTime fromDate, DateTime toDate, ContattoKey contattoKey = null)
		{
			// Cancelling first makes the older load throw at its next cancellation check, so its
			// results never overwrite this one's.
			if (cancellationSource != null)
			{
				CancelUpdateView();
			}

			cancellationSource = new CancellationTokenSource();
			var token = cancellationSource.Token;
			lastFromDate = fromDate;
			lastToDate = toDate;

			using (BeginOperation())
			{
				IsBusyText = "Aggiornamento dati in corso...";

				try
				{
					// A cancelled load surfaces here and is swallowed, since it only means a newer
					// update took over; the busy text is cleared either way.
					await Read(fromDate, toDate, contattoKey, token);
				}
				catch(OperationCanceledException)
				{
				}
                finally
				{
					IsBusyText = "";
				}
			}
		}


		/// <summary>
		/// Reads activities, then calls, each on a worker thread. A read cancelled by a newer update
		/// stops before it sets a collection.
		/// </summary>
		protected virtual async Task Read(DateTime fromDate, DateTime toDate, ContattoKey contattoKey, CancellationToken token)
		{
			var attivs = await Task.Run(() =>
				{
					if (token.IsCancellationRequested)
					{
						// Returning default lets the check after the await turn a cancelled read
						// into an exception.
						return default;
					}

					var attivRepo = new AttivRepository(Application.Current.One);
					return attivRepo.GetAll(fromDate, toDate, contattoKey);
				}, token);
			token.ThrowIfCancellationRequested();

			// A null result is replaced by an empty list, so the collection this method sets is
			// never null.
			if(attivs != default)
            {
				AttivsCollection = attivs;
            }
			else
            {
				AttivsCollection = new List<Attiv>();
            }

			var chiamate = await Task.Run(() =>
				{
					if (token.IsCancellationRequested)
					{
						return default;
					}

					var chiamateRepo = new ChiamateRepository(Application.Current.One);
					// Unlike activities, calls are read by date range only, and the contact key is
					// not applied.
					return chiamateRepo.GetAll(fromDate, toDate);
				}, token);
			token.ThrowIfCancellationRequested();

			if (chiamate != default)
			{
				ChiamateCollection = chiamate;
			}
			else
			{
				ChiamateCollection = new List<Chiamata>();
			}
		}

		public IEnumerable<Attiv> AttivsCollection
		{
			get => attivsCollection;
			set => SetAndNotifyIfChanged(ref attivsCollection, value);
		}

		public IEnumerable<Chiamata> ChiamateCollection
		{
			get => chiamateCollection;
			set => SetAndNotifyIfChanged(ref chiamateCollection, value);
		}

		public bool IsEmpty 
		{
			get => isEmpty;
			private set => SetAndNotifyIfChanged(ref isEmpty, value);
		}


		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Only a change to AttivsCollection recomputes IsEmpty, so a list that holds calls but
			// no activities still counts as empty.
			if (e.PropertyName == nameof(AttivsCollection))
			{
				IsEmpty = AttivsCollection.Count() == 0;
			}
		}


		public void CancelUpdateView()
		{
			Try.Execute(() =>
			{
				cancellationSource?.Cancel();
				cancellationSource?.Dispose();
				// Resetting to null lets the next UpdateView start without touching a disposed
				// source.
				cancellationSource = null;
			});
		}

		
		/// <summary>
		/// Stato 1 gives light gray. Any other state planned before today, such as yesterday, gives
		/// orange-red. The rest, today included, get DefaultEventColor.
		/// </summary>
		public static Color GetAttivColor(Attiv item)
		{
			if (item.Stato == 1)
			{
				return Color.LightGray;
			}
			else
			{
				if (item.DataPre.Date < DateTime.Now.Date)
				{
					return Color.OrangeRed;
				}
			}
			return DefaultEventColor;
		}
	}
}
