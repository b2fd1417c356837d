/*
 * View model for a yes/no dialog that asks a localized question and offers two check boxes,
 * OpenDirectory and SaveAsProfile, whose setters raise property change notifications for bindings.
 * All texts come from the OnRemapWnd section of Globals.Lang. The No command closes through the
 * inherited Close, while Yes only invokes YesAction, which the owning window has to assign before
 * the command can run.
 */
using System;
using System.Windows;
using MVVM;
using MVVM.Commands;
using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
    using CsvMapping;

    class OnRemapVM : WindowVM
    {
        private const string MODULENAME = "OnRemapVM";

        private const string LANG_SECTION = "OnRemapWnd";

        private bool m_bOpenDirectory;
        private bool m_bSaveAsProfile;
        /// <summary>
        /// Invoked by Yes with no null check, so it must be set before YesCommand executes;
        /// OnRemapWnd sets it to close with DialogResult true.
        /// </summary>
        public Action YesAction;

        public bool OpenDirectory
        {
            get { return this.m_bOpenDirectory; }
            set
            {
                this.m_bOpenDirectory = value;
                this.OnPropertyChanged("OpenDirectory");
            }
        }

        public bool SaveAsProfile
        {
            get { return this.m_bSaveAsProfile; }
            set
            {
                this.m_bSaveAsProfile = value;
                this.OnPropertyChanged("SaveAsProfile");
            }
        }
        public RelayCommand YesCommand { get; private set; }
        public RelayCommand NoCommand { get; private set; }

        public string TEXT_TITLE
        {
            get { return GetTEXT("LID_TITLE"); }
        }
        public string TEXT_QUESTION
        {
            get { return GetTEXT("LID_QUESTION"); }
        }
        public string TEXT_OPEN_DIRECTORY
        {
            get { return GetTEXT("LID_OPEN_DIRECTORY"); }
        }
        public string TEXT_SAVE_AS_PROFILE
        {
            get { return GetTEXT("LID_SAVE_AS_PROFILE"); }
        }

        public string TEXT_YES
        {
            get { return GetTEXT("LID_YES"); }
        }
        public string TEXT_NO
        {
            get { return GetTEXT("LID_NO"); }
        }

        private static string GetTEXT(string sLID)
        {
            return Globals.Lang.GetFormText(LANG_SECTION, sLID);
        }

        internal OnRemapVM()
        {
            this.YesCommand = new RelayCommand(this.Yes);
            this.NoCommand = new RelayCommand(this.No);
        }

        private void Yes(object o)
        {
            this.YesAction();
        }
        private void No(object o)
        {
            this.Close();
        }
    }
}
