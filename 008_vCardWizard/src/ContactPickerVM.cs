/*
 * Lets the user choose which contacts of the checked sources the transfer takes. Each source
 * exports its contacts for preview (cached by the service); on OK the checked contacts become the
 * stores' selected cards and the others their unselected ones, so the transfer, which takes only
 * the selected cards, leaves them out. In the free mode at most
 * WizardService.MAX_CONTACTS_TO_FREE_TRANSFER contacts stay selected. Without OK a preview made
 * here is dropped, so the transfer exports as before.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CardConverter4Team;
using MVVM;
using MVVM.Commands;
using MVVM.ViewModels;
using vCardWizard.Services;
using vCardWizard.ServicesVM;

namespace vCardWizard
{
    class ContactPickerVM : WindowVM
    {
        private const string MODULENAME = "ContactPickerVM";
        private const string LANG_SECTION = "ContactPickerWnd";

        public class Item : ViewModel
        {
            private bool m_bChecked;
            public bool IsChecked { get { return m_bChecked; } set { m_bChecked = value; OnPropertyChanged("IsChecked"); } }
            public string Name { get; internal set; }
            public string Email { get; internal set; }
            public string Source { get; internal set; }
            internal WizardService.CExportedCardsStore Store;
            internal CardContact Contact;
        }

        public ObservableCollection<Item> Items { get; private set; }
        public Action OkAction;
        public RelayCommand OKCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand CheckAllCommand { get; private set; }

        /// <summary> Services whose preview was made here; it is dropped unless OK keeps it. </summary>
        private readonly List<WizardService> m_lstPreviewed = new List<WizardService>();
        private bool m_bApplied;

        internal ContactPickerVM(ObservableCollection<WizardServiceVM> services)
        {
            Items = new ObservableCollection<Item>();
            OKCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(o => Close());
            CheckAllCommand = new RelayCommand(o => { bool b = Items.Any(i => !i.IsChecked); foreach (Item i in Items) i.IsChecked = b; });
            foreach (WizardServiceVM vm in services ?? new ObservableCollection<WizardServiceVM>())
                Load(vm);
        }

        private void Load(WizardServiceVM vm)
        {
            WizardService service = vm.Service;
            try
            {
                if (service.ExportedCards == null)
                    m_lstPreviewed.Add(service);
                if (!service.ExportCards(WizardService.EExportMode.Preview, -1) || service.ExportedCards == null)
                    return;
                for (int iStore = 0; iStore < service.ExportedCards.StoresCount; iStore++)
                {
                    WizardService.CExportedCardsStore store = service.ExportedCards.StoresItem(iStore);
                    AddCards(vm, store, store.Selected, true);
                    AddCards(vm, store, store.Unselected, false);
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".Load", ex, vm.Name);
            }
        }

        private void AddCards(WizardServiceVM vm, WizardService.CExportedCardsStore store, byte[] arCards, bool bChecked)
        {
            if (arCards == null)
                return;
            Cards cards = Globals.CardConverter.LoadMemory(arCards, 0, null);
            for (int i = 0; i < cards.Count; i++)
            {
                CardContact contact = cards.get_ItemContact(i);
                Items.Add(new Item {
                    IsChecked = bChecked,
                    Name = string.IsNullOrEmpty(contact.FormattedName) ? contact.FileAs : contact.FormattedName,
                    Email = contact.Email1,
                    Source = vm.Name,
                    Store = store,
                    Contact = contact });
            }
        }

        private void OK(object o)
        {
            int cMax = Globals.Lib4Team.GetRest() != 0 ? WizardService.MAX_CONTACTS_TO_FREE_TRANSFER : int.MaxValue;
            if (Items.Count(i => i.IsChecked) > cMax)
            {
                bool? bContinue = new FreeLimitsWnd(EFreeLimitsWnd.Limits5) { Owner = o as Window }.ShowDialog();
                if (bContinue != true)
                    return;
                cMax = Globals.Lib4Team.GetRest() != 0 ? WizardService.MAX_CONTACTS_TO_FREE_TRANSFER : int.MaxValue;
            }

            int cSelected = 0;
            foreach (var group in Items.GroupBy(i => i.Store))
            {
                var lstSelected = new List<byte[]>();
                var lstUnselected = new List<byte[]>();
                WizardService.CExportedCardsStore store = group.Key;
                foreach (Item item in group)
                {
                    byte[] arCard = (byte[])item.Contact.GenerateCard((int)store.Version / 10.0, store.Encoding.CodePage, Type.Missing);
                    if (item.IsChecked && cSelected < cMax)
                    {
                        lstSelected.Add(arCard);
                        cSelected++;
                    }
                    else
                    {
                        lstUnselected.Add(arCard);
                    }
                }
                store.SetSelected(Globals.ConcatCards(lstSelected), Globals.ConcatCards(lstUnselected));
            }
            m_bApplied = true;
            OkAction();
        }

        /// <summary> Called when the window closes: without OK the previews made here are dropped. </summary>
        public void OnClosed()
        {
            if (!m_bApplied)
                foreach (WizardService service in m_lstPreviewed)
                    service.ClearExportCards();
        }

        private static string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LANG_SECTION, sLID); }

        public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
        public string TEXT_LBL_TOP { get { return GetTEXT("LID_LBL_TOP"); } }
        public string TEXT_COL_NAME { get { return GetTEXT("LID_COL_NAME"); } }
        public string TEXT_COL_EMAIL { get { return GetTEXT("LID_COL_EMAIL"); } }
        public string TEXT_COL_SOURCE { get { return GetTEXT("LID_COL_SOURCE"); } }
        public string TEXT_BTN_CHECK_ALL { get { return GetTEXT("LID_BTN_CHECK_ALL"); } }
        public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
        public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }
    }
}
