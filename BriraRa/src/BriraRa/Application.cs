/*
 * Acts as the app-wide root that binds the current profile to its local storage, option sets and
 * licence rules. The constructor selects the first configured profile, wires schema-version and
 * diagnostic-email hooks, then calls Initialize, which runs RefreshStatus and subscribes to
 * configuration changes. RefreshStatus is the central step: it rebinds storage and option scopes,
 * re-reads options, recomputes flags and raises StatusChanged last. The permission properties
 * combine the demo state, module bitmask and agent privilege fields on each read. The CreateTable
 * methods emit fixed SQL for temporary progress tables.
 */
using Android.Content;
using Android.Locations;
using BriraRa.Common.HelpSystem;
using BriraRa.Constants;
using BriraRa.Data;
using BriraRa.Entities;
using BriraRa.Repositories;
using One.Common.Data;
using One.Core;
using One.Core.Data;
using One.Core.Interaction;
using One.Forms;
using One.Forms.Services;
using One.Options;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using One;
using BriraRa.Constants;
using ConnectionTypes = One.Common.Constants.ConnectionTypes;
using One.Common.Entities;
using System.IO;
using Messages = One.Core.Interaction.Messages;
using ProfileConfiguration = BriraRa.Entities.ProfileConfiguration;

namespace BriraRa
{
  public class Application : One.Forms.OneApp
  {
    private One.Repositories.OneStorage one;
    private string targa;
    private One.Forms.UIDispatcher uiDispatcher;
    private BriraRa.Common.HelpSystem.Help help;

    /// <summary>
    /// Hides the base Current with a cast, so it only works while the running OneApp instance is
    /// this type.
    /// </summary>
    public static new Application Current => (Application)global::One.Forms.OneApp.Current;

    private ISpeechService speechService = new DummySpeechService();

    protected Application(Config config, Messages messages)
      : base("BriraRa", config, new Options(null), "One", messages)
    {
      // The profile is assigned before anything reads CurrentProfile, because the storage and
      // preference objects below are built from it.
      this.CurrentProfile = config.Profiles[0];
      this.Options.Storage = this.One;
      this.UserPreferences = new UserPreferences(this.One);
      this.DevicePreferences = new DevicePreferences(this.One);
      // When either schema version changes, the metadata revision and the
      // IsLocalDatabaseSchemaUpdated flag are recomputed and base entities are reloaded, just as
      // RefreshStatus does.
      this.DevicePreferences.PropertyChanged += (s, e) =>
      {
        if (e.PropertyName == "SubscriberSchemaVer" || e.PropertyName == "LocalSchemaVer")
        {
          EntityMetadata.CurrentSchemaRevision = Current.DevicePreferences.SubscriberSchemaVer;
          Current.IsLocalDatabaseSchemaUpdated = Current.DevicePreferences.SubscriberSchemaVer >= (new LorleTec.Sync.One.PublicationMetadata()).SchemaVer;
          ReadBaseEntities();
        }
      };
      // Extends the default diagnostic email body with licence, company, schema-version and
      // catalog-path lines.
      Diagnostic.GetEmailBody = (subject, originalBody) =>
      {
        string cfg = Diagnostic.GetDefaultEmailBody(subject, originalBody);

        TbAzienda tbAz = null;
        string debuginfo = "N/A";
        // Company and licence details are only gathered once initialisation is complete; otherwise
        // the body reports "N/A" and "<null>".
        if (!OneApp.Current.IsInitRequired)
        {
          // The company read goes through Try.Execute; if it never assigns tbAz, the company line
          // prints "<null>" followed by the code.
          Try.Execute(() =>
          {
            TbAziendeRepository azRepo = new TbAziendeRepository(Application.Current.One);
            tbAz = azRepo.Read(Application.Current.CurrentProfile.CodAz);
          });

          debuginfo = string.Format("{0}{1}{2}", Current.DevicePreferences.LicenseModules,
            Current.DevicePreferences.Licensed ? " ok " : "",
            Current.IsLicenseDemo ? " DEMO" : "");
        }
        cfg = cfg + "\r\nLicenza: " + debuginfo;
        cfg += $"\r\n\r\nAzienda: {(tbAz == null ? "<null>" : tbAz.Des)} ({Current.CurrentProfile.CodAz})";
        cfg += "\r\nVersione schema db locale: " + BriraRa.Forms.App.Current.DevicePreferences.SubscriberSchemaVer.ToString();
        cfg += "\r\nCartella catalogo: " + BriraRa.Forms.App.Current.CurrentProfile.CatalogPath;

        return cfg;
      };

      Initialize(this, config, messages);
    }

