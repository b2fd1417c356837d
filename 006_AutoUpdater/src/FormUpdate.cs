/*
 * The dialog for one product's update notice. Download opens the product's update link and
 * returns OK, "Remind me later" returns Retry, "Ignore for a month" returns Ignore, and closing the
 * window returns Cancel. DoNotCheck holds the state of the "do not check" box, which FormTray
 * stores as the product's AutoUpdate flag.
 */
using System.Windows.Forms;
using Auto_Updater.Texts.UpdateTexts;
using MainData.Classes;

namespace Auto_Updater
{
    public class FormUpdate : FormNotice
    {
        private readonly CheckBox chkDoNotCheck;

        public FormUpdate(NotifyObject notify, bool doNotAutoCheck)
            : base(notify, string.Format(UpdateTexts.TrayUpdateTitle, notify.Name))
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(10) };
            panel.Controls.Add(new Label { Text = string.Format(UpdateTexts.FormUpdateText, notify.Name), AutoSize = true });
            chkDoNotCheck = new CheckBox { Text = UpdateTexts.FormUpdateDoNotCheck, Checked = doNotAutoCheck, AutoSize = true };
            panel.Controls.Add(chkDoNotCheck);

            FlowLayoutPanel buttons = new FlowLayoutPanel { WrapContents = false, AutoSize = true };
            Button btnDownload = new Button { Text = UpdateTexts.FormUpdateDownload, AutoSize = true };
            btnDownload.Click += BtnOpenLinkClick;
            buttons.Controls.Add(btnDownload);
            buttons.Controls.Add(new Button { Text = UpdateTexts.FormUpdateLater, DialogResult = DialogResult.Retry, AutoSize = true });
            buttons.Controls.Add(new Button { Text = UpdateTexts.FormUpdateIgnore, DialogResult = DialogResult.Ignore, AutoSize = true });
            panel.Controls.Add(buttons);
            Controls.Add(panel);
            AcceptButton = btnDownload;
        }

        /// <summary>
        /// True when the user does not want this product checked automatically.
        /// </summary>
        public bool DoNotCheck => chkDoNotCheck.Checked;
    }
}
