using System;

namespace JaldaRel.IO
{
  /// <summary>
  /// Options from the configuration file
  /// </summary>
  internal class Options
  {
    public String LangID { get; set; }
    public String LangFilename { get; set; } // default language to use

    public Options()
    {
    }
  }
}
