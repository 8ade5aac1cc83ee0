/*
 * Holds per-user interface preferences (catalog views, filters and sorting, document browser
 * layouts, schedule hours, cart and customer-list visibility) for the storage passed to the base
 * OptionsBase. Each field starts at the same value as the DefaultValue in its property's Option
 * attribute. Every setter follows one pattern: it returns early when the value is unchanged,
 * otherwise updates the field and calls the WriteValue override. That override hands the value and
 * the caller's property name to the base WriteValue, and raises PropertyChanged only if that call
 * returns true. Assigning Scope also rebuilds the narrower scope returned by WriteScope.
 */
using One.Options;
using System.Runtime.CompilerServices;
using One.Repositories;
using System.ComponentModel;

namespace BriraRa
{
  public class UserPreferences : OptionsBase,INotifyPropertyChanged
  {
    /// <summary>
    /// Backing fields. Their initializers mirror the attribute defaults, e.g. showTipWelcome true
    /// and productCatalogLastView 1, so a new instance already holds default values.
    /// </summary>
    bool codArtKeyboard;
    bool showTipWelcome = true;
    bool onlyAvailableProductDoc;
    bool onlyAvailableProductCatalog;
    int productCatalogLastView = 1;
    int productCatalogDocLastView = 1;
    int documentBrowserLastLayout;
    int documentBrowserLastPreviewLayout;
    string documentDefaultPage = "body";
    int productCatalogSearchMode;
    string productCatalogSortFieldName = "";
    int productCatalogSortDirection;
    int lottiSearchMode;
    bool lottiSearchOnlyAvailable;
    bool lottiSearchOnlyValid;
    int statisticPlotLastView;
    bool scheduleShowWorkWeek = true;
    /// <summary>
    /// The hours are decimals, but the attributes give them as the doubles 8.0 and 18.0, because C#
    /// does not accept decimal as an attribute argument.
    /// </summary>
    decimal scheduleWorkDayStartTime = 8.00M;
    decimal scheduleWorkDayEndTime = 18.00M;
    int productCatalogBadgeInfo;
    bool productCatalogDocStorVisible;

    string productCatalogDocInit = "";
    string productCatalogInit = "";

    bool isCartTotImpVisible = true;
    bool isCartTotIvaVisible = true;
    bool isCartTotDocVisible = true;

    bool isCustListInfoVisible = false;

    /// <summary>
    /// Derived only in the Scope setter, and null until Scope is set to a non-null value.
    /// </summary>
    OptionsScope writeScope;


    /// <summary>
    /// Raised only from WriteValue, so assigning Scope never fires it, and neither does an
    /// unchanged or unsuccessful write.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The storage goes straight to the base; no value is read here, so properties hold their field
    /// initializers.
    /// </summary>
    public UserPreferences(OneStorage storage) : base(storage)
    {
    }

    /// <summary>
    /// Constant grouping name handed to OptionsBase through the override.
    /// </summary>
    public override string Fam { get { return "One"; } }

    /// <summary>
    /// Constant key handed to OptionsBase; every property below is written with it as context.
    /// </summary>
    public override string KeyName { get { return "BriraRa.Preference"; } }

    /// <summary>
    /// Reads come from the full base scope, while writes use the reduced scope built here.
    /// </summary>
    public override OptionsScope Scope
    {
      get { return base.Scope; }
      set
      {
        // Reassigning an equal scope is skipped, so writeScope is not rebuilt needlessly.
        if (base.Scope != value)
        {
          base.Scope = value;
          // A null scope clears writeScope too, so WriteScope then returns null.
          if (value == null)
            writeScope = null;
          else
          {
            // Only CodAz and Ambito are carried over; the first and third parts are blank. A scope
            // with CodAz "A1" and Ambito "B2" yields ("", "A1", "", "B2").
            writeScope = new OptionsScope("", value.CodAz, "", value.Ambito);
          }
        }
      }
    }

