namespace vCardWizard
{
    public class VcfPickerItem
    {
        public string FilePath;
        public bool IsChecked;
    }
}
