using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("vCardWizard.Tests")]
