/*
 * Holds the application's settings as typed properties over private fields. Most properties carry
 * an Option attribute with a label and a default value. Each setter that persists compares the new
 * value with its field and, only when it differs, stores it and calls the inherited WriteValue
 * with the property's own name, so assigning an equal value writes nothing. Setting Scope also
 * builds a narrower write scope that keeps only the company code and the ambit, and the WriteScope
 * override hands it to the base class. A few members derive values: ListinoPrzMin chooses between
 * two price-list codes, DocIncrRiga never reads below 1, and the two IsDocTo checks match a
 * document type against a list that has built-in fallbacks.
 */
#region Using directives
using Android.Content;
using One.Common;
using One.Common.Constants;
using One.Repositories;
using BriraRa.Constants;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
#endregion

namespace BriraRa
{
	/// <summary>
	/// Extends OneOptions, which takes the storage in its constructor and supplies Scope,
	/// WriteScope and WriteValue; the properties below rely on those inherited members to persist
	/// their values.
	/// </summary>
	public class Options : One.Options.OneOptions
	{
		/// <summary>
		/// Unlike the other options, this is an auto-property, so assigning it stores the value in
		/// memory without calling WriteValue.
		/// </summary>
		[One.Options.Option("Gestione provvigioni", DefaultValue = "0")]
		public string GestProvv {
			get;
			set;
		} = "0";

		/// <summary>
		/// CodLisDefault is assigned through its property after the base constructor has run. The
		/// backing field already starts at "1", so the setter's comparison finds no change and
		/// WriteValue is not called; a different literal here would trigger a write during
		/// construction.
		/// </summary>
		public Options(OneStorage storage) : base(storage)
		{
			CodLisDefault = "1";
		}

		/// <summary>
		/// Fixed family string returned to the base class; every instance reports the same value.
		/// </summary>
		public override String Fam => "One";

		/// <summary>
		/// Fixed key name returned to the base class, the same for every instance.
		/// </summary>
		public override String KeyName => "BriraRa.Globali";

		/// <summary>
		/// Scope used for writes, derived from Scope in its setter; it stays null until Scope is
		/// first set to a non-null value.
		/// </summary>
		private One.Options.OptionsScope writeScope = null;

		public override One.Options.OptionsScope Scope {
			get => base.Scope;
			// Only a real change is handled, so reassigning the same scope object leaves both the
			// base scope and writeScope as they are.
			set {
				if (base.Scope != value) {
					base.Scope = value;
					// A null scope clears the write scope too, so the two never disagree on
					// whether a scope is present.
					if (value == null) {
						writeScope = null;
					}
					else {
						// Only CodAz and Ambito are copied from the read scope, and the first and
						// third arguments are passed as empty strings. A scope that differs from
						// another only in those two blanked parts therefore yields the same write
						// scope.
						writeScope = new One.Options.OptionsScope("", value.CodAz, "", value.Ambito);
					}
				}
			}
		}

		/// <summary>
		/// Gives the base class the scope built in the Scope setter; it returns null whenever Scope
		/// is null or has never been set.
		/// </summary>
		protected override One.Options.OptionsScope WriteScope => writeScope;

		/// <summary>
		/// Backing fields for the option properties. Their initializers set the in-memory values a
		/// fresh instance holds. In several places these differ from the attribute's DefaultValue,
		/// so a maintainer changing a default should check both places.
		/// </summary>
		String vincolaSconti = "";
		int gestLotti;
		int gestMatr;
		int gestKit;
		int gestRiass;
		int calcFormulaInv;
		int propUmPrinc;

		String bloccoCliente = "";
		String avvertiOBloccaCliente = "";
		String sbloccoCliente = "";
		bool bloccoClienteManuale;

		int ggEsposEntro;

		/// <summary>
		/// Enum-typed fields with no initializer start at the enum's zero value, which need not be
		/// the value named in the property's DefaultValue.
		/// </summary>
		OpzRiordTipo tipoRiord;
		OptionGenericCheck checkResi;
		/// <summary>
		/// Starts true, matching the DefaultValue of PropTotColli.
		/// </summary>
		bool propTotColli = true;

		String optionCodBudget = "";

		// Gestione
		String gesSuperAgente = "";
		String giorniCons = "";

		// Promo
		String codLisPromo = "";

		// Extra
		bool gesCodGCons;
		bool propNoteCli;
		bool propQtaLotti;

		// Gen,Agg Doc
		OptionGenericCheck checkMarOp = OptionGenericCheck.Avverti;

		/// <summary>
		/// "#Nascondi" is the marker value that ListinoPrzMin checks for; both price-list code
		/// fields start with it.
		/// </summary>
		String codLisPrzAcq = "#Nascondi";

		String codLisPrzMin = "#Nascondi";

		OptionGenericCheck checkMarOpRig;

		OptionGenericCheck checkMatrSempl;

		/// <summary>
		/// checkEsis and checkDisp hold the two check levels. The separate docToCheckEsis list
		/// below is read by both IsDocToCheckEsis and IsDocToCheckDisp.
		/// </summary>
		OptionGenericCheck checkEsis;
		bool visImp = true;
		OptionGenericCheck checkDisp;

		/// <summary>
		/// Read by both IsDocToCheckEsis and IsDocToCheckDisp. While it is null or empty, each
		/// method uses its own fallback list; once it is set, both methods match against this same
		/// text.
		/// </summary>
		string docToCheckEsis = "";

		bool allowEditArticoliFreq = true;

		int showDispLimit = 10000;

		/// <summary>
		/// Starts at 1, matching the DefaultValue of CodMagSede.
		/// </summary>
		int codMagSede = 1;