    /// <summary>
    /// Overrides the scope the base writes with, using the one derived in the Scope setter rather
    /// than base.Scope.
    /// </summary>
    protected override OptionsScope WriteScope
    {
      get { return writeScope; }
    }

    /// <summary>
    /// The attribute key "CodArtTast" differs from the property name. CallerMemberName still passes
    /// "CodArtKeyboard" to WriteValue, and the event carries that name.
    /// </summary>
    [Option("CodArtTast", DefaultValue = false)]
    public bool CodArtKeyboard
    {
      get { return codArtKeyboard; }
      set
      {
        // The unchanged-value check skips both the write and the PropertyChanged event when a
        // value is assigned again.
        if (codArtKeyboard != value)
        {
          // The field is updated before WriteValue, so it keeps the new value even if the write
          // returns false and no event is raised.
          codArtKeyboard = value;
          WriteValue(codArtKeyboard);
        }
      }
    }

    [Option("ShowTipWelcome", DefaultValue = true)]
    public bool ShowTipWelcome
    {
      get { return showTipWelcome; }
      set
      {
        if (showTipWelcome != value)
        {
          showTipWelcome = value;
          WriteValue(showTipWelcome);
        }
      }
    }

    /// <summary>
    /// The default is 1, not 0, in both the attribute and the field initializer.
    /// </summary>
    [Option("ProductCatalogLastView", DefaultValue = 1)]
    public int ProductCatalogLastView
    {
      get { return productCatalogLastView; }
      set
      {
        if (productCatalogLastView != value)
        {
          productCatalogLastView = value;
          WriteValue(productCatalogLastView);
        }
      }
    }

    [Option("ProductCatalogDocLastView", DefaultValue = 1)]
    public int ProductCatalogDocLastView
    {
      get { return productCatalogDocLastView; }
      set
      {
        if (productCatalogDocLastView != value)
        {
          productCatalogDocLastView = value;
          WriteValue(productCatalogDocLastView);
        }
      }
    }


    [Option("OnlyAvailableProductDoc", DefaultValue = false)]
    public bool OnlyAvailableProductDoc
    {
      get { return onlyAvailableProductDoc; }
      set
      {
        if (onlyAvailableProductDoc != value)
        {
          onlyAvailableProductDoc = value;
          WriteValue(onlyAvailableProductDoc);
        }
      }
    }

    [Option("OnlyAvailableProductCatalog", DefaultValue = false)]
    public bool OnlyAvailableProductCatalog
    {
      get { return onlyAvailableProductCatalog; }
      set
      {
        if (onlyAvailableProductCatalog != value)
        {
          onlyAvailableProductCatalog = value;
          WriteValue(onlyAvailableProductCatalog);
        }
      }
    }

    [Option("ProductCatalogDocStorVisible", DefaultValue = false)]
    public bool ProductCatalogDocStorVisible
    {
      get { return productCatalogDocStorVisible; }
      set
      {
        if (productCatalogDocStorVisible != value)
        {
          productCatalogDocStorVisible = value;
          WriteValue(productCatalogDocStorVisible);
        }
      }
    }

    [Option("ProductCatalogBadgeInfo", DefaultValue = 0)]
    public int ProductCatalogBadgeInfo
    {
      get { return productCatalogBadgeInfo; }
      set
      {
        if (productCatalogBadgeInfo != value)
        {
          productCatalogBadgeInfo = value;
          WriteValue(productCatalogBadgeInfo);
        }
      }
    }

    [Option("ProductCatalogSearchMode", DefaultValue = 0)]
    public int ProductCatalogSearchMode
    {
      get { return productCatalogSearchMode; }
      set
      {
        if (productCatalogSearchMode != value)
        {
          productCatalogSearchMode = value;
          WriteValue(productCatalogSearchMode);
        }
      }
    }

