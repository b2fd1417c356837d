/*
 * The parts of Globals that the card editor uses: a list of paths shown as one text.
 */
using System.IO;
using System.Text;

namespace vCardWizard
{
    static partial class Globals
    {
        /// <summary>
        /// The paths as the user knows them (GetDisplayPath), joined by sDelimiter; with
        /// bRemoveCommonDir the folder they all share is left out. At most cMaxPaths paths (0: all)
        /// and about cMaxLen characters (0: no limit) are shown; "..." follows when some are left out.
        /// The array is changed: callers pass a copy.
        /// </summary>
        public static string GetDisplayPaths(string[] arPaths, string sDelimiter, bool bRemoveCommonDir, int cMaxPaths, int cMaxLen)
        {
            int cPaths = arPaths == null ? 0 : arPaths.Length;
            for (int i = 0; i < cPaths; i++)
                arPaths[i] = GetDisplayPath(arPaths[i]);

            int cBegin = 0;
            if (bRemoveCommonDir)
            {
                string sCommonDir = null;
                for (int i = 0; i < cPaths; i++)
                {
                    string sDir = Path.GetDirectoryName(arPaths[i]);
                    sCommonDir = sCommonDir == null ? sDir : GetCommonDir(sCommonDir, sDir);
                    if (string.IsNullOrEmpty(sCommonDir))
                        break;
                }
                if (!string.IsNullOrEmpty(sCommonDir))
                    cBegin = sCommonDir.Length + (sCommonDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? 0 : 1);
            }

            var sb = new StringBuilder();
            int cShown = cMaxPaths <= 0 || cMaxPaths > cPaths ? cPaths : cMaxPaths;
            for (int i = 0; i < cShown; i++)
            {
                string sPath = arPaths[i];
                if (cBegin > 0 && sPath.Length > cBegin)
                    sPath = sPath.Substring(cBegin);
                if (sb.Length > 0)
                    sb.Append(sDelimiter);
                sb.Append(sPath);
                if (cMaxLen > 0 && sb.Length >= cMaxLen)
                {
                    cShown = i + 1;
                    break;
                }
            }
            if (cShown < cPaths)
                sb.Append(sDelimiter).Append("...");
            return sb.ToString();
        }
    }
}
