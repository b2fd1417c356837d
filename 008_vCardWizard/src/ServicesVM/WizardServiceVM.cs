/*
 * An abstract view model wraps one WizardService, built by WizardServiceFactory, and exposes its
 * login state and its source and destination selection to the UI as bindable texts, visibilities,
 * check states and commands. Checking the source or destination side runs a gate: if login is
 * supported and not logged in, the login is shown first, then the selection dialog if the
 * selection is invalid. If the gate fails on a user check, the check is undone later through the
 * dispatcher. The service's Logged and Unlogged events update the texts and visibility, try a
 * silent check of both sides, and raise LoginChanged before any selection-changed event.
 * Subclasses decide whether a selection is valid and show the dialog by overriding
 * SrcSelection_IsValid/SrcSelection_ShowExec and their Dst counterparts.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using MVVM.Commands;
using MVVM.ViewModels;

using vCardWizard.Services;
using vCardWizard.Factories;

namespace vCardWizard.ServicesVM
{
  public abstract class WizardServiceVM: ViewModel
  {
    private const string MODULENAME = "WizardServiceVM";

    /// <summary>
    /// Each event passes this view model. DstCheckedCancelled fires only when a user's attempt to
    /// check the destination fails the gate.
    /// </summary>
    public event Action<WizardServiceVM> LoginChanged;
    public event Action<WizardServiceVM> SrcCheckedChanged;
    public event Action<WizardServiceVM> SrcSelectionChanged;
    public event Action<WizardServiceVM> DstCheckedChanged;
    public event Action<WizardServiceVM> DstCheckedCancelled;
    public event Action<WizardServiceVM> DstSelectionChanged;

    public string Name { get; set; }
    /// <summary>
    /// Valid returns false while this is false, but the SrcChecked and DstChecked setters ignore
    /// it.
    /// </summary>
    public bool IsEnabled
    {
      get { return m_bEnabled; }
      set { m_bEnabled = value; OnPropertyChanged("IsEnabled"); }
    }

    protected bool m_bEnabled = true;
    private Visibility m_eSrcSelectionVisibility = Visibility.Collapsed;
    private Visibility m_eDstSelectionVisibility = Visibility.Collapsed;

    /// <summary>
    /// Fixed at construction. One Selection bit governs both the source and destination selection,
    /// so they are always supported together.
    /// </summary>
    private readonly ESupported m_eFlags;
    public readonly EWizardService eService;
    public readonly WizardService Service;

    protected bool m_bSrcChecked = false;
    protected bool m_bDstChecked = false;

    /// <summary>
    /// The login default is read back when the service logs out, to restore the login button text.
    /// </summary>
    private readonly string m_sLoginTextDef;
    private string m_sLoginText;
    private string m_sLoginToolTip;
    private readonly string m_sLoginMenuTextDef;
    private string m_sLoginMenuText;

    private readonly string m_sSrcSelectionTextDef;
    private string m_sSrcSelectionText;
    private string m_sSrcSelectionTT;
    private readonly string m_sSrcSelectionMenuTextDef;
    private string m_sSrcSelectionMenuText;

    private readonly string m_sDstSelectionTextDef;
    private string m_sDstSelectionText;
    private string m_sDstSelectionTT;
    private readonly string m_sDstSelectionMenuTextDef;
    private string m_sDstSelectionMenuText;

    /// <summary>
    /// Combinable: Login | Selection (value 3) means the service supports both.
    /// </summary>
    [Flags]
    public enum ESupported
    {
      Login = 0x0001,
      Selection = 0x0002
    }
    internal WizardServiceVM(EWizardService eService,
      ESupported eFlags, string sName,
      string sLoginText, string sLoginMenuText,
      string sSrcSelectionText, string sSrcSelectionMenuText,
      string sDstSelectionText, string sDstSelectionMenuText,
      object oParam = null)
    {
      Name = sName;

      m_sLoginText = m_sLoginTextDef = sLoginText;
      m_sLoginMenuText = m_sLoginMenuTextDef = sLoginMenuText;

      m_sSrcSelectionText = m_sSrcSelectionTextDef = sSrcSelectionText;
      m_sSrcSelectionMenuText = m_sSrcSelectionMenuTextDef = sSrcSelectionMenuText;

      m_sDstSelectionText = m_sDstSelectionTextDef = sDstSelectionText;
      m_sDstSelectionMenuText = m_sDstSelectionMenuTextDef = sDstSelectionMenuText;

      this.eService = eService;

      m_eFlags = eFlags;

      // The handlers are attached only when Login is supported. Without them selection visibility
      // is never set to Visible, so it keeps its stored value of Collapsed.
      Service = WizardServiceFactory.Construct(eService, oParam);

      if ((eFlags & ESupported.Login) != 0)
      {
        Service.Logged += Service_OnLogged;
        Service.Unlogged += Service_OnUnlogged;
      }

      // The command parameter is the owner window. Login passes it through as an object, while the
      // selection handlers cast it with 'as Window', so a non-Window parameter gives a null owner.
      Login_ShowCommand = new RelayCommand(Login_Show, null);
      SrcSelection_ShowCommand = new RelayCommand(SrcSelection_ShowHandler, null);
      DstSelection_ShowCommand = new RelayCommand(DstSelection_ShowHandler, null);
    }

    public bool SrcChecked
    {
      get { return m_bSrcChecked; }
      // A user check goes through the gate with ByUser and not Silent, so dialogs may appear.
      // Unchecking skips the gate and always succeeds.
      set { SrcChecked_SetEx(value, ESetCheckedFlags.ByUser); }
    }

    /// <summary>
    /// ByUser schedules a revert when checking fails. Silent forbids showing any dialog, so the
    /// check simply fails if login or selection is missing.
    /// </summary>
    private enum ESetCheckedFlags
    {
      ByUser = 0x0001,
      Silent = 0x0002
    }

    private bool SrcChecked_SetEx(bool value, ESetCheckedFlags eFlags)
    {
      // On failure the field is left untouched and false is returned. With ByUser the setter is
      // called again with false on a later dispatcher pass, so the revert runs only after the
      // current set has returned. It then goes through this method with value false, which always
      // succeeds and raises SrcCheckedChanged.
      if (value && !SrcChecked_OnCheck((eFlags & ESetCheckedFlags.Silent) != 0)) {
        if ((eFlags & ESetCheckedFlags.ByUser) != 0)
          Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => SrcChecked = false));
        return false;
      }
      m_bSrcChecked = value;
      OnSrcCheckedChanged();
      return true;
    }

    private bool SrcChecked_OnCheck(bool bSilent)
    {
      // Login is re-read right after Login_Show, so the check passes only if logging in has
      // finished by the time that call returns.
      if (Login_IsSupported && !Login_IsLogged) {
        if (bSilent)
          return false;

        // так как checked возможен только на login panel, значит login не может вызвать ошибку оформления
        Login_Show(Globals.GetActiveWPF());
        if (!Login_IsLogged)
          return false;
      }
      if (SrcSelection_IsSupported && !SrcSelection_IsValid) {
        if (bSilent)
          return false;

        // bAutoCheck is false so that a successful dialog does not set SrcChecked again while this
        // check is still running. This method's own return value decides the check.
        SrcSelection_Show(Globals.GetActiveWPF(), false);
        if (!SrcSelection_IsValid)
          return false;
      }
      return true;
    }

    // отдельный метод, чтобы в наследниках можно было выполнить обработку еще и тут
    protected virtual void OnSrcCheckedChanged()
    {
      OnPropertyChanged("SrcChecked");
      SrcCheckedChanged?.Invoke(this);
    }

    public bool DstChecked
    {
      get { return m_bDstChecked; }
      set { DstChecked_SetEx(value, ESetCheckedFlags.ByUser); }
    }

    /// <summary>
    /// Simply forwards to DstChecked, including its gate. DstSelection_Show uses it to auto-check.
    /// </summary>
    public bool DstCheckedInner
    {
      get { return DstChecked; }
      set { DstChecked = value; }
    }

    private bool DstChecked_SetEx(bool value, ESetCheckedFlags eFlags)
    {
      if (value && !DstChecked_OnCheck((eFlags & ESetCheckedFlags.Silent) != 0)) {
        if ((eFlags & ESetCheckedFlags.ByUser) != 0) {
          // Unlike the source side, the revert writes the field directly and raises
          // OnDstCheckedCancelled instead of OnDstCheckedChanged. DstCheckedChanged listeners
          // therefore do not see the undo.
          Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => {
            m_bDstChecked = false;
            OnDstCheckedCancelled();
          }));
        }
        return false;
      }
      m_bDstChecked = value;
      OnDstCheckedChanged();
      return true;
    }

    private bool DstChecked_OnCheck(bool bSilent)
    {
      if (Login_IsSupported && !Login_IsLogged) {
        if (bSilent)
          return false;

        // так как checked возможен только на login panel, значит login не может вызвать ошибку оформления
        Login_Show(Globals.GetActiveWPF());
        if (!Login_IsLogged)
          return false;
      }
      if (DstSelection_IsSupported && !DstSelection_IsValid) {
        if (bSilent)
          return false;

        DstSelection_Show(Globals.GetActiveWPF(), false);
        if (!DstSelection_IsValid)
          return false;
      }
      return true;
    }

    // отдельный метод, чтобы в наследниках можно было выполнить обработку еще и тут
    protected virtual void OnDstCheckedChanged()
    {
      OnPropertyChanged("DstChecked");
      DstCheckedChanged?.Invoke(this);
    }

    protected virtual void OnDstCheckedCancelled()
    {
      OnPropertyChanged("DstChecked");
      DstCheckedCancelled?.Invoke(this);
    }

    /// <summary>
    /// Validates one side without changing its checked state. With bSilent set no UI is shown.
    /// </summary>
    public bool SrcValid(object wnd, bool bSilent = false)
    {
      return Valid(true, false, wnd, bSilent);
    }

    public bool DstValid(object wnd, bool bSilent = false)
    {
      return Valid(false, true, wnd, bSilent);
    }

    /// <summary>
    /// Checks run in order: enabled, login, source, destination. The first failure shows at most
    /// one dialog and returns false, even if that dialog then succeeds, so a caller has to validate
    /// again.
    /// </summary>
    private bool Valid(bool bCheckSrc, bool bCheckDst, object wnd, bool bSilent)
    {
      if (!IsEnabled)
        return false;

      if (Login_IsSupported && !Login_IsLogged)
      {
        if (!bSilent)
          Login_Show(wnd);
        return false;
      }

      if (bCheckSrc && SrcSelection_IsSupported && !SrcSelection_IsValid)
      {
        if (!bSilent)
          SrcSelection_ShowHandler(wnd);
        return false;
      }

      if (bCheckDst && DstSelection_IsSupported && !DstSelection_IsValid)
      {
        if (!bSilent)
          DstSelection_ShowHandler(wnd);
        return false;
      }

      return true;
    }

    #region Login

    public bool Login_IsSupported
    {
      get { return (m_eFlags & ESupported.Login) != 0; }
    }

    public bool Login_IsLogged
    {
      // When login is not supported this counts as logged in, so every login gate passes.
      get { return !Login_IsSupported || Service.IsLogged; }
    }

    public string Login_Text
    {
      get { return m_sLoginText; }
      set { m_sLoginText = value; OnPropertyChanged("Login_Text"); }
    }

    public string Login_ToolTip
    {
      get { return m_sLoginToolTip; }
      set { m_sLoginToolTip = value; OnPropertyChanged("Login_ToolTip"); }
    }

    public string Login_MenuText
    {
      get { return m_sLoginMenuText; }
      set { m_sLoginMenuText = value; OnPropertyChanged("Login_MenuText"); }
    }

    public RelayCommand Login_ShowCommand { get; private set; }

    private void Login_Show(object wnd)
    {
      Service.Login(wnd, ELoginFlags.ShowEmpty);
    }
    protected virtual void OnLoginChanged()
    {
      // Raised from both service handlers, ahead of any selection-changed events.
      OnPropertyChanged("Login_IsLogged");
      LoginChanged?.Invoke(this);
    }

    // регистрируется только на событие Login, считая, что после него обязательно идет Changed
    private void Service_OnLogged(WizardService service, bool bLoginChanged)
    {
      // After login the service's LoginName becomes both the button text and its tooltip.
      Login_Text = Service.LoginName;
      Login_ToolTip = Service.LoginName;

      // Reveals the selection controls only for services that support selection.
      if (SrcSelection_IsSupported)
        SrcSelection_Visibility = Visibility.Visible;
      if (DstSelection_IsSupported)
        DstSelection_Visibility = Visibility.Visible;

      // если бы была выдана ошибка, то следовал бы откат назад, просто костыль для WBX шаблонов
      if (!SrcChecked)
        SrcChecked_SetEx(true, ESetCheckedFlags.Silent);
      // Both sides try a silent check. If a selection is still invalid, the side stays unchecked
      // with no cancelled event and no dialog.
      if (!DstChecked)
        DstChecked_SetEx(true, ESetCheckedFlags.Silent);

      OnLoginChanged(); // обязательно до Src/DstChanged, иначе может дойти HideSettings!
      // Selection-changed events follow a login only when the service reports that the login
      // changed.
      if (bLoginChanged)
      {
        if (SrcSelection_IsSupported)
          OnSrcSelectionChanged();

        if (DstSelection_IsSupported)
          OnDstSelectionChanged();
      }
    }

    private void Service_OnUnlogged(WizardService service)
    {
      // On logout the constructor's login text comes back, the tooltip is cleared and the
      // selection controls are hidden. SrcChecked and DstChecked keep their values.
      Login_Text = m_sLoginTextDef;
      Login_ToolTip = "";

      if (SrcSelection_IsSupported)
        SrcSelection_Visibility = Visibility.Collapsed;
      if (DstSelection_IsSupported)
        DstSelection_Visibility = Visibility.Collapsed;

      OnLoginChanged(); // обязательно до Src/DstChanged, иначе может дойти HideSettings!

      if (SrcSelection_IsSupported)
        OnSrcSelectionChanged();

      if (DstSelection_IsSupported)
        OnDstSelectionChanged();
    }


    #endregion

    #region SrcSelection

    public bool SrcSelection_IsSupported
    {
      get { return (m_eFlags & ESupported.Selection) != 0; }
    }
    /// <summary>
    /// The base class treats a supported selection as never valid, so subclasses with Selection
    /// must override this.
    /// </summary>
    public virtual bool SrcSelection_IsValid
    {
      get { return !SrcSelection_IsSupported; }
    }
    
    public Visibility SrcSelection_Visibility
    {
      // While selection is unsupported the getter returns Collapsed, whatever was stored.
      get { return SrcSelection_IsSupported ? m_eSrcSelectionVisibility : Visibility.Collapsed; }
      set { m_eSrcSelectionVisibility = value; OnPropertyChanged("SrcSelection_Visibility"); }
    }

    public string SrcSelection_Text
    {
      get { return m_sSrcSelectionText; }
      set { m_sSrcSelectionText = value; OnPropertyChanged("SrcSelection_Text"); }
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void SrcSelection_Text_Reset()
    {
    }

    public string SrcSelection_ToolTip
    {
      get { return m_sSrcSelectionTT; }
      set { m_sSrcSelectionTT = value; OnPropertyChanged("SrcSelection_ToolTip"); }
    }

    public string SrcSelection_MenuText
    {
      get { return m_sSrcSelectionMenuText; }
      set { m_sSrcSelectionMenuText = value; OnPropertyChanged("SrcSelection_MenuText"); }
    }

    public RelayCommand SrcSelection_ShowCommand { get; private set; }

    private void SrcSelection_ShowHandler(object wndOwner)
    {
      SrcSelection_Show(wndOwner as Window, true);
    }

    /// <summary>
    /// If ShowExec returns false, meaning cancelled, no event is raised and nothing is checked.
    /// Otherwise SrcSelectionChanged fires first, and with bAutoCheck the user setter then runs the
    /// full gate, which may open the login.
    /// </summary>
    protected bool SrcSelection_Show(Window wndOwner, bool bAutoCheck)
    {
      if (!SrcSelection_ShowExec(wndOwner))
        return false;

      // события этого типа (если отменили) вызывать точно нельзя
      OnSrcSelectionChanged();

      if (bAutoCheck && !SrcChecked)
        SrcChecked = true;
      return true;
    }
    /// <summary>
    /// The base always reports cancellation, so selection dialogs do nothing unless a subclass
    /// overrides this.
    /// </summary>
    protected virtual bool SrcSelection_ShowExec(Window wndOwner)
    {
      return false;
    }

    // FIX: так как это for WBX устанавливать obSrcSelection.Text здесь НЕЛЬЗЯ
    protected virtual void OnSrcSelectionChanged()
    {
      SrcSelectionChanged?.Invoke(this);
    }

    #endregion

    #region DstSelection

    public bool DstSelection_IsSupported
    {
      get { return (m_eFlags & ESupported.Selection) != 0; }
    }
    public virtual bool DstSelection_IsValid
    {
      get { return !DstSelection_IsSupported; }
    }
    
    public Visibility DstSelection_Visibility
    {
      get { return DstSelection_IsSupported ? m_eDstSelectionVisibility : Visibility.Collapsed; }
      set { m_eDstSelectionVisibility = value; OnPropertyChanged("DstSelection_Visibility"); }
    }

    public string DstSelection_Text
    {
      get { return m_sDstSelectionText; }
      set { m_sDstSelectionText = value; OnPropertyChanged("DstSelection_Text"); }
    }

    public virtual void DstSelection_Text_Reset()
    {
    }

    public string DstSelection_ToolTip
    {
      get { return m_sDstSelectionTT; }
      set { m_sDstSelectionTT = value; OnPropertyChanged("DstSelection_ToolTip"); }
    }

    public string DstSelection_MenuText
    {
      get { return m_sDstSelectionMenuText; }
      set { m_sDstSelectionMenuText = value; OnPropertyChanged("DstSelection_MenuText"); }
    }

    public RelayCommand DstSelection_ShowCommand { get; private set; }

    private void DstSelection_ShowHandler(object wndOwner)
    {
      DstSelection_Show(wndOwner as Window, true);
    }

    /// <summary>
    /// Unlike the source version, bAutoCheck defaults to true here.
    /// </summary>
    protected bool DstSelection_Show(Window wndOwner, bool bAutoCheck = true)
    {
      if (!DstSelection_ShowExec(wndOwner))
        return false;

      // события этого типа (если отменили) вызывать точно нельзя
      OnDstSelectionChanged();

      // Checks through DstCheckedInner, which applies the same gate as the DstChecked setter.
      if (bAutoCheck && !DstCheckedInner)
        DstCheckedInner = true;

      return true;
    }
    protected virtual bool DstSelection_ShowExec(Window wndOwner)
    {
      return false;
    }

    // FIX: так как это for WBX устанавливать obDstSelection.Text здесь НЕЛЬЗЯ
    protected virtual void OnDstSelectionChanged()
    {
      DstSelectionChanged?.Invoke(this);
    }

    #endregion

    #region Duplicate

    /// <summary>
    /// Decides whether two view models describe the same account. Only this instance's
    /// Login_IsSupported is consulted, so a.IsDuplicateOf(b) and b.IsDuplicateOf(a) can differ.
    /// </summary>
    public bool IsDuplicateOf(WizardServiceVM service, bool bStrict = true)
    {
      // 1/2. одинаковость eService и если тот не Supported Login - в любом случае считаем дубликатом
      // на случай если Selection вдруг есть, а Login нет
      if (eService != service.eService)
        return false;
      // Trace: a different eService gives false, and no login support gives true. If both are
      // logged out, the result is true. If exactly one is logged in, the result is true only when
      // bStrict is false and the argument is the logged-in one: this logged out and the other
      // logged in with bStrict false gives true, the same with bStrict true gives false. If both
      // are logged in, the LoginHash values are compared case-sensitively with the current
      // culture, and null counts as an empty string.
      if (!Login_IsSupported)
        return true;

      // 2/3. если оба не заличезнены, то считаем дубликатом - так как они все равно не могут грузиться
      if (!Service.IsLogged && !service.Service.IsLogged)
        return true;

      // 3/4. если хоть один не Logged, то считаем дубликатом, только если !Strict и если
      // теперь тот к-й должен быть Logged будет таковым (static services), разлогиненный просто удалиться
      if (!Service.IsLogged || !service.Service.IsLogged)
        return !bStrict && service.Service.IsLogged;

      // 4/5. одинаковость LoginHash
      return (String.Compare(Service.LoginHash ?? String.Empty, service.Service.LoginHash ?? String.Empty, false) == 0);
    }

    #endregion
  }
}
