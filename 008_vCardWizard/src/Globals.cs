/*
 * The wizard's shared objects and helpers, set up once by App at start: log, language texts,
 * options, the licence objects, the card engines and the encoding lists. Nothing here needs the
 * WPF assemblies, so services that use it also run where WPF is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;

[assembly: InternalsVisibleTo("vCardWizard.Tests")]

namespace vCardWizard
{
    static partial class Globals
    {
        public static Log Log;
        public static LangEx Lang;
        public static OptionsEx Options;
        public static int MainThreadID;

        public static CLib4Team Lib4Team;
        public static CLib4Team Lib4TeamProPlus;
        public static ZallaVo.Lib LibEws;

        public static CardConverter4Team.CardConverter CardConverter;
        public static CardEncodings CardEncodings;

        /// <summary> Image of each service for the service lists; filled by App. </summary>
        public static readonly Dictionary<EWizardService, object> WizardService2Image = new Dictionary<EWizardService, object>();

        private static readonly string[,] STARTUP_CODES = {
            { "d2c_si", "ImportFromCloud" }, { "d2g_si", "ImportFromGoogle" }, { "d2e_si", "ImportFromExchange" },
            { "d2v_si", "ImportFromCsv" }, { "d2x_si", "ImportFromXls" }, { "c2d_so", "ExportToCloud" },
            { "g2d_so", "ExportToGoogle" }, { "e2d_so", "ExportToExchange" }, { "v2d_so", "ExportToCsv" },
            { "x2d_so", "ExportToXls" }, { "m2d_si", "CsvMappingWizard" }, { "c2a_cv", "CardViewer" }, { "c2u_ce", "CardEditor" },
        };

        /// <summary>
        /// The startup mode that the program's name or an argument gives by its code (d2c_si ...)
        /// or by its name (ImportFromCloud ...); Default when none does.
        /// </summary>
        public static EWizardStartupMode ParseStartupMode(string[] arArgs, string sExeName)
        {
            var lstWords = new List<string>();
            foreach (string sArg in arArgs ?? new string[0])
                lstWords.Add(sArg.TrimStart('/', '-'));
            lstWords.Add(sExeName ?? string.Empty);
            foreach (string sWord in lstWords)
            {
                string sName = sWord;
                for (int i = 0; i < STARTUP_CODES.GetLength(0); i++)
                    if (string.Compare(sWord, STARTUP_CODES[i, 0], true) == 0)
                        sName = STARTUP_CODES[i, 1];
                EWizardStartupMode eMode;
                if (sName.Length > 0 && char.IsLetter(sName[0]) && Enum.TryParse(sName, true, out eMode))
                    return eMode;
            }
            return EWizardStartupMode.Default;
        }

        /// <summary> Joins the card buffers of several stores, as ZallaVo.Tools.ConcatCards does. </summary>
        public static byte[] ConcatCards(List<byte[]> lstCards)
        {
            return ZallaVo.Tools.ConcatCards(Log, lstCards);
        }

        /// <summary> Releases an engine object at once when it is a COM object; managed ones and null are left to the GC. </summary>
        public static void ReleaseComObject(object o)
        {
            try
            {
                if (o != null && Marshal.IsComObject(o))
                    Marshal.ReleaseComObject(o);
            }
            catch (Exception e)
            {
                Log.Error("Globals.ReleaseComObject", e);
            }
        }

        /// <summary> Opens a document or address with the program the system has for it. </summary>
        public static bool ShellExec(string sFile, object oArgs = null)
        {
            try
            {
                if (oArgs == null)
                    Process.Start(sFile);
                else
                    Process.Start(sFile, oArgs.ToString());
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Globals.ShellExec", e, sFile);
                return false;
            }
        }

        /// <summary> A path as the user knows it: the user's folders are shown by their names. </summary>
        public static string GetDisplayPath(string sPath)
        {
            if (string.IsNullOrEmpty(sPath))
                return sPath;
            foreach (Environment.SpecialFolder eFolder in new[] { Environment.SpecialFolder.Desktop, Environment.SpecialFolder.Personal })
            {
                string sFolder = Environment.GetFolderPath(eFolder);
                if (!string.IsNullOrEmpty(sFolder) && sPath.StartsWith(sFolder, StringComparison.OrdinalIgnoreCase)
                    && (sPath.Length == sFolder.Length || sPath[sFolder.Length] == Path.DirectorySeparatorChar))
                    return Path.GetFileName(sFolder) + sPath.Substring(sFolder.Length);
            }
            return sPath;
        }

        /// <summary> The deepest folder that holds both paths; null when they share none. </summary>
        public static string GetCommonDir(string sDir1, string sDir2)
        {
            if (sDir1 == null)
                return sDir2;
            if (sDir2 == null)
                return sDir1;
            string[] ar1 = sDir1.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] ar2 = sDir2.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            int n = 0;
            while (n < ar1.Length && n < ar2.Length && string.Compare(ar1[n], ar2[n], true) == 0)
                n++;
            if (n == 0)
                return null;
            string sCommon = string.Join(Path.DirectorySeparatorChar.ToString(), ar1, 0, n);
            return sCommon.Length == 0 ? Path.DirectorySeparatorChar.ToString() : sCommon;
        }
    }
}