		// Sconti
		GestioneSconti gesSconto1;
		GestioneSconti gesSconto2;
		GestioneSconti gesSconto3;
		GestioneSconti gesSconto4;
		GestioneSconti gesSconto5;
		GestioneSconti gesSconto6;

		int propDataConsHours;
		int propDataConsHoursBV;
		bool prezzoPromoNetto;

		OptionVisNoteCli visNoteCliente;

		// Lic - OldulAux

		String codLisDefault = "1";
		bool showGeneralCustomers = true;

		/// <summary>
		/// DataInizioAnnoFiscale has no DefaultValue in its attribute; until assigned, it reads as
		/// DateTime.MinValue from this initializer.
		/// </summary>
		DateTime dataInizioAnnoFiscale = DateTime.MinValue;

		/// <summary>
		/// Starts at 1. The DocIncrRiga getter reports 1 for any stored value of 0 or below.
		/// </summary>
		int docIncrRiga = 1;
		string docTipiOmag = "";
		string docTipiOmagCodIva = "";
		string showDispCodMags = "";
		string catalVisPrz = "";
		string cartVisPrz = "CC";

		/// <summary>
		/// Kept as an int; the PrintBackend property converts to and from the enum by casting on
		/// every get and set.
		/// </summary>
		int printBackend;
		bool docShowValRigaLordo;
		/// <summary>
		/// Starts at 0 although the SyncStatsOnSendReceive attribute declares -1 as its default.
		/// </summary>
		int syncStatsOnSendReceive;
		int syncDownloadOnSendReceive;

		int docAutosaveSecs;

		string chiamataDocTipo = "B";

		// ModoFido
		int modoFido;

		bool showDispNd = true;


		string emailCc = "";

		/// <summary>
		/// The email templates use angle-bracket placeholders in the form Entity.Field. Each
		/// initializer repeats the text of its attribute's DefaultValue, so a changed template has
		/// to be edited in both places to stay consistent.
		/// </summary>
		string docEmailSubject = "BriraRa - invio documenti - <TbAgente.Des>";
		string docEmailBody = "Buongiorno <Anag.RagSoc>\r\n\r\nin allegato il documento: <DocTes.Key> del <DocTes.Data>\r\n\r\nDistinti Saluti,\r\n<TbAgente.Des>\r\n\r\ninviato da BriraRa";

		string chiamataEmailSubject = "BriraRa - invio chiamata - <TbAgente.Des>";
		string chiamataEmailBody = "Buongiorno <Anag.RagSoc>\r\n\r\nin allegato la chiamata: <Chiamata.Key> del <Chiamata.Data>\r\n\r\nDistinti Saluti,\r\n<TbAgente.Des>\r\n\r\ninviato da BriraRa";

		string incEmailSubject = "BriraRa - ricevuta di pagamento - <TbAgente.Des>";
		string incEmailBody = "Buongiorno <Anag.RagSoc>\r\n\r\nin allegato la ricevuta di pagamento del <ScadenPag.DataPag>: pagamenti #<ScadenPags.Count> totale pagato € <ScadenPags.TotPag>\r\n\r\nDistinti Saluti,\r\n<TbAgente.Des>\r\n\r\ninviato da BriraRa";

		// Gen,Agg Doc
		string docCampiObbligatori = "";
		bool docEnableIncassiMultipli;

		// Gen, Agg Anag
		string anagCampiObbligatori = "Anag.RagSoc";

		// Gen, Sottomenu Anag, Sottomenu Acquisizione
		string codPagDefault = "1";
		string codCanCommDefault = "";

		EditField editPrzPromo;

		// Gen, Sottomenu Anag, Cerca 
		ClearSearchText clearSearchText = ClearSearchText.Auto;

		bool enablePrzList;

		// ModoTecnico
		string logMessagePassword = "";

		// GesterPendingProcess
		string waitServerElab = "CT,XC,XS";

		// GesterPendingProcess
		string syncMenuConfig = "*";

		string adminPassword = "";

		string codDocProRibaltamento = "";

		EditField editDataDoc = EditField.Abilitata;
		OptionGenericCheck readCheckOrdEva;

		/// <summary>
		/// Every persisted property below follows this shape: compare the value, assign the field,
		/// then call WriteValue with nameof the property. The key that is written is therefore the
		/// property name, not the field name, so renaming a property changes the key it persists
		/// under.
		/// </summary>
		[One.Options.Option("Controllo stato ord", DefaultValue = OptionGenericCheck.Nessuno)]
		public OptionGenericCheck ReadCheckOrdEva {
			get { return readCheckOrdEva; }
			set {
				if (readCheckOrdEva != value) {
					readCheckOrdEva = value;
					WriteValue(readCheckOrdEva, nameof(ReadCheckOrdEva));
				}
			}
		}

		// Gen, Listino predefinito
		[One.Options.Option("List. predefinito", DefaultValue = "1")]
		public string CodLisDefault
		{
			get { return codLisDefault; }
			set
			{
				if (codLisDefault != value)
				{
					codLisDefault = value;
					WriteValue(codLisDefault, nameof(CodLisDefault));
				}
			}
		}

		// Gen, Validazione
		[One.Options.Option("Prop. data cons.", DefaultValue = 0)]
		public int PropDataConsHours {
			get => propDataConsHours;
			set {
				if (propDataConsHours != value) {
					propDataConsHours = value;
					WriteValue(propDataConsHours, nameof(PropDataConsHours));
				}
			}
		}

