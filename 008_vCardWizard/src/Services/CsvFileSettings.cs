/*
 * Holds the settings for reading one CSV file: its path, CSV type, codepage, header handling,
 * first data row, separators and quote character. The copy constructor duplicates another settings
 * object field by field.
 */
using System;

namespace vCardWizard.Services
{
	public class CsvFileSettings
	{
		/// <summary>
		/// Gives the file name with its extension but without the directory. Returns null when
		/// Filename is null or empty, or when FileInfo throws on the path.
		/// </summary>
		public string NameExt {
			get {
				try {
					if (!String.IsNullOrEmpty(Filename)) 
						return new System.IO.FileInfo(Filename).Name;
				} catch { }
				return null;
			}
		}

		public CsvFileSettings(string Filename = null) { this.Filename = Filename; }
		public CsvFileSettings(CsvFileSettings other) {
			Filename = other.Filename;
			eCsvType = other.eCsvType;
			HasCustomHeaders = other.HasCustomHeaders;
			Codepage = other.Codepage;
			OutlookLID = other.OutlookLID;
			HeaderRow = other.HeaderRow;
			HeaderRow_Force = other.HeaderRow_Force;
			FirstRow = other.FirstRow;
			Separators = other.Separators;
			Quote = other.Quote;
			PlainCsv = other.PlainCsv;
		}

		public string Filename;
		public CardConverter4Team.ECsvType eCsvType;
		public bool HasCustomHeaders;
		public int Codepage;
		public string OutlookLID;
		public bool HeaderRow = true;
		public bool HeaderRow_Force;
		public int FirstRow;
		public string Separators = ",";
		public char Quote = '\"';
		public bool PlainCsv;
	}
}