    public ISpeechService SpeechService { get => speechService; set => speechService = value; }
    public new Config Config { get => (Config)base.Config; set => base.Config = value; }
    public new Options Options { get => (Options)base.Options; set => base.Options = value; }
    public UserPreferences UserPreferences { get; private set; }
    public DevicePreferences DevicePreferences { get; private set; }
    public new ProfileConfiguration CurrentProfile { get => (ProfileConfiguration)base.CurrentProfile; set => base.CurrentProfile = value; }
    /// <summary>
    /// Prefers a valid remote connection at index 0, then at index 1; otherwise it scans all
    /// connections, keeping the first valid one and replacing it with the first valid remote one.
    /// For example, with [valid local, invalid remote, valid remote], neither shortcut matches, and
    /// the scan keeps the local one until the remote at index 2 replaces it. It returns null when
    /// none is valid.
    /// </summary>
    public One.Common.Entities.ProfileConnection DefaultConnection
    {
      get
      {
        One.Common.Entities.ProfileConnection connection = null;
        if ((this.Config.Connections.Count >= 1) && (this.Config.Connections[0].IsValid) && (this.Config.Connections[0].ConnectionType == ConnectionTypes.Remote))
          connection = this.Config.Connections[0];
        else if ((this.Config.Connections.Count >= 2) && (this.Config.Connections[1].IsValid) && (this.Config.Connections[1].ConnectionType == ConnectionTypes.Remote))
          connection = this.Config.Connections[1];
        else
        {
          foreach (One.Common.Entities.ProfileConnection c in this.Config.Connections)
          {
            if (c.IsValid)
            {
              if (connection == null)
                connection = c;
              else if (c.ConnectionType == ConnectionTypes.Remote)
              {
                connection = c;
                break;
              }
            }
          }
        }

        return connection;
      }
    }

    public Help Help
    {
      get { return help; }
      private set
      {
        // Raises a change notification only when the value actually differs.
        SetAndNotifyIfChanged(ref help, value);
      }
    }

    /// <summary>
    /// For area "one" (case-insensitive), the id is the device GUID as 32 hex digits without
    /// hyphens. For any other area, it is the MD5 of "Area:deviceId" in UTF-8, written as 32
    /// uppercase hex digits with BitConverter's dashes removed.
    /// </summary>
    public virtual string SubscriberPartId
    {
      get
      {
        string deviceId = this.Config.DeviceId.ToString("N");
        string subscriberPartId;

        if (string.Compare(BriraRa.Forms.App.Current.CurrentProfile.Area, "one", true) == 0)
        {
          subscriberPartId = deviceId;
        }
        else
        {
          //la concatenazione dell'area al SubId rende molto improbabile
          //una casuale collisione di PartId da sottoscrizioni differenti.
          MD5 md5 = MD5.Create();
          byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(CurrentProfile.Area + ":" + deviceId));
          subscriberPartId = BitConverter.ToString(hash).Replace("-", "");
        }

        return subscriberPartId;
      }
    }

    public override bool IsInitRequired
    {
      get
      {
        // Initialisation is also needed when the profile's agent record does not exist locally.
        return base.IsInitRequired || !CurrentProfile.TbAgente.Exists;
      }
    }

