/*
 * Sets up the shared Globals services on startup and closes the log on exit. The log is created
 * first because the options, language and later error paths use it. Then come the licensing, card
 * conversion, encoding, locale and EWS helpers, and one drawn badge per wizard service. Finally
 * the wizard opens in the mode parsed from the command line and the executable name, with the
 * arguments that name existing files.
 */
using System.Windows;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;
using vCardWizard;

namespace vCardWizardApp
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The company and product names are passed to Log and OptionsEx; the product name also
        /// names the licensing, converter and EWS instances.
        /// </summary>
        private const string COMPANY_SHORT_NAME = "braveBex";
        private const string PRODUCT_SHORT_NAME = "vCardWizard";
        private const string LANG_MAIN_SECTION = "vCardWizard";

        /// <summary> Sets up Globals, then opens the window of the startup mode the command line names, with the files it names. </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string sExe = Assembly.GetExecutingAssembly().Location;
            Globals.MainThreadID = Thread.CurrentThread.ManagedThreadId;
            // Created before anything else, because OptionsEx and LangEx are given this log.
            Globals.Log = new Log(sExe, COMPANY_SHORT_NAME, PRODUCT_SHORT_NAME, null, null, true);
            Globals.Options = new OptionsEx(sExe, COMPANY_SHORT_NAME, PRODUCT_SHORT_NAME, Globals.Log);
            Globals.Lang = new LangEx(Globals.Log);
            // A missing language file is only logged, and startup continues.
            if (!Globals.Lang.InitEx(Path.GetDirectoryName(sExe), LANG_MAIN_SECTION, Globals.Options))
                Globals.Log.Error("App.OnStartup", 0, "no language file");

            Globals.Lib4Team = new CLib4Team(PRODUCT_SHORT_NAME);
            // A second licensing instance under the product name with "ProPlus" appended,
            // "vCardWizardProPlus".
            Globals.Lib4TeamProPlus = new CLib4Team(PRODUCT_SHORT_NAME + "ProPlus");
            Globals.CardConverter = new CardConverter4Team.CardConverter();
            Globals.CardConverter.InitEx(PRODUCT_SHORT_NAME, Type.Missing, null, true, PRODUCT_SHORT_NAME + ".CardConverter4Team");
            Globals.CardEncodings = new CardEncodings();
            Globals.CsvEncodings = new CsvEncodings();
            Globals.CsvLocales = new CCsvOutlookLocales(CCsvOutlookLocales.ENGINE_LOCALES);
            Globals.LibEws = new ZallaVo.Lib(PRODUCT_SHORT_NAME, PRODUCT_SHORT_NAME, null, null, Path.Combine(Path.GetDirectoryName(sExe), "ZallaVo.lng"));
            foreach (EWizardService eService in Enum.GetValues(typeof(EWizardService)))
                Globals.WizardService2Image[eService] = ServiceImage(eService);

            // Only arguments that are existing file paths are passed as files; with arguments "/x"
            // and "a.vcf", where a.vcf exists, only "a.vcf" is passed on.
            Globals.ShowWizard(Globals.ParseStartupMode(e.Args, Path.GetFileNameWithoutExtension(sExe)), Array.FindAll(e.Args, File.Exists));
        }

        /// <summary> A round badge with the service's first letter. </summary>
        private static ImageSource ServiceImage(EWizardService eService)
        {
            // The first character of the enum name, upper-cased, in white 20-unit Segoe UI.
            var text = new FormattedText(eService.ToString().Substring(0, 1).ToUpperInvariant(), System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 20, Brushes.White);
            var group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromRgb(0x2B, 0x6C, 0xB0)), null, new EllipseGeometry(new Point(16, 16), 16, 16)));
            // The text is centred on the circle's centre (16, 16) by moving it back half of its
            // measured width and height.
            group.Children.Add(new GeometryDrawing(Brushes.White, null, text.BuildGeometry(new Point(16 - text.Width / 2, 16 - text.Height / 2))));
            var image = new DrawingImage(group);
            // Freezing makes the drawing immutable, so one instance can be shared by every place
            // that shows this service.
            image.Freeze();
            return image;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null check covers an exit before OnStartup got as far as creating the log.
            if (Globals.Log != null)
                Globals.Log.LogEnd();
            base.OnExit(e);
        }
    }
}
