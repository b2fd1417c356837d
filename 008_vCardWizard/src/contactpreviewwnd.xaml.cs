namespace vCardWizard
{
 /// ItemPreview for single contact preview.
 public partial class ItemPreview : System.Windows.Window
    {
        public ItemPreview()
        {
            InitializeComponent();
            ShowInTaskbar = false;
        }
    }
}
