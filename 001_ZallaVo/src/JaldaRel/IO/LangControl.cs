/*
 * Hidden WinForms control that holds localized strings as a list of "key = value" lines and
 * answers lookups by key. Assigning UnparsedTexts rebuilds the key map through
 * m_lstUnparsed_Parse, which strips surrounding quotes and expands backslash escapes with
 * sprintf2. The indexer reads that map, falling back to the key itself, and OnPaint draws the
 * whole map as an aligned listing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace JaldaRel.IO
{
  /// <summary>
  /// JaldaRel Lang Control with localized strings
  /// </summary>
  internal sealed class LangControl : Control
  {
    public LangControl()
    {
      // Runs before the fields are set, so it must not touch m_map or m_lstUnparsed.
      InitializeComponent();
      m_lstUnparsed = new List<string>();
      m_map = new Dictionary<string, string>();
      // Kept hidden; the control only carries the strings.
      Visible = false;
      Font = new Font("Courier New", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 204);
    }

    private void InitializeComponent()
    {
      SuspendLayout();
      ResumeLayout( false );
    }

    /// <summary>
    /// Lets the line list be edited in a property grid with the standard string collection editor.
    /// </summary>
    [Editor( "System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof ( System.Drawing.Design.UITypeEditor ) )]
    public List<string> UnparsedTexts
    {
      get
      {
        return m_lstUnparsed;
      }
      // Only assigning a whole list reparses; adding to the returned list in place leaves m_map
      // unchanged until the next assignment.
      set
      {
        m_lstUnparsed = value;
        m_lstUnparsed_Parse();
      }
    }
    private List<string> m_lstUnparsed;

    /// <summary>
    /// Builds a fresh map from the lines, e.g. the line Title = "Save\n" gives key "Title" and
    /// value "Save" + CRLF. Blank lines and lines without '=' are skipped, and a repeated key keeps
    /// its last value.
    /// </summary>
    private void m_lstUnparsed_Parse()
    {
      // The map is replaced first, so a failure part-way leaves only the entries read so far.
      m_map = new Dictionary<string, string>();
      m_chKeyMax = 0;
      try
      {
        foreach( var sUnparsed in m_lstUnparsed )
        {
          if( sUnparsed.Trim().Length > 0 )
          {
            // Splits at the first '=', so later '=' characters stay in the value.
            int    i       = sUnparsed.IndexOf( '=' );
            if( i < 0 ) continue;
            string sKey    = sUnparsed.Substring( 0, i ).Trim();
            string sLocVal = sUnparsed.Substring( i + 1 ).Trim();
            // Only a value both starting and ending with a quote loses them; a lone quote is kept.
            if( sLocVal.Length >= 2 &&
                sLocVal[0] == '"' &&
                sLocVal[sLocVal.Length - 1] == '"' )
            {
              sLocVal = sLocVal.Substring( 1, sLocVal.Length - 2 );
            }
            sLocVal = sprintf2( sLocVal );
            m_map[sKey] = sLocVal;

            // max key length
            if( sKey.Length > m_chKeyMax ) m_chKeyMax = sKey.Length;
          }
        }
        // White marks a complete parse; red in the catch marks one stopped by an exception, such
        // as a null line or a null list.
        BackColor = System.Drawing.Color.White;
      }
      catch( Exception e )
      {
        System.Diagnostics.Trace.WriteLine( "[ERR] in CLangControl.m_lstUnparsed_Parse : " + e.ToString() );
        BackColor = System.Drawing.Color.Red;
      }
    }
    Dictionary<string, string> m_map;
    /// <summary>
    /// Length of the longest key, used by OnPaint to pad keys into one column.
    /// </summary>
    int m_chKeyMax;
    /// <summary>
    /// Expands backslash escapes: \\ to \, \n to CRLF, \t to tab, \" to a quote. The letter check
    /// is case-insensitive, so \N also gives CRLF. Any other escape is traced and kept as written.
    /// </summary>
    private static string sprintf2( string strFormat )
    {
      string sProcess = strFormat;
      try
      {
        int iSlashBack = sProcess.IndexOf( '\\' );
        // A backslash that is the last character has nothing to pair with and is left as is.
        while( iSlashBack != -1 && iSlashBack + 1 < sProcess.Length )
        {
          char     ch = sProcess[iSlashBack + 1];
          string   sTarget;
          switch( char.ToLower( ch ) )
          {
            case '\\': sTarget = "\\"; break;
            case 'n': sTarget = "\r\n"; break;
            case 't': sTarget = "\t"; break;
            case '"': sTarget = "\""; break;
            default: System.Diagnostics.Trace.WriteLine( "ERROR: Invalid format specificator '\\" + ch.ToString() + "'", strFormat ); sTarget = "\\" + ch.ToString(); break;
          }
          sProcess = sProcess.Substring( 0, iSlashBack ) + sTarget + sProcess.Substring( iSlashBack + 2 );

          // Resumes after the inserted text, so the single backslash produced by \\ is not read
          // again as an escape.
          iSlashBack = sProcess.IndexOf( '\\', iSlashBack + sTarget.Length );
        }
      }
      catch( Exception e )
      {
        System.Diagnostics.Trace.WriteLine( "[ERR] in CLangControl.sprintf2 : " + e.ToString() );
      }
      return sProcess;
    }

    /// <summary>
    /// A missing key returns the key itself, e.g. this["Cancel"] gives "Cancel" when no such line
    /// exists.
    /// </summary>
    public string this[string key]
    {
      get
      {
        try
        {
          return m_map[key];
        }
        catch( System.Collections.Generic.KeyNotFoundException )
        {
          return key;
        }
      }
    }

    /// <summary>
    /// Returns the live map, which is replaced on every reparse.
    /// </summary>
    public Dictionary<string, string> GetDictionary()
    {
      return m_map;
    }

    protected override void OnPaint( PaintEventArgs e )
    {
      try
      {
        Rectangle rClientRectangle;
        // With no entries the control shows its Name instead.
        if( m_map.Count == 0 )
        {
          e.Graphics.DrawString( Name, Font, Brushes.Black, new PointF( 2.0F, 2.0F ) );
        }
        else
        {
          string   sMap = null;

          PointF ptText;
          // TextOffset shifts the text left and up in units of an "X": an offset of (2, 1) with an
          // X of 7 by 13 pixels starts at (2 - 14, 2 - 13) = (-12, -11).
          if( m_TextOffset.X == 0 &&
              m_TextOffset.Y == 0 )
          {
            ptText = new PointF( 2.0F, 2.0F );
          }
          else
          {
            SizeF szChar16 = e.Graphics.MeasureString( "X", Font );
            ptText = new PointF( 2f - szChar16.Width * m_TextOffset.X, 2f - szChar16.Height * m_TextOffset.Y );
          }

          foreach( var key in m_map.Keys )
          {
            string sMapEntry = key;
            // Pads keys to m_chKeyMax so every " = " lines up in the fixed-width font.
            if( key.Length < m_chKeyMax ) sMapEntry = key.PadRight( m_chKeyMax, ' ' );
            sMapEntry = sMapEntry + " = \"" + m_map[key] + "\"";

            if( sMap == null )
            {
              sMap = sMapEntry;
            }
            else
            {
              sMap = sMap + "\n" + sMapEntry;
            }
          }
          e.Graphics.DrawString( sMap, Font, Brushes.Black, ptText );
        }
        rClientRectangle = ClientRectangle;
        // Inset by one pixel so the border fits inside the client area.
        rClientRectangle.Inflate( -1, -1 );
        e.Graphics.DrawRectangle( Pens.Black, rClientRectangle );
      }
      catch( Exception ex )
      {
        System.Diagnostics.Trace.WriteLine( "[ERR] in CLangControl.OnPaint : " + ex.ToString() );
      }
    }

    /// <summary>
    /// Text offset/clipping in characters, counted in the graphic size of character "X" in "Font" property.
    /// </summary>
    public System.Drawing.Point TextOffset
    {
      get
      {
        return m_TextOffset;
      }
      set
      {
        m_TextOffset = value;
        Invalidate();
      }
    }
    private System.Drawing.Point m_TextOffset = new System.Drawing.Point( 0, 0 );
  }
}