		// Gen, Validazione
		[One.Options.Option("PropDataConsHoursBV", DefaultValue = 0)]
		public int PropDataConsHoursBV {
			get => propDataConsHoursBV;
			set {
				if (propDataConsHoursBV != value) {
					propDataConsHoursBV = value;
					WriteValue(propDataConsHoursBV, nameof(PropDataConsHoursBV));
				}
			}
		}

		// Gen, Validazione
		[One.Options.Option("GiorniCons", DefaultValue = "1,2,3,4,5")]
		public string GiorniCons {
			get => giorniCons;
			set {
				if(giorniCons!=value) {
					giorniCons=value;
					WriteValue(giorniCons, nameof(GiorniCons));
				}
			}
		}

		// Listini

		// Listini , Generale
		[One.Options.Option("Prz. promo netto", DefaultValue = false)]
		public bool PrezzoPromoNetto {
			get => prezzoPromoNetto;
			set {
				if (prezzoPromoNetto != value) {
					prezzoPromoNetto = value;
					WriteValue(prezzoPromoNetto, nameof(PrezzoPromoNetto));
				}
			}
		}

		// Listini , Promo
		[One.Options.Option("CodLisPromo", DefaultValue = "")]
		public string CodLisPromo {
			get => codLisPromo;
			set {
				if(codLisPromo!=value) {
					codLisPromo=value;
					WriteValue(codLisPromo, nameof(CodLisPromo));
				}
			}
		}

		/// <summary>
		/// Enum option whose attribute default is Disabilitata; the field itself starts at the
		/// enum's zero value.
		/// </summary>
		[One.Options.Option("Vis. note cliente", DefaultValue = OptionVisNoteCli.Disabilitata)]
		public OptionVisNoteCli VisNoteCliente {
			get => visNoteCliente;
			set {
				if (visNoteCliente!=value) {
					visNoteCliente = value;
					WriteValue(visNoteCliente, nameof(VisNoteCliente));
				}
			}
		}

		// Sec, Riass
		[One.Options.Option("Abilita Riass.", DefaultValue = 0)]
		public int GestRiass {
			get => gestRiass;
			set {
				if (gestRiass != value) {
					gestRiass = value;
					WriteValue(gestRiass, nameof(GestRiass));
				}
			}
		}

		// Sec, 
		[One.Options.Option("Formula inversa", DefaultValue = 0)]
		public int CalcFormulaInv {
			get => calcFormulaInv;
			set {
				if (calcFormulaInv != value) {
					calcFormulaInv = value;
					WriteValue(calcFormulaInv, nameof(CalcFormulaInv));
				}
			}
		}

		// Sec, 
		[One.Options.Option("Prop. UM principale", DefaultValue = 0)]
		public int PropUmPrinc {
			get => propUmPrinc;
			set {
				if (propUmPrinc != value) {
					propUmPrinc = value;
					WriteValue(propUmPrinc, nameof(PropUmPrinc));
				}
			}
		}

		// Mod, Generale
		[One.Options.Option("Vincola Sco - Lis", DefaultValue = "")]
		public string VincolaSconti {
			get => vincolaSconti;
			set {
				if (vincolaSconti != value) {
					vincolaSconti = value;
					WriteValue(vincolaSconti, nameof(VincolaSconti));
				}
			}
		}

		// Mod, Articoli
		[One.Options.Option("Gestione Lotti", DefaultValue = 1)]
		public int GestLotti {
			get => gestLotti;
			set {
				if (gestLotti != value) {
					gestLotti = value;
					WriteValue(gestLotti, nameof(GestLotti));
				}
			}
		}

		// Mod, Articoli
		[One.Options.Option("Gestione Matricole", DefaultValue = 1)]
		public int GestMatr {
			get => gestMatr;
			set {
				if (gestMatr != value) {
					gestMatr = value;
					WriteValue(gestMatr, nameof(GestMatr));
				}
			}
		}

		// Mod, Extra
		[One.Options.Option("Gest. gruppi cons.", DefaultValue = false)]
		public bool GesCodGCons {
			get => gesCodGCons;
			set {
				if (gesCodGCons != value) {
					gesCodGCons = value;
					WriteValue(gesCodGCons, nameof(GesCodGCons));
				}
			}
		}

		// Mod, Extra
		[One.Options.Option("Abilita Kit", DefaultValue = 0)]
		public int GestKit {
			get => gestKit;
			set {
				if (gestKit != value) {
					gestKit = value;
					WriteValue(gestKit, nameof(GestKit));
				}
			}
		}

		// Mod, Extra
		[One.Options.Option("Prop. note cliente", DefaultValue = false)]
		public bool PropNoteCli {
			get => propNoteCli;
			set {
				if (propNoteCli != value) {
					propNoteCli = value;
					WriteValue(propNoteCli, nameof(PropNoteCli));
				}
			}
		}

		// Mod, Extra
		[One.Options.Option("Prop. qta lotti", DefaultValue = false)]
		public bool PropQtaLotti {
			get => propQtaLotti;
			set {
				if (propQtaLotti != value) {
					propQtaLotti = value;
					WriteValue(propQtaLotti, nameof(PropQtaLotti));
				}
			}
		}

		// Clienti Bloccati
		[One.Options.Option("Blocco cliente", DefaultValue = "")]
		public String BloccoCliente {
			get => bloccoCliente;
			set {
				if(bloccoCliente != value) {
					bloccoCliente = value;
					WriteValue(bloccoCliente, nameof(BloccoCliente));
				}
			}
		}

		// Clienti Bloccati
		[One.Options.Option("AvvertiBloccaCliente", DefaultValue = "")]
		public String AvvertiBloccaCliente {
			get => avvertiOBloccaCliente;
			set {
				if (avvertiOBloccaCliente != value) {
					avvertiOBloccaCliente = value;
					WriteValue(avvertiOBloccaCliente, nameof(AvvertiBloccaCliente));
				}
			}
		}

