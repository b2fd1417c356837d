/*
 * A WPF window whose constructor only builds its XAML-declared content.
 */
namespace vCardWizard {
    
    
    /// <summary>
    /// FormOptions
    /// </summary>
    public partial class FormOptions : System.Windows.Window {
        
        public FormOptions() {
            // Named controls stay null until this call loads the markup.
            InitializeComponent();
        }
    }
}
