/*
 * The parts of Globals that the card editor uses: a list of paths shown as one text.
 */
namespace vCardWizard
{
    static partial class Globals
    {
        /// <summary>
        /// The paths as one text, as the file services list their files: see
        /// WizardServiceVcf.FilesToString (the array is changed: callers pass a copy).
        /// </summary>
        public static string GetDisplayPaths(string[] arPaths, string sDelimiter, bool bRemoveCommonDir, int cMaxPaths, int cMaxLen)
        {
            return Services.WizardServiceVcf.FilesToString(arPaths, sDelimiter, bRemoveCommonDir, cMaxPaths, cMaxLen);
        }
    }
}