		// Clienti Bloccati
		[One.Options.Option("Blocco OTP", DefaultValue = "")]
		public String SbloccoCliente {
			get => sbloccoCliente;
			set {
				if (sbloccoCliente != value) {
					sbloccoCliente = value;
					WriteValue(sbloccoCliente, nameof(SbloccoCliente));
				}
			}
		}

		// Clienti Bloccati
		[One.Options.Option("Blocco cliente man", DefaultValue = false)]
		public bool BloccoClienteManuale {
			get => bloccoClienteManuale;
			set {
				if (bloccoClienteManuale != value) {
					bloccoClienteManuale = value;
					WriteValue(bloccoClienteManuale, nameof(BloccoClienteManuale));
				}
			}
		}

		[One.Options.Option("GG espos entro", DefaultValue = 0)]
		public int GGEsposEntro {
			get { return ggEsposEntro; }
			set
			{
				if (ggEsposEntro != value)
				{
					ggEsposEntro = value;
					WriteValue(ggEsposEntro, nameof(GGEsposEntro));
				}
			}
		}

		
		/// <summary>
		/// Enum option with attribute default Disabilitato; the backing field starts at the enum's
		/// zero value.
		/// </summary>
		[One.Options.Option("Tipo riordino",DefaultValue = OpzRiordTipo.Disabilitato)]
		public OpzRiordTipo TipoRiord
        {
			get { return tipoRiord; }
			set
            {
				if (tipoRiord!=value)
                {
					tipoRiord=value;
					WriteValue(tipoRiord, nameof(TipoRiord));
				}
            }
        }

		[One.Options.Option("Controllo resi", DefaultValue = OptionGenericCheck.Nessuno)]
		public OptionGenericCheck CheckResi
        {
			get { return checkResi; }
			set 
            {
				if(checkResi!=value)
                {
					checkResi=value;
					WriteValue(checkResi, nameof(CheckResi));
                }
            }
        }

		/// <summary>
		/// Bool option whose field initializer and attribute default are both true.
		/// </summary>
		[One.Options.Option("Prop. tot. colli", DefaultValue = true)]
		public bool PropTotColli
        {
			get { return propTotColli; }
			set 
            {
				if(propTotColli!=value)
                {
					propTotColli=value;
					WriteValue(propTotColli, nameof(PropTotColli));
				}
            }
        }

		[One.Options.Option("Gestione Budget", DefaultValue = "")]
		public String OptionCodBudget
		{
			get => optionCodBudget;
			set
			{
				if (optionCodBudget != value)
				{
					optionCodBudget = value;
					WriteValue(optionCodBudget, nameof(OptionCodBudget));
				}
			}
		}

		[One.Options.Option("Gestione superagente", DefaultValue = "")]
		public String GesSuperAgente
		{
			get => gesSuperAgente;
			set
			{
				if (gesSuperAgente != value)
				{
					gesSuperAgente = value;
					WriteValue(gesSuperAgente, nameof(GesSuperAgente));
				}
			}
		}
		/// <summary>
		/// Returns the constant 1 whatever the stored options are; no field influences the result.
		/// </summary>
		public Byte ReadTipoOmagSdoppiaRiga()
		{
			return 1;
		}

		/// <summary>
		/// Its field is initialized to Avverti, the same value as the attribute default, unlike
		/// most enum options here, which rely on the zero value.
		/// </summary>
		[One.Options.Option("Controllo mar.op.", DefaultValue = OptionGenericCheck.Avverti)]
		public OptionGenericCheck CheckMarOp
		{
			get => checkMarOp;
			set
			{
				if (checkMarOp != value)
				{
					checkMarOp = value;
					WriteValue(checkMarOp, nameof(CheckMarOp));
				}
			}
		}

		[One.Options.Option("CheckMarOpRig", DefaultValue = OptionGenericCheck.Nessuno)]
		public OptionGenericCheck CheckMarOpRig
		{
			get => checkMarOpRig;
			set
			{
				if (checkMarOpRig != value)
				{
					checkMarOpRig = value;
					WriteValue(checkMarOpRig, nameof(CheckMarOpRig));
				}
			}
		}

		/// <summary>
		/// Fixed at Accorpa. It has no backing field, no attribute and no setter, so it cannot be
		/// changed or persisted.
		/// </summary>
		public OptionDocArtDuplicati DocArticoliDuplicati => OptionDocArtDuplicati.Accorpa;

		/// <summary>
		/// The property name carries a Read prefix that its field lacks. The value is written under
		/// ReadCheckMatrSempl, not CheckMatrSempl.
		/// </summary>
		[One.Options.Option("Matricole sempl.", DefaultValue = OptionGenericCheck.Nessuno)]
		public OptionGenericCheck ReadCheckMatrSempl
		{
			get => checkMatrSempl;
			set
			{
				if (checkMatrSempl != value)
				{
					checkMatrSempl = value;
					WriteValue(checkMatrSempl, nameof(ReadCheckMatrSempl));
				}
			}
		}

		[One.Options.Option("CodLisPrzAcq", DefaultValue = "#Nascondi")]
		public String CodLisPrzAcq
		{
			get => codLisPrzAcq;
			set
			{
				if (codLisPrzAcq != value)
				{
					codLisPrzAcq = value;
					WriteValue(codLisPrzAcq, nameof(CodLisPrzAcq));
				}
			}
		}