    /// <summary>
    /// String != compares contents. Assigning null therefore differs from the initial empty value
    /// and is written.
    /// </summary>
    [Option("ProductCatalogSortFieldName", DefaultValue = "")]
    public string ProductCatalogSortFieldName
    {
      get { return productCatalogSortFieldName; }
      set
      {
        // An equal string with a different reference counts as unchanged and is not written.
        if (productCatalogSortFieldName != value)
        {
          productCatalogSortFieldName = value;
          WriteValue(productCatalogSortFieldName);
        }
      }
    }

    [Option("ProductCatalogSortDirection", DefaultValue = 0)]
    public int ProductCatalogSortDirection
    {
      get { return productCatalogSortDirection; }
      set
      {
        if (productCatalogSortDirection != value)
        {
          productCatalogSortDirection = value;
          WriteValue(productCatalogSortDirection);
        }
      }
    }

    [Option("StatisticPlotLastView", DefaultValue = 0)]
    public int StatisticPlotLastView
    {
      get { return statisticPlotLastView; }
      set
      {
        if (statisticPlotLastView != value)
        {
          statisticPlotLastView = value;
          WriteValue(statisticPlotLastView);
        }
      }
    }

    [Option("ProductCatalogDocInit", DefaultValue = "")]
    public string ProductCatalogDocInit
    {
      get { return productCatalogDocInit; }
      set
      {
        if (productCatalogDocInit != value)
        {
          productCatalogDocInit = value;
          WriteValue(productCatalogDocInit);
        }
      }
    }

    [Option("ProductCatalogInit", DefaultValue = "")]
    public string ProductCatalogInit
    {
      get { return productCatalogInit; }
      set
      {
        if (productCatalogInit != value)
        {
          productCatalogInit = value;
          WriteValue(productCatalogInit);
        }
      }
    }

    [Option("DocumentBrowserLastLayout", DefaultValue = 0)]
    public int DocumentBrowserLastLayout
    {
      get { return documentBrowserLastLayout; }
      set
      {
        if (documentBrowserLastLayout != value)
        {
          documentBrowserLastLayout = value;
          WriteValue(documentBrowserLastLayout);
        }
      }
    }

    [Option("DocumentBrowserLastPreviewLayout", DefaultValue = 0)]
    public int DocumentBrowserLastPreviewLayout
    {
      get { return documentBrowserLastPreviewLayout; }
      set
      {
        if (documentBrowserLastPreviewLayout != value)
        {
          documentBrowserLastPreviewLayout = value;
          WriteValue(documentBrowserLastPreviewLayout);
        }
      }
    }

    /// <summary>
    /// The only string preference whose default is not empty; field and attribute both use "body".
    /// </summary>
    [Option("DocumentDefaultPage", DefaultValue = "body")]
    public string DocumentDefaultPage
    {
      get { return documentDefaultPage; }
      set
      {
        if (documentDefaultPage != value)
        {
          documentDefaultPage = value;
          WriteValue(documentDefaultPage);
        }
      }
    }


    [Option("ScheduleShowWorkWeek", DefaultValue = true)]
    public bool ScheduleShowWorkWeek
    {
      get { return scheduleShowWorkWeek; }
      set
      {
        if (scheduleShowWorkWeek != value)
        {
          scheduleShowWorkWeek = value;
          WriteValue(scheduleShowWorkWeek);
        }
      }
    }


    /// <summary>
    /// Stored on its own; neither schedule setter compares the start time with the end time.
    /// </summary>
    [Option("ScheduleWorkDayStartTime", DefaultValue = 8.0)]
    public decimal ScheduleWorkDayStartTime
    {
      get { return scheduleWorkDayStartTime; }
      set
      {
        if (scheduleWorkDayStartTime != value)
        {
          scheduleWorkDayStartTime = value;
          WriteValue(scheduleWorkDayStartTime);
        }
      }
    }

