/*
 * The dialog for one product's licence (upgrade) notice. "Renew licence" opens the product's link
 * and returns OK; Close, or closing the window, returns Cancel. IgnoreUpgrades holds the state of
 * the "do not show" box, which FormTray stores in the product list.
 */
using System.Windows.Forms;
using Auto_Updater.Texts.UpgradeTexts;
using MainData.Classes;

namespace Auto_Updater
{
    public class FormUpgrade : FormNotice
    {
        private readonly CheckBox chkIgnore;

        public FormUpgrade(NotifyObject notify, bool ignoreUpgrades)
            : base(notify, string.Format(UpgradeTexts.TrayUpgradeTitle, notify.Name))
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
            panel.Controls.Add(new Label { Text = string.Format(UpgradeTexts.FormUpgradeText, notify.Name, notify.Date), AutoSize = true });
            chkIgnore = new CheckBox { Text = UpgradeTexts.FormUpgradeIgnore, Checked = ignoreUpgrades, AutoSize = true };
            panel.Controls.Add(chkIgnore);

            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            Button btnRenew = new Button { Text = UpgradeTexts.FormUpgradeRenew, AutoSize = true };
            btnRenew.Click += BtnOpenLinkClick;
            buttons.Controls.Add(btnRenew);
            Button btnClose = new Button { Text = UpgradeTexts.FormUpgradeClose, DialogResult = DialogResult.Cancel, AutoSize = true };
            buttons.Controls.Add(btnClose);
            panel.Controls.Add(buttons);
            Controls.Add(panel);
            AcceptButton = btnRenew;
            CancelButton = btnClose;
        }

        /// <summary>
        /// True when the user does not want licence notices for this product.
        /// </summary>
        public bool IgnoreUpgrades => chkIgnore.Checked;
    }
}