		[One.Options.Option("CodLisPrzMin", DefaultValue = "#Nascondi")]
		public String CodLisPrzMin
		{
			get => codLisPrzMin;
			set
			{
				if (codLisPrzMin != value)
				{
					codLisPrzMin = value;
					WriteValue(codLisPrzMin, nameof(CodLisPrzMin));
				}
			}
		}

		/// <summary>
		/// The comparison with "#Nascondi" ignores case. If CodLisPrzMin is "#nascondi" and
		/// CodLisPrzAcq is "3", the result is "3". If CodLisPrzMin is "2", the result is "2". If
		/// both keep their initial "#Nascondi", the marker itself is returned, so callers may still
		/// need to check for it.
		/// </summary>
		public String ListinoPrzMin {
			get {
				if (String.Compare(CodLisPrzMin, "#Nascondi", true) == 0)
					return CodLisPrzAcq;
				return CodLisPrzMin;
			}
		}
		
		[One.Options.Option("Controllo esistenza", DefaultValue = OptionGenericCheck.Nessuno)]
		public OptionGenericCheck CheckEsis {
			get => checkEsis;
			set {
				if (checkEsis != value) {
					checkEsis = value;
					WriteValue(checkEsis, nameof(CheckEsis));
				}
			}
		}

		[One.Options.Option("Visibilità Impegnati", DefaultValue = true)]
		public bool VisImp {
			get { return visImp; }
			set {
				if (visImp != value) {
					visImp = value;
					WriteValue(visImp, nameof(VisImp));
				}
			}
		}

		[One.Options.Option("Controllo disp.",DefaultValue = OptionGenericCheck.Nessuno)]
		public OptionGenericCheck CheckDisp {
			get => checkDisp;
			set {
				if (checkDisp != value) {
					checkDisp = value;
					WriteValue(checkDisp, nameof(CheckDisp));
				}
			}
		}

		[One.Options.Option("Gest. Sconto1", DefaultValue = GestioneSconti.Sostitutiva)]
		public GestioneSconti GesSconto1 {
			get => gesSconto1;
			set {
				if (gesSconto1 != value) {
					gesSconto1 = value;
					WriteValue(gesSconto1, nameof(GesSconto1));
				}
			}
		}

		[One.Options.Option("Gest. Sconto2", DefaultValue = GestioneSconti.Sostitutiva)]
		public GestioneSconti GesSconto2 {
			get => gesSconto2;
			set {
				if (gesSconto2 != value) {
					gesSconto2 = value;
					WriteValue(gesSconto2, nameof(GesSconto2));
				}
			}
		}

		[One.Options.Option("Gest. Sconto3", DefaultValue = GestioneSconti.Sostitutiva)]
		public GestioneSconti GesSconto3 {
			get => gesSconto3;
			set {
				if (gesSconto3 != value) {
					gesSconto3 = value;
					WriteValue(gesSconto3, nameof(GesSconto3));
				}
			}
		}

		[One.Options.Option("Gest. Sconto4", DefaultValue = GestioneSconti.Sostitutiva)]
		public GestioneSconti GesSconto4 {
			get => gesSconto4;
			set {
				if (gesSconto4 != value) {
					gesSconto4 = value;
					WriteValue(gesSconto4, nameof(GesSconto4));
				}
			}
		}

		[One.Options.Option("Gest. Sconto5", DefaultValue = GestioneSconti.Sostitutiva)]
		public GestioneSconti GesSconto5 {
			get => gesSconto5;
			set {
				if (gesSconto5 != value) {
					gesSconto5 = value;
					WriteValue(gesSconto5, nameof(GesSconto5));
				}
			}
		}

		[One.Options.Option("Gest. Sconto6", DefaultValue = GestioneSconti.Sostitutiva)]
		public GestioneSconti GesSconto6 {
			get => gesSconto6;
			set {
				if (gesSconto6 != value) {
					gesSconto6 = value;
					WriteValue(gesSconto6, nameof(GesSconto6));
				}
			}
		}

		[One.Options.Option("Docs contr. esis.", DefaultValue = "")]
		public string DocsToCheckEsis {
			get => docToCheckEsis;
			set {
				if (docToCheckEsis != value) {
					docToCheckEsis = value;
					WriteValue(docToCheckEsis, nameof(DocsToCheckEsis));
				}
			}
		}

		/// <summary>
		/// While docToCheckEsis is null or empty, the list used is "BV,FV". Both strings are
		/// upper-cased and the test is a substring search: "fv" becomes "FV", found at index 3,
		/// giving true. Any docTipo whose text appears anywhere in the list matches, and an empty
		/// docTipo is found at index 0. docTipo must not be null, since ToUpper is called on it.
		/// </summary>
		public Boolean IsDocToCheckEsis(String docTipo) {
			String DocsToCheck = String.IsNullOrEmpty(docToCheckEsis) ? "BV,FV" : docToCheckEsis;
			if (DocsToCheck.ToUpper().IndexOf(docTipo.ToUpper()) > -1)
				return true;

			return false;
		}

		/// <summary>
		/// Works like IsDocToCheckEsis but falls back to "OV,OA". It reads the same docToCheckEsis
		/// field, so once DocsToCheckEsis holds a value, the fallback no longer applies and both
		/// methods answer from that one list. docTipo must not be null.
		/// </summary>
		public Boolean IsDocToCheckDisp(String docTipo) {
			String DocsToCheck = String.IsNullOrEmpty(docToCheckEsis) ? "OV,OA" : docToCheckEsis;
			if (DocsToCheck.ToUpper().IndexOf(docTipo.ToUpper()) > -1)
				return true;
			return false;
		}

