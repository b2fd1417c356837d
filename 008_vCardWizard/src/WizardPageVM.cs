/*
 * Base of the wizard's pages: which buttons the window shows, where Back and Next lead, and the
 * calls the window makes when a page is entered or left.
 */
using MVVM.ViewModels;

namespace vCardWizard
{
    abstract class WizardPageVM : ViewModel
    {
        /// <summary> Scrolls the page's service list to the item. </summary>
        public delegate void ActionEnsureVisibleListItem(int iElement);

        protected readonly WizardVM m_wizard;
        protected bool m_bNextEnabled;
        protected string m_sNext;

        protected WizardPageVM(WizardVM wizard)
        {
            m_wizard = wizard;
            m_sNext = WizardVM.TEXT_BTN_NEXT;
        }

        public abstract bool IsBackVisible { get; set; }
        public abstract bool IsCancelVisible { get; set; }
        public abstract bool IsMinimizeVisible { get; set; }
        public abstract bool IsRecommendVisible { get; set; }
        public abstract bool IsNextVisible { get; set; }

        public abstract EWizardPage BackPage { get; }
        public abstract EWizardPage ThisPage { get; }
        public abstract EWizardPage NextPage { get; }

        public bool IsNextEnabled
        {
            get { return m_bNextEnabled; }
            set { m_bNextEnabled = value; OnPropertyChanged("IsNextEnabled"); }
        }

        /// <summary> Caption of the Next button. </summary>
        public string NextText { get { return m_sNext; } }

        public virtual void OnPageEnter() { }
        public virtual void OnPageLeave(EWizadPageLeaveReason eReason, ref bool bCancel) { }
        /// <summary> The licence state changed: controls that depend on it are refreshed. </summary>
        public virtual void RefreshTrialControls() { }

        /// <summary> Cancel (or the window's close) may end the wizard now. </summary>
        public virtual bool CanClose() { return true; }
    }
}