    /// <summary>
    /// Any decimal is accepted, including one at or below ScheduleWorkDayStartTime.
    /// </summary>
    [Option("ScheduleWorkDayEndTime", DefaultValue = 18.0)]
    public decimal ScheduleWorkDayEndTime
    {
      get { return scheduleWorkDayEndTime; }
      set
      {
        if (scheduleWorkDayEndTime != value)
        {
          scheduleWorkDayEndTime = value;
          WriteValue(scheduleWorkDayEndTime);
        }
      }
    }

    /// <summary>
    /// The three cart-total flags default to true and are written independently of each other.
    /// </summary>
    [Option("IsCartTotImpVisible", DefaultValue = true)]
    public bool IsCartTotImpVisible
    {
      get { return isCartTotImpVisible; }
      set
      {
        if (isCartTotImpVisible != value)
        {
          isCartTotImpVisible = value;
          WriteValue(isCartTotImpVisible);
        }
      }
    }

    [Option("IsCartTotIvaVisible", DefaultValue = true)]
    public bool IsCartTotIvaVisible
    {
      get { return isCartTotIvaVisible; }
      set
      {
        if (isCartTotIvaVisible != value)
        {
          isCartTotIvaVisible = value;
          WriteValue(isCartTotIvaVisible);
        }
      }
    }

    [Option("IsCartTotDocVisible", DefaultValue = true)]
    public bool IsCartTotDocVisible
    {
      get { return isCartTotDocVisible; }
      set
      {
        if (isCartTotDocVisible != value)
        {
          isCartTotDocVisible = value;
          WriteValue(isCartTotDocVisible);
        }
      }
    }

    /// <summary>
    /// The default is false here, unlike the cart-total flags above.
    /// </summary>
    [Option("IsCustListInfoVisible", DefaultValue = false)]
    public bool IsCustListInfoVisible
    {
      get { return isCustListInfoVisible; }
      set
      {
        if (isCustListInfoVisible != value)
        {
          isCustListInfoVisible = value;
          WriteValue(isCustListInfoVisible);
        }
      }
    }


    /// <summary>
    /// The integer is persisted as given; no range check is applied.
    /// </summary>
    [Option("LottiSearchMode", DefaultValue = 0)]
    public int LottiSearchMode
    {
      get { return lottiSearchMode; }
      set
      {
        if (lottiSearchMode != value)
        {
          lottiSearchMode = value;
          WriteValue(lottiSearchMode);
        }
      }
    }

    [Option("LottiSearchOnlyAvailable", DefaultValue = false)]
    public bool LottiSearchOnlyAvailable
    {
      get { return lottiSearchOnlyAvailable; }
      set
      {
        if (lottiSearchOnlyAvailable != value)
        {
          lottiSearchOnlyAvailable = value;
          WriteValue(lottiSearchOnlyAvailable);
        }
      }
    }

    [Option("LottiSearchOnlyValid", DefaultValue = false)]
    public bool LottiSearchOnlyValid
    {
      get { return lottiSearchOnlyValid; }
      set
      {
        if (lottiSearchOnlyValid != value)
        {
          lottiSearchOnlyValid = value;
          WriteValue(lottiSearchOnlyValid);
        }
      }
    }


    /// <summary>
    /// Every setter reaches this override through its own WriteValue(field) call. CallerMemberName
    /// supplies the property name, so one method serves all properties.
    /// </summary>
    protected override bool WriteValue(object value, [CallerMemberName] string propertyName = null)
    {
      // The base call decides success. Its result becomes this method's return value and controls
      // whether the event is raised.
      bool result = base.WriteValue(value, propertyName);
      if (result)
      {
        // Raised after the write, so a handler that reads the property sees the new value.
        OnPropertyChanged(propertyName);
      }
      return result;
    }


    /// <summary>
    /// Virtual, so a subclass can add work when the event is raised. The null-conditional invoke
    /// avoids an exception when no handler is attached.
    /// </summary>
    protected virtual void OnPropertyChanged(string name)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

  }
}