		// Mod, Articoli freq.
		[One.Options.Option("ArtFreq client", DefaultValue = true)]
		public bool AllowEditArticoliFreq {
			get => allowEditArticoliFreq;
			set {
				if (allowEditArticoliFreq != value) {
					allowEditArticoliFreq = value;
					WriteValue(allowEditArticoliFreq, nameof(AllowEditArticoliFreq));
				}
			}
		}

		/// <summary>
		/// Integer limit with default 10000, matching its field initializer; the setter accepts any
		/// int.
		/// </summary>
		[One.Options.Option("ShowDispLimit", DefaultValue = 10000)]
		public int ShowDispLimit {
			get => showDispLimit;
			set {
				if (showDispLimit != value) {
					showDispLimit = value;
					WriteValue(showDispLimit, nameof(ShowDispLimit));
				}
			}
		}

		[One.Options.Option("CodMagSede", DefaultValue = 1)]
		public int CodMagSede {
			get => codMagSede;
			set {
				if (codMagSede != value) {
					codMagSede = value;
					WriteValue(codMagSede, nameof(CodMagSede));
				}
			}
		}

		// Lic - OldulAux
		[One.Options.Option("PrintBackend",  DefaultValue = PrintBackend.OS)]
		public PrintBackend PrintBackend {
			get => (PrintBackend)printBackend;
			set {
				// The comparison is done on the int form, and WriteValue receives the int field
				// rather than the enum, so the value is persisted as a number.
				if (printBackend != (int)value) {
					printBackend = (int)value;
					WriteValue(printBackend, nameof(PrintBackend));
				}
			}
		}

		[One.Options.Option("ShowGeneralCustomers", DefaultValue = true)]
		public bool ShowGeneralCustomers {
			get => showGeneralCustomers;
			set {
				if (showGeneralCustomers != value) {
					showGeneralCustomers = value;
					WriteValue(showGeneralCustomers, nameof(ShowGeneralCustomers));
				}
			}
		}

		/// <summary>
		/// This attribute gives no DefaultValue, unlike the others; the DateTime.MinValue
		/// initializer is the only starting value shown.
		/// </summary>
		[One.Options.Option("DataInizioAnnoFiscale")]
		public DateTime DataInizioAnnoFiscale {
			get => dataInizioAnnoFiscale;
			set {
				if (dataInizioAnnoFiscale != value) {
					dataInizioAnnoFiscale = value;
					WriteValue(dataInizioAnnoFiscale, nameof(DataInizioAnnoFiscale));
				}
			}
		}

		[One.Options.Option("DocIncrRiga", DefaultValue = 1)]
		public int DocIncrRiga {
			// Values of 0 or below read as 1; for example, a stored -5 reads as 1, while a stored
			// 10 reads as 10.
			get {
				if (docIncrRiga > 0)
					return docIncrRiga;
				return 1;
			}
			set {
				// The setter compares against the raw field, not the clamped getter. With the
				// field at 0, assigning 1 counts as a change and is written, even though the
				// getter already returned 1.
				if (docIncrRiga != value) {
					docIncrRiga = value;
					WriteValue(docIncrRiga, nameof(DocIncrRiga));
				}
			}
		}

		[One.Options.Option("DocTipiOmag", DefaultValue = "")]
		public string DocTipiOmag {
			get => docTipiOmag;
			set {
				if (docTipiOmag != value) {
					docTipiOmag = value;
					WriteValue(docTipiOmag, nameof(DocTipiOmag));
				}
			}
		}

		[One.Options.Option("DocTipiOmagCodIva", DefaultValue = "")]
		public string DocTipiOmagCodIva {
			get => docTipiOmagCodIva;
			set {
				if (docTipiOmagCodIva != value) {
					docTipiOmagCodIva = value;
					WriteValue(docTipiOmagCodIva, nameof(DocTipiOmagCodIva));
				}
			}
		}

		[One.Options.Option("DocShowValRigaLordo", DefaultValue = false)]
		public bool DocShowValRigaLordo {
			get => docShowValRigaLordo;
			set {
				if (docShowValRigaLordo != value) {
					docShowValRigaLordo = value;
					WriteValue(docShowValRigaLordo, nameof(DocShowValRigaLordo));
				}
			}
		}

		[One.Options.Option("ShowDispCodMags", DefaultValue = "")]
		public string ShowDispCodMags {
			get => showDispCodMags;
			set {
				if (showDispCodMags != value) {
					showDispCodMags = value;
					WriteValue(showDispCodMags, nameof(ShowDispCodMags));
				}
			}
		}

		/// <summary>
		/// Attribute default -1, while the field starts at 0; the getter returns the field
		/// unchanged.
		/// </summary>
		[One.Options.Option("SyncStatsOnSendReceive", DefaultValue = -1)]
		public int SyncStatsOnSendReceive {
			get => syncStatsOnSendReceive;
			set {
				if (syncStatsOnSendReceive != value) {
					syncStatsOnSendReceive = value;
					WriteValue(syncStatsOnSendReceive, nameof(SyncStatsOnSendReceive));
				}
			}
		}

		[One.Options.Option("SyncDownloadOnSendReceive", DefaultValue = 0)]
		public int SyncDownloadOnSendReceive {
			get => syncDownloadOnSendReceive;
			set {
				if (syncDownloadOnSendReceive != value) {
					syncDownloadOnSendReceive = value;
					WriteValue(syncDownloadOnSendReceive, nameof(SyncDownloadOnSendReceive));
				}
			}
		}

		/// <summary>
		/// Text option that defaults to the empty string in both the attribute and the field.
		/// </summary>
		[One.Options.Option("CatalVisPrz", DefaultValue = "")]
		public string CatalVisPrz {
			get => catalVisPrz;
			set {
				if (catalVisPrz != value) {
					catalVisPrz = value;
					WriteValue(catalVisPrz, nameof(CatalVisPrz));
				}
			}
		}