    internal string Targa
    {
      get
      {
        // An explicitly set value wins; otherwise the warehouse record's value is used, and null
        // becomes "" so callers never get null.
        string result = targa;

        if (string.IsNullOrEmpty(result))
        {
          result = CurrentProfile.TbMag.Targa;
        }

        return result ?? "";
      }
      set
      {
        targa = value;
      }
    }

    internal string Title
    {
      get
      {
        return string.Format("BriraRa - {0}", CurrentProfile?.Description ?? "Nessun profilo corrente");
      }
    }

    public string LoginUsername
    {
      get
      {
        return string.Format("Mobile-{0}", CurrentProfile.CodAge);
      }
    }

    public event EventHandler StatusChanged;
    public event EventHandler ProfileChanged;

    public string GetReportTemplateFilename(string codDocTipo)
    {
      string templatePath = Path.Combine(Current.CurrentProfile.ResourceFilesPath, string.Format("template_{0}.xml", codDocTipo));
      if (!File.Exists(templatePath))
      {
        templatePath = Path.Combine(Current.CurrentProfile.ResourceFilesPath, "template.xml");
      }

      return templatePath;
    }

    public string QtyIntegerDisplayFormat { get => "#,###,###,###,##0"; }

    public async Task RefreshHelp()
    {
      try
      {
        // The new Help is published only after its index downloads. A failure leaves the previous
        // Help in place, and the exception is discarded.
        Help help = new Help("http://www.help-portal.example/help/mobile/", Config.Plaform, Config.Idiom);
        await help.DownloadIndex();
        Current.Help = help;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Demo mode means the Licensed flag is false and no module bit is set. Any module bit, even
    /// without the flag, ends demo mode.
    /// </summary>
    public bool IsLicenseDemo { get => !(DevicePreferences.Licensed || DevicePreferences.LicenseModules != 0); }

    public bool CanEmitDocuments
    {
      get => IsLicenseDemo || HasModuleLicensed(LicenseModules.OrderEntry) || HasModuleLicensed(LicenseModules.TentataVendita);
    }

    public bool CanEmitTvDocuments { get; private set; }

    public bool CanEmitPayments
    {
      // Payments need a nonzero PrivGeSca and either the OrderEntry or the TentataVendita module,
      // unless the app is in demo mode.
      get => IsLicenseDemo || (CurrentProfile.TbAgente.PrivGeSca != 0 && (HasModuleLicensed(LicenseModules.OrderEntry) || HasModuleLicensed(LicenseModules.TentataVendita)));
    }

    public bool HasAnyStatDefined { get; private set; }

    public bool CanCreateCustomers
    {
      // A PrivGeAnagra of 1 or 3 permits creation, and 2 or 3 permits editing (below), so 3 grants
      // both.
      get => IsLicenseDemo || ((CurrentProfile.TbAgente.PrivGeAnagra == 1 || CurrentProfile.TbAgente.PrivGeAnagra == 3) && CanEmitDocuments);
    }

    public bool CanEditCustomers
    {
      get => IsLicenseDemo || ((CurrentProfile.TbAgente.PrivGeAnagra == 2 || CurrentProfile.TbAgente.PrivGeAnagra == 3) && CanEmitDocuments);
    }

    public bool CanCreateContacts
    {
      get => IsLicenseDemo || (CurrentProfile.TbAgente.PrivGeAnagra != 0 && HasModuleLicensed(LicenseModules.Crm));
    }

    public bool CanUploadData
    {
      // Unlike the other permissions, demo mode blocks uploads instead of granting them.
      get => !IsLicenseDemo && (CanEmitDocuments || CanEmitPayments || CanCreateContacts);
    }

    public bool IsLocalDatabaseSchemaUpdated { get; set; }

    /// <summary>
    /// Returns the calendar year, plus one once today reaches this year's occurrence of the
    /// configured fiscal start day and month. For example, with a start of the 1st of month 10, any
    /// day in month 11 gives year + 1, while a day in month 9 gives the plain year. A MinValue
    /// start disables the shift.
    /// </summary>
    public short AnnoFiscaleCorrente
    {
      get
      {
        var anno = DateTime.Now.Year;
        if (Options.DataInizioAnnoFiscale != DateTime.MinValue)
        {
          var dataInizioAnnoFiscale = new DateTime(anno, Options.DataInizioAnnoFiscale.Month, Options.DataInizioAnnoFiscale.Day);
          anno = DateTime.Now.Date >= dataInizioAnnoFiscale ? anno + 1 : anno;
        }

        return (short)anno;
      }
    }

    public bool CanEditAttiv
    {
      get
      {
        return IsLicenseDemo || (HasModuleLicensed(LicenseModules.Crm) && CurrentProfile.TbAgente.PrivGeAtt != 0);
      }
    }

    public bool CanEditChiam
    {
      get
      {
        return IsLicenseDemo || (HasModuleLicensed(LicenseModules.Crm) && CurrentProfile.TbAgente.PrivChiam != 0);
      }
    }

    public bool IsTipoDocLicensed(string docTipo)
    {
      // OV, OA and PV (case-insensitive) require OrderEntry; every other type, including null,
      // requires TentataVendita.
      if (string.Compare(docTipo ?? "", "OV", true) == 0 || string.Compare(docTipo ?? "", "OA", true) == 0 || string.Compare(docTipo ?? "", "PV", true) == 0)
      {
        return HasModuleLicensed(LicenseModules.OrderEntry);
      }
      else
      {
        return HasModuleLicensed(LicenseModules.TentataVendita);
      }
    }

    public bool HasModuleLicensed(LicenseModules licenseModule)
    {
      if (IsLicenseDemo)
        return true;

      // Every bit of the requested module must be set. For example, a stored mask of 5 matches a
      // module value of 4 (5 & 4 = 4) but not 2.
      if ((DevicePreferences.LicenseModules & (int)licenseModule) == (int)licenseModule)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// The dispatcher captures the calling thread, so this must run on the UI thread, as it does
    /// from the constructor.
    /// </summary>
    static void Initialize(Application app, Config config, Messages messages)
    {
      app.uiDispatcher = new UIDispatcher(Thread.CurrentThread);
      app.RefreshStatus(false);

      EventHandler onConfigChanged = null;
      onConfigChanged = (s, e) =>
      {
        ProfileConfiguration p = null;
        // After a configuration change, the profile with the same area (case-insensitive) is
        // reselected; if none matches, the first profile is used.
        foreach (var item in app.Config.Profiles)
        {
          if (app.CurrentProfile != null && string.Compare(item.Area, app.CurrentProfile.Area, true) == 0)
          {
            p = item;
            break;
          }
        }
        if (p == null)
        {
          p = app.Config.Profiles[0];
        }

        // The reset flag is passed to RefreshStatus as isInit and is true when the company, agent
        // or area differs (the area check here is case-sensitive).
        var resetOperation = app.CurrentProfile.CodAz != p.CodAz
          || app.CurrentProfile.CodAge != p.CodAge
          || app.CurrentProfile.Area != p.Area;

        app.CurrentProfile = p;
        app.RefreshStatus(resetOperation);
      };

      app.Config.Changed += onConfigChanged;

      // PropertyChanged events from ObservableObject are raised directly on the main thread and
      // marshalled onto it from any other thread.
      LorleTec.Foundations.ObservableObject.PropertyChangedDispatcher = (sender, e) =>
      {
        if (MainThread.IsMainThread)
          ((LorleTec.Foundations.ObservableObject)sender).RaisePropertyChangedEvent(e);
        else
          Current.InvokeOnMainThread(new Action(() =>
          {
            ((LorleTec.Foundations.ObservableObject)sender).RaisePropertyChangedEvent(e);
          }));
      };
      Task.Run(async () => await app.RefreshHelp());
    }

    public void RefreshStatus(bool isInit)
    {
      // The cached storage field is closed and cleared before the option objects are pointed at
      // this.One again.
      if (one != null)
      {
        one.Close();
        one = null;
      }

      this.Options.Storage = this.One;
      this.UserPreferences.Storage = this.One;
      this.DevicePreferences.Storage = this.One;

      // Options and UserPreferences are scoped by area, company, device and agent.
      // DevicePreferences omits the agent part, so agents on one device share it.
      CommandCache.InvalidateCache();
      Options.Scope = new OptionsScope(CurrentProfile.Area, CurrentProfile.CodAz, this.Config.DeviceId.ToString("N"), $"<tbagenti.cod>{CurrentProfile.CodAge}</tbagenti.cod>");
      UserPreferences.Scope = new OptionsScope(CurrentProfile.Area, CurrentProfile.CodAz, this.Config.DeviceId.ToString("N"), $"<tbagenti.cod>{CurrentProfile.CodAge}</tbagenti.cod>");
      DevicePreferences.Scope = new OptionsScope(CurrentProfile.Area, CurrentProfile.CodAz, this.Config.DeviceId.ToString("N"), "");

      // This reads as (storage exists with an Opzioni table) OR isInit, because && binds tighter
      // than ||. After a reset, the read runs even when the table check fails.
      if (this.One.Exists && this.One.ExistsTable("Opzioni") || isInit)
      {
        try
        {
          this.Options.Read();
          this.UserPreferences.Read();
          this.DevicePreferences.Read();

          EntityMetadata.CurrentSchemaRevision = this.DevicePreferences.SubscriberSchemaVer;
        }
        catch (Exception)
        {
          throw;
        }
      }
      Current.IsLocalDatabaseSchemaUpdated = Current.DevicePreferences.SubscriberSchemaVer >= (new LorleTec.Sync.One.PublicationMetadata()).SchemaVer;

      ReadBaseEntities();

      // Statistics defined by stat_*.xml resource files take precedence. A failing directory scan
      // yields false, and the Stat tables are only queried when no file is found.
      HasAnyStatDefined = global::One.Core.Try.Execute<bool>(() =>
      {
        return Directory.GetFiles(CurrentProfile.ResourceFilesPath, "stat_*.xml").Length > 0;
      }, false);

      if (!HasAnyStatDefined)
      {
        if (this.One.Exists && this.One.ExistsTable("Stat") && this.One.ExistsTable("StatViste") || isInit)
        {
          HasAnyStatDefined = new StatRepository(BriraRa.Forms.App.Current.One).GetAll("").Any();
        }
      }

      // This is false when Current is null, initialisation is required or documents cannot be
      // emitted; only otherwise is the document-type repository asked.
      CanEmitTvDocuments = !(Current?.IsInitRequired != false || !CanEmitDocuments) && (new TbDocTipoRepository(Current.One)).HasTentataVendita();

      // Raised last, so handlers see all flags recomputed.
      StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void ChangeProfile(BriraRa.Entities.ProfileConfiguration profile)
    {
      // Storage is closed before the profile switch; ProfileChanged fires after RefreshStatus has
      // already raised StatusChanged.
      this.One.Close();
      this.CurrentProfile = profile;
      this.RefreshStatus(false);

      ProfileChanged?.Invoke(this, EventArgs.Empty);
    }

    void ReadBaseEntities()
    {
      this.CurrentProfile.Initialize();
      // The identity uses the same "Mobile-" plus agent-code form as LoginUsername.
      this.Login(new UserIdentity("Mobile-" + this.CurrentProfile.CodAge));
    }

    /// <summary>
    /// Creates five tables, because CreateTableProgrRiordTmp creates both ProgrRiordVTmp and
    /// ProgrRiordSTmp.
    /// </summary>
    internal void CreateTables(LocalStorage storage)
    {
      this.CreateTableProgrAnagTmp(storage);
      this.CreateTableProgrMagTmp(storage);
      this.CreateTableProgrLottiTmp(storage);
      this.CreateTableProgrRiordTmp(storage);
    }

    public void CreateTableProgrAnagTmp(LocalStorage storage)
    {
      string sql = "CREATE TABLE ProgrAnagTmp (";
      sql += " Az smallint NOT NULL ,";
      sql += " AnaTipo nvarchar (1) NOT NULL,";
      sql += " AnaCod int NOT NULL,";
      sql += " CodDest nvarchar (10) NOT NULL,";
      sql += " TotBVDaFat numeric (18, 2) NULL,";
      sql += " TotBVImpPag numeric (18, 2) NULL,";
      sql += " TotEsp numeric (18, 2) NULL,";

      sql += " TotFatImpPag numeric (18, 2) NULL,";
      sql += " TotRDScadImpPag numeric (18, 2) NULL,";
      sql += " TotInsImpPag numeric (18, 2) NULL,";
      sql += " ResMeseRif int NULL,";
      sql += " ResTotFatPrec numeric (18, 2) NULL,";
      sql += " ResTotBVDaFatPrec numeric (18, 2) NULL,";
      sql += " ResTotFat numeric (18, 2) NULL,";
      sql += " ResTotBVDaFat numeric (18, 2) NULL,";
      sql += " ResUti numeric (18, 2) NULL,";
      sql += " CONSTRAINT PK_ProgrAnagTmp PRIMARY KEY(";
      // The composite key allows one row per company, party type, party code and destination.
      sql += " Az, AnaTipo, AnaCod, CodDest))";
      storage.ExecuteNonQuery(sql);
    }

    public void CreateTableProgrMagTmp(LocalStorage storage)
    {
      string sql = "CREATE TABLE ProgrMagTmp (";
      sql += " Az smallint NOT NULL,";
      sql += " CodMag int NOT NULL,";
      sql += " CodArt nvarchar (50) NOT NULL,";
      sql += " Esis numeric(18, 6) NULL, ";
      sql += " TotOrdVen numeric(18, 6) NULL,";
      sql += " CONSTRAINT PK_ProgrMagTmp PRIMARY KEY(";
      sql += " Az, CodMag, CodArt))";
      storage.ExecuteNonQuery(sql);
    }

    public void CreateTableProgrLottiTmp(LocalStorage storage)
    {
      string sql = "CREATE TABLE ProgrLottiTmp (";
      sql += " Az smallint NOT NULL,";
      sql += " CodMag int NOT NULL,";
      sql += " CodArt nvarchar (50) NOT NULL,";
      sql += " CodLotto nvarchar (20) NOT NULL,";
      sql += " Esis numeric(18, 6) NULL, ";
      sql += " CONSTRAINT PK_ProgrLottiTmp PRIMARY KEY(";
      sql += " Az, CodMag, CodArt, CodLotto))";
      storage.ExecuteNonQuery(sql);
    }

    public void CreateTableProgrRiordTmp(LocalStorage storage)
    {
      // The V and S tables share an identical layout keyed by company and article.
      string sql = "CREATE TABLE ProgrRiordVTmp (";
      sql += " Az smallint NOT NULL ,";
      sql += " CodArt nvarchar (50) NOT NULL,";
      sql += " Qta numeric(18, 6) NULL, ";
      sql += " Sel nvarchar (2) NULL,";
      sql += " CONSTRAINT PK_ProgrRiordVTmp PRIMARY KEY(";
      sql += " Az, CodArt))";
      storage.ExecuteNonQuery(sql);

      sql = "CREATE TABLE ProgrRiordSTmp (";
      sql += " Az smallint NOT NULL ,";
      sql += " CodArt nvarchar (50) NOT NULL,";
      sql += " Qta numeric(18, 6) NULL, ";
      sql += " Sel nvarchar (2) NULL,";
      sql += " CONSTRAINT PK_ProgrRiordSTmp PRIMARY KEY(";
      sql += " Az, CodArt))";
      storage.ExecuteNonQuery(sql);
    }
  }
}
