/*
 * Hosts a dialog whose view model offers three fixed contact groups keyed by display name, along
 * with bindable fields for an email, a new group name and three option flags. The window passes
 * its own Close to the view model, so the OK and Cancel commands end the dialog from the view
 * model side. OK runs Save before closing.
 */
using System.Collections.Generic;
using MVVM.Commands;

namespace vCardWizard
{
 /// PickGroupWnd
 public partial class PickGroupWnd : System.Windows.Window
    {
        public PickGroupWnd()
        {
            InitializeComponent();
            this.DataContext = new PickGroupVM { Close = Close };
            ShowInTaskbar = false;
        }
    }

    class PickGroupVM : MVVM.WindowVM
    {
        /// <summary>
        /// Keys are the labels a binding shows. The Add calls throw on a duplicate key, so each
        /// label must be distinct.
        /// </summary>
        readonly Dictionary<string, EGroups> groups;
        string email;
        string newGroupName;
        bool selectAGroup;
        bool createNewGroup;
        bool preserveGroups;

        internal PickGroupVM()
        {
            groups = new Dictionary<string, EGroups>(); 
            groups.Add("All Contacts",EGroups.All);
            groups.Add("Friends",EGroups.Friends);
            groups.Add("Family",EGroups.Family);

            // Each command ignores its parameter and forwards to a private handler. Help opens the
            // PickGroup topic in the licensing library's context help.
            this.HelpCommand = new RelayCommand(o => Help(o));
            this.OKCommand = new RelayCommand(o => Ok(o));
            this.CancelCommand = new RelayCommand(o => Cancel(o));
        }

        public Dictionary<string,EGroups> Groups => groups;
        public RelayCommand HelpCommand { get; private set; }
        public RelayCommand OKCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public string Email { get => email; set { email = value; OnPropertyChanged("Email"); } }
        public string NewGroupName { get => newGroupName; set { newGroupName = value; OnPropertyChanged("NewGroupName"); } }
        public bool SelectAGroup { get => selectAGroup; set { selectAGroup = value; OnPropertyChanged("SelectAGroup"); } }
        public bool CreateNewGroup { get => createNewGroup; set { createNewGroup = value; OnPropertyChanged("CreateNewGroup"); } }
        public bool PreserveGroups {get => preserveGroups; set { preserveGroups = value; OnPropertyChanged("PreserveGroups");} }

        void Help(object o)
        {
            ((JaldaRel.Licensing.Wrapper.CLib4Team)Globals.Lib4Team).ShowContextHelp("NewWizard\\PickGroup.htm");
        }  

        void Ok(object o)
        {
            Save();
            this.Close();
        }

        void Cancel(object o)
        {
            this.Close();
        }

        void Save()
        {
        }
      
    }
}