		/// <summary>
		/// Defaults to "CC" in both the attribute and the field initializer.
		/// </summary>
		[One.Options.Option("CartVisPrz", DefaultValue = "CC")]
		public string CartVisPrz {
			get => cartVisPrz;
			set {
				if (cartVisPrz != value) {
					cartVisPrz = value;
					WriteValue(cartVisPrz, nameof(CartVisPrz));
				}
			}
		}

		/// <summary>
		/// Seconds value with default 0; the setter applies no range check to it.
		/// </summary>
		[One.Options.Option("DocAutosaveSecs", DefaultValue = 0)]
		public int DocAutosaveSecs {
			get => docAutosaveSecs;
			set {
				if (docAutosaveSecs != value) {
					docAutosaveSecs = value;
					WriteValue(docAutosaveSecs, nameof(DocAutosaveSecs));
				}
			}
		}

		/// <summary>
		/// Defaults to "B" in both the attribute and the field initializer.
		/// </summary>
		[One.Options.Option("ChiamataDocTipo", DefaultValue = "B")]
		public string ChiamataDocTipo {
			get => chiamataDocTipo;
			set {
				if (chiamataDocTipo != value) {
					chiamataDocTipo = value;
					WriteValue(chiamataDocTipo, nameof(ChiamataDocTipo));
				}
			}
		}

		[One.Options.Option("ShowDispNd", DefaultValue = true)]
		public bool ShowDispNd {
			get => showDispNd;
			set {
				if (showDispNd != value) {
					showDispNd = value;
					WriteValue(showDispNd, nameof(ShowDispNd));
				}
			}
		}

		/// <summary>
		/// Integer mode with default 0; the setter accepts any int without checking a range.
		/// </summary>
		[One.Options.Option("ModoFido", DefaultValue = 0)]
		public int ModoFido {
			get => modoFido;
			set {
				if (modoFido != value) {
					modoFido = value;
					WriteValue(modoFido, nameof(ModoFido));
				}
			}
		}

		/// <summary>
		/// The attribute default repeats the docEmailSubject initializer; both must be edited
		/// together when the template changes.
		/// </summary>
		[One.Options.Option("DocEmailSubject", DefaultValue = "BriraRa - invio documenti - <TbAgente.Des>")]
		public string DocEmailSubject {
			get => docEmailSubject;
			set {
				if (docEmailSubject != value) {
					docEmailSubject = value;
					WriteValue(docEmailSubject, nameof(DocEmailSubject));
				}
			}
		}

		[One.Options.Option("DocEmailBody", DefaultValue = "Buongiorno <Anag.RagSoc>\r\n\r\nin allegato il documento: <DocTes.Key> del <DocTes.Data>\r\n\r\nDistinti Saluti,\r\n<TbAgente.Des>\r\n\r\ninviato da BriraRa")]
		public string DocEmailBody {
			get => docEmailBody;
			set {
				if (docEmailBody != value) {
					docEmailBody = value;
					WriteValue(docEmailBody, nameof(DocEmailBody));
				}
			}
		}

		[One.Options.Option("ChiamataEmailSubject", DefaultValue = "BriraRa - invio chiamata - <TbAgente.Des>" )]
		public string ChiamataEmailSubject {
			get => chiamataEmailSubject;
			set {
				if (chiamataEmailSubject != value) {
					chiamataEmailSubject = value;
					WriteValue(chiamataEmailSubject, nameof(ChiamataEmailSubject));
				}
			}
		}

		[One.Options.Option("ChiamataEmailBody", DefaultValue = "Buongiorno <Anag.RagSoc>\r\n\r\nin allegato la chiamata: <Chiamata.Key> del <Chiamata.Data>\r\n\r\nDistinti Saluti,\r\n<TbAgente.Des>\r\n\r\ninviato da BriraRa")]
		public string ChiamataEmailBody {
			get => chiamataEmailBody;
			set {
				if (chiamataEmailBody != value) {
					chiamataEmailBody = value;
					WriteValue(chiamataEmailBody, nameof(ChiamataEmailBody));
				}
			}
		}

		[One.Options.Option("IncEmailSubject", DefaultValue = "BriraRa - ricevuta di pagamento - <TbAgente.Des>")]
		public string IncEmailSubject {
			get => incEmailSubject;
			set {
				if (incEmailSubject != value) {
					incEmailSubject = value;
					WriteValue(incEmailSubject, nameof(IncEmailSubject));
				}
			}
		}

		/// <summary>
		/// The default body uses ScadenPag and ScadenPags placeholders, and also includes the euro
		/// sign directly in the string.
		/// </summary>
		[One.Options.Option("IncEmailBody", DefaultValue = "Buongiorno <Anag.RagSoc>\r\n\r\nin allegato la ricevuta di pagamento del <ScadenPag.DataPag>: pagamenti #<ScadenPags.Count> totale pagato € <ScadenPags.TotPag>\r\n\r\nDistinti Saluti,\r\n<TbAgente.Des>\r\n\r\ninviato da BriraRa")]
		public string IncEmailBody {
			get => incEmailBody;
			set {
				if (incEmailBody != value) {
					incEmailBody = value;
					WriteValue(incEmailBody, nameof(IncEmailBody));
				}
			}
		}

		[One.Options.Option("EmailCc", DefaultValue = "")]
		public string EmailCc {
			get => emailCc;
			set {
				if (emailCc != value) {
					emailCc = value;
					WriteValue(emailCc, nameof(EmailCc));
				}
			}
		}

