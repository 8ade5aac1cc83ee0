/*
 * Wraps either a Scaden or a DocTes document as one bindable row, exposing key fields, amounts,
 * labels and status colors. Each value is read from Scaden first, then from Doc, then from a fixed
 * default. The caller shares a collection of ScadenPag items marked for deletion, and changes to
 * it raise EditedImpPag. Unless a value was set explicitly, EditedImpPag sums the Scaden's
 * payments that are not in that collection. Each EditedImpPag notification passes through
 * OnPropertyChanged, which compares the amount with Scaden.Imp or Doc.Totale and updates
 * InEditMode, IsDeleteEnable and ImpPagStColor.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml.Internals;
using One.Core;
using One.ViewModels;
using One.Forms;
using One.Forms.Services;
using System.Linq.Expressions;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Constants;
using BriraRa.Core.Binding;

namespace BriraRa.Forms.ViewModels;

public class ScadenViewModel : ViewModel {
    /// <summary>
    /// Backing color for ImpPagStColor; the getter can overwrite it from EditedImpPag, so a value
    /// set through the setter survives a read only when neither of the getter's conditions holds.
    /// </summary>
    private Color impPagStColor = Color.Default;

    /// <summary>
    /// Last color computed by StatusColor; when no rule in the getter matches, this earlier value
    /// is returned, starting at Color.Default.
    /// </summary>
    private Color statusColor = Color.Default;

    private bool isDeleteEnabled;
    /// <summary>
    /// Amount set explicitly; zero means unset, so EditedImpPag falls back to the computed sum.
    /// </summary>
    private decimal editedImpPag;
    /// <summary>
    /// Owned by the caller and possibly shared with other rows; the constructor attaches a handler
    /// to it, so this instance stays subscribed to its changes.
    /// </summary>
    private ObservableCollection<ScadenPag> scadenPagsToDelete;

    /// <summary>
    /// Row for one Scaden; all key and amount properties read from it before looking at Doc.
    /// </summary>
    public ScadenViewModel(
        Scaden scaden,
        ICommand incassoCommand,
        ICommand removeIncassoCommand,
        ObservableCollection<ScadenPag> scadenPagsToDelete,
        bool inEditMode = false)
        : this(incassoCommand, removeIncassoCommand, scadenPagsToDelete, inEditMode) {
        Scaden = scaden;
    }

    /// <summary>
    /// Row for a document without a Scaden; Scaden stays null, so every fallback reads from Doc.
    /// </summary>
    public ScadenViewModel(
        DocTes docTes,
        ICommand incassoCommand,
        ICommand removeIncassoCommand,
        ObservableCollection<ScadenPag> scadenPagsToDelete,
        bool inEditMode = false)
        : this(incassoCommand, removeIncassoCommand, scadenPagsToDelete, inEditMode) {
        Doc = docTes;
    }

    /// <summary>
    /// Common setup run before either public constructor body; scadenPagsToDelete must not be null
    /// because its event is subscribed at once.
    /// </summary>
    private ScadenViewModel(
        ICommand incassoCommand,
        ICommand removeIncassoCommand,
        ObservableCollection<ScadenPag> scadenPagsToDelete,
        bool inEditMode = false) {
        InEditMode = inEditMode;

        IncassoCommand = incassoCommand;
        RemoveIncassoCommand = removeIncassoCommand;
        this.scadenPagsToDelete = scadenPagsToDelete;
        this.scadenPagsToDelete.CollectionChanged += ScadenPagsToDelete_CollectionChanged;
    }

    /// <summary>
    /// Both additions (NewItems) and removals (OldItems) are looked at; a reset of the list always
    /// refreshes EditedImpPag.
    /// </summary>
    private void ScadenPagsToDelete_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
        if (e.Action == NotifyCollectionChangedAction.Reset) {
            NotifyPropertyChanged(() => EditedImpPag);
            return;
        }
        // Collects the keys of all added and removed items, e.g. adding payment A and removing
        // payment B gives [A.Key, B.Key]; a null item list counts as empty.
        var changedScadenPagKeys = (e.NewItems?.Cast<ScadenPag>() ?? Enumerable.Empty<ScadenPag>())
            .Concat(e.OldItems?.Cast<ScadenPag>() ?? Enumerable.Empty<ScadenPag>())
            .Select(x => x.Key).ToList();
        // Notifies only when one of this Scaden's own payments is among the changed keys; with no
        // Scaden or no ScadenPags, the ?? falls back to checking Doc.ImpPag > 0.
        if (changedScadenPagKeys != null && 
            (Scaden?.ScadenPags?.Any(scadenPag => changedScadenPagKeys.Contains(scadenPag.Key)) ??
                Doc.ImpPag > 0)) {
            NotifyPropertyChanged(() => EditedImpPag);
        }
    }

    /// <summary>
    /// Key fields fall back from Scaden to Doc to a constant: Az defaults to 1, Anno and Num to 0.
    /// </summary>
    public short Az =>
        Scaden?.Key.Az ?? Doc?.Key.Az ?? 1;

    public short Anno =>
        Scaden?.Key.Anno ?? Doc?.Key.Anno ?? 0;

    public string Serie =>
        Scaden?.Key.Serie ?? Doc?.Key.Serie;

    /// <summary>
    /// A document supplies its number through Key.Nr rather than Num.
    /// </summary>
    public int Num =>
        Scaden?.Key.Num ?? Doc?.Key.Nr ?? 0;

    public DateTime? DataFat =>
        Scaden?.DataFat ?? Doc?.Data;

    public DateTime? DataScad =>
        Scaden?.DataScad;

    /// <summary>
    /// Amounts use the same fallback; for a document, Imp maps to TotDocDaPag, and both ImpPag and
    /// TotImpPag map to Doc.ImpPag.
    /// </summary>
    public decimal? Imp =>
        Scaden?.Imp ?? Doc?.TotDocDaPag ?? 0;

    public decimal? ImpPag =>
        Scaden?.ImpPag ?? Doc?.ImpPag ?? 0;

    public decimal? TotFat =>
        Scaden?.TotFat ?? Doc?.Totale ?? 0;

    public decimal? TotImpPag =>
        Scaden?.ImpPagSum ?? Doc?.ImpPag ?? 0;

    public Scaden Scaden {
        get { return scaden; }
        set {
            if (scaden != value) {
                scaden = value;
                NotifyPropertyChanged(() => Scaden);
            }
        }
    }

    public  DocTes Doc {
        get { return doc; }
        set {
            if (doc != value) {
                doc = value;
                NotifyPropertyChanged(()=>Doc);
            }
        }
    }
    
    public string DesDocSint
    {
        // A Scaden with negative Imp whose Key.AnaTipo equals "C" (ignoring case) gets "N.C.", any
        // other Scaden gets "Fatt."; a document uses its type's DesSint, or Des when DesSint is
        // empty; with neither, the result is "n/a".
        get { return Scaden != null ?
            Scaden.Imp < 0 && string.Compare(Scaden.Key.AnaTipo, "C", true) == 0 ?
                "N.C." : "Fatt." :
            (Doc != null ? 
            (string.IsNullOrEmpty(Doc.TbDocTipo.DesSint) ?
                    Doc.TbDocTipo.Des : Doc.TbDocTipo.DesSint) : "n/a"); }
    }
    
    public string InfoScad
    {
        // For a Scaden, joins the Tipo enum's short description, "rata" with the installment
        // number, and " ins." when Ins is set; a document gets an empty string.
        get { return (Scaden != null ?
                    $"{((TipoScaden)Scaden.Tipo).ShortDescription()} rata {Scaden.Key.Rata}{(Scaden.Ins ? " ins." : "")}" :
                    (Doc != null ? "" : "n/a")); }
    }

    public bool InEditMode {
        get => inEditMode;
        set {
            if (inEditMode != value) {
                inEditMode = value;
                NotifyPropertyChanged(() => InEditMode);
            }
        }
    }

    /// <summary>
    /// SetAndNotifyIfChanged compares the values itself, so the outer check only skips the call.
    /// </summary>
    public bool IsDeleteEnable {
        get => isDeleteEnabled;
        set {
            if (isDeleteEnabled != value) {
                this.SetAndNotifyIfChanged(ref isDeleteEnabled, value);
            }
        }
    }

    public decimal LastEditedImpPag { get; set; }

    public decimal EditedImpPag
    {
        // A nonzero explicit value wins. Otherwise, for a Scaden, the result is the sum of ImpPag
        // over its ScadenPags whose key is not marked for deletion: payments of 30 and 20 with the
        // 20 marked give 30. A document returns Doc.ImpPag, and with neither the result is 0.
        // Setting 0 returns to the computed value.
        get => editedImpPag != 0 ? editedImpPag :
        Scaden != null
            ? scadenPagsToDelete
                .Select(x => x.Key)
                .ToList() is { } scadenPagDeleteKeys
            ? Scaden.ScadenPags
                .Where(scaden => !scadenPagDeleteKeys.Contains(scaden.Key))
                .Sum(scaden => scaden.ImpPag)
            : default(decimal)
        : Doc is not null
            ? Doc.ImpPag
            : default(decimal);
        set
        {
            if (editedImpPag != value)
            {
                editedImpPag = value;
                NotifyPropertyChanged(() => EditedImpPag);
            }
        }
    }

    /// <summary>
    /// Compares Saldo with "S" ignoring case; a null Scaden or Saldo gives false because
    /// String.Compare orders null before any string.
    /// </summary>
    public bool IsSaldata => String.Compare(this.Scaden?.Saldo, "S", true) == 0;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
        base.OnPropertyChanged(e);
        // Runs both for the setter and for each notification raised by the deletion collection, so
        // the edit state also follows marked deletions.
        if (e.PropertyName == "EditedImpPag") {
            // Reference amount: Scaden.Imp, else Doc.Totale, else 0.
            decimal startValue = Scaden is not null
                ? scaden.Imp
                : Doc is not null
                ? Doc.Totale
                : default(decimal);

            // With Imp 100: an edited 100 leaves edit mode, 40 enters edit mode with delete
            // allowed, and 0 enters edit mode with delete disabled.
            if (EditedImpPag == startValue) {
                InEditMode = false;
                IsDeleteEnable = true;
                // Assigning ImpPagStColor raises only its own notification, so this branch does
                // not re-enter the EditedImpPag case.
                ImpPagStColor = Color.FromRgb(144, 238, 144);
            } else if (EditedImpPag != 0 && EditedImpPag != startValue) {
                ImpPagStColor = Color.FromRgb(173, 216, 230);
                InEditMode = true;
                IsDeleteEnable = true;
            } else {
                ImpPagStColor = Color.Default;
                InEditMode = true;
                IsDeleteEnable = false;
            }
        }
    }

    public Color StatusColor {
        // Rules are checked in order and the first match wins: an automatic Scaden with Tipo above
        // 2, then Ins or an overdue Tipo 3, then any DataScad before today. A document is colored
        // only when its Data is before today.
        get {
            if (Scaden is not null) {
                if (Scaden.Aut && Scaden.Tipo > 2) {
                    statusColor = Color.FromRgb(176, 255, 176);
                } else if (Scaden.Ins || (Scaden.Tipo == 3 && Scaden.DataScad < DateTime.Now.Date)) {
                    statusColor = Color.FromRgb(255, 80, 0);
                } else if (Scaden.DataScad < DateTime.Now.Date) {
                    statusColor = Color.FromRgb(255, 255, 179);
                }
            } else if (Doc is not null) {
                if (Doc.Data < DateTime.Now.Date) {
                    statusColor = Color.FromRgb(255, 255, 179);
                }
            }
            // When nothing matched, the color from an earlier read or the initial default is
            // returned.
            return statusColor;
        }
    }

    public Color ImpPagStColor {
        get {
            // An amount equal to the reference gives one color, and a positive amount up to the
            // reference gives another. Above the reference, zero or negative keeps the field's
            // last value, including one assigned by OnPropertyChanged.
            decimal amount = Scaden is not null
                ? scaden.Imp
                : Doc is not null
                ? Doc.Totale
                : default(decimal);

            if (EditedImpPag == amount) {
                impPagStColor = Color.FromRgb(144, 238, 144);
            } else if (EditedImpPag > 0 && EditedImpPag <= amount) {
                impPagStColor = Color.FromRgb(173, 216, 230);
            }

            return impPagStColor;
        }
        set {
            if (impPagStColor != value) {
                impPagStColor = value;
                NotifyPropertyChanged(() => ImpPagStColor);
            }
        }
    }

    /// <summary>
    /// Both commands are supplied by the caller, assigned once in the constructor and only exposed
    /// here.
    /// </summary>
    public ICommand IncassoCommand {
        get => incassoCommand;
        private set {
            if (incassoCommand != value) {
                incassoCommand = value;
                NotifyPropertyChanged(()=>IncassoCommand);
            }
        }
    }
    public ICommand RemoveIncassoCommand {
        get => removeIncassoCommand;
        private set {
            if (removeIncassoCommand != value) {
                removeIncassoCommand = value;
                NotifyPropertyChanged(() => RemoveIncassoCommand);
            }
        }
    }
    private ICommand incassoCommand;
    private ICommand removeIncassoCommand;
    private bool inEditMode;
    private Scaden scaden;
    private DocTes doc;
    private bool isSaldata;
}