		/// <summary>
		/// Empty by default in both places, unlike AnagCampiObbligatori below, which starts with
		/// one field name.
		/// </summary>
		[One.Options.Option("DocCampiObbligatori", DefaultValue = "")]
		public string DocCampiObbligatori {
			get => docCampiObbligatori;
			set {
				if (docCampiObbligatori != value) {
					docCampiObbligatori = value;
					WriteValue(docCampiObbligatori, nameof(DocCampiObbligatori));
				}
			}
		}

		[One.Options.Option("DocEnableIncassiMultipli", DefaultValue = false)]
		public bool DocEnableIncassiMultipli {
			get => docEnableIncassiMultipli;
			set {
				if (docEnableIncassiMultipli != value) {
					docEnableIncassiMultipli = value;
					WriteValue(docEnableIncassiMultipli, nameof(DocEnableIncassiMultipli));
				}
			}
		}

		[One.Options.Option("AnagCampiObbligatori", DefaultValue = "Anag.RagSoc")]
		public string AnagCampiObbligatori {
			get => anagCampiObbligatori;
			set {
				if (anagCampiObbligatori != value) {
					anagCampiObbligatori = value;
					WriteValue(anagCampiObbligatori, nameof(AnagCampiObbligatori));
				}
			}
		}

		/// <summary>
		/// Defaults to "1" in both the attribute and the field initializer.
		/// </summary>
		[One.Options.Option("CodPagDefault", DefaultValue = "1")]
		public string CodPagDefault {
			get => codPagDefault;
			set {
				if (codPagDefault != value) {
					codPagDefault = value;
					WriteValue(codPagDefault, nameof(CodPagDefault));
				}
			}
		}

		[One.Options.Option("CodCanCommDefault", DefaultValue = "")]
		public string CodCanCommDefault {
			get => codCanCommDefault;
			set {
				if (codCanCommDefault != value) {
					codCanCommDefault = value;
					WriteValue(codCanCommDefault, nameof(CodCanCommDefault));
				}
			}
		}

		/// <summary>
		/// The property and its enum type share the name ClearSearchText; the field initializer and
		/// the attribute default are both ClearSearchText.Auto.
		/// </summary>
		[One.Options.Option("ClearSearchText", DefaultValue = ClearSearchText.Auto)]
		public ClearSearchText ClearSearchText {
			get => clearSearchText;
			set {
				if (clearSearchText != value) {
					clearSearchText = value;
					WriteValue(clearSearchText, nameof(ClearSearchText));
				}
			}
		}

		[One.Options.Option("EnablePrzList", DefaultValue = false)]
		public bool EnablePrzList {
			get => enablePrzList;
			set {
				if (enablePrzList != value) {
					enablePrzList = value;
					WriteValue(enablePrzList, nameof(EnablePrzList));
				}
			}
		}

		/// <summary>
		/// Stored and written like any other string option, through the same compare-and-WriteValue
		/// setter.
		/// </summary>
		[One.Options.Option("LogMessagePassword", DefaultValue = "")]
		public string LogMessagePassword {
			get => logMessagePassword;
			set {
				if (logMessagePassword != value) {
					logMessagePassword = value;
					WriteValue(logMessagePassword, nameof(LogMessagePassword));
				}
			}
		}

		[One.Options.Option("WaitServerElab", DefaultValue = "CT,XC,XS")]
		public string WaitServerElab {
			get => waitServerElab;
			set {
				if (waitServerElab != value) {
					waitServerElab = value;
					WriteValue(waitServerElab, nameof(WaitServerElab));
				}
			}
		}

		/// <summary>
		/// Defaults to "*" in both the attribute and the field initializer.
		/// </summary>
		[One.Options.Option("SyncMenuConfig", DefaultValue = "*")]
		public string SyncMenuConfig {
			get => syncMenuConfig;
			set {
				if (syncMenuConfig != value) {
					syncMenuConfig = value;
					WriteValue(syncMenuConfig, nameof(SyncMenuConfig));
				}
			}
		}

		/// <summary>
		/// Follows the same setter pattern as the other string options, with an empty default.
		/// </summary>
		[One.Options.Option("AdminPassword", DefaultValue = "")]
		public string AdminPassword {
			get => adminPassword;
			set {
				if (adminPassword != value) {
					adminPassword = value;
					WriteValue(adminPassword, nameof(AdminPassword));
				}
			}
		}

		[One.Options.Option("CodDocProRibaltamento", DefaultValue = "")]
		public string CodDocProRibaltamento {
			get => codDocProRibaltamento;
			set {
				if (codDocProRibaltamento != value) {
					codDocProRibaltamento = value;
					WriteValue(codDocProRibaltamento, nameof(CodDocProRibaltamento));
				}
			}
		}

		/// <summary>
		/// Attribute default Disabilitata, while the field has no initializer and starts at
		/// EditField's zero value.
		/// </summary>
		[One.Options.Option("EditPrzPromo", DefaultValue = EditField.Disabilitata)]
		public EditField EditPrzPromo
		{
			get => editPrzPromo;
			set
			{
				if (editPrzPromo != value)
				{
					editPrzPromo = value;
					WriteValue(editPrzPromo, nameof(EditPrzPromo));
				}
			}
		}

		// Gen, Agg Doc
		[One.Options.Option("EditDataDoc", DefaultValue = EditField.Abilitata)]
		public EditField EditDataDoc
		{
			get => editDataDoc;
			set
			{
				if (editDataDoc != value)
				{
					editDataDoc = value;
					WriteValue(editDataDoc, nameof(EditDataDoc));
				}
			}
		}
	}
}
