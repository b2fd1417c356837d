using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

namespace JaldaRel.IO
{
	public class Log : System.IDisposable
	{
		private const string dbgMODULENAME = "Log";

		#region variable definitions
		public enum EType
		{
			Info		= 0x01,
			Warn		= 0x02,
			Err		= 0x03
		}

		[Flags]
		public enum EMode
		{
			None = 0,
			FileLog = 0x01,
			FileErr = 0x02,
			Debug = 0x04,
			Default = FileLog | FileErr | Debug,
			Config = Default, // log as the configured level says
			Empty = None, // no logging
		}

		public enum ELevel
		{
			None = 0,
			Min = 1,	// default level
			Average = 2,
			Full = 3,

			Default = Min,
		}

		public enum ELogHeader
		{
			None = 0,
			Auto = 1, // when new log is created
			Force = 2, // at the Log object construction
		}

		public static bool IsDebug
		{
#if DEBUG
			get { return true; }
#else // RELEASE
			get { return false; }
#endif
		}

		public static Log CreateDummyLog()
		{
			return new JaldaRel.IO.Log( null, "braveBex", "Default", "Default", IsDebug ? JaldaRel.IO.Log.EMode.Debug : JaldaRel.IO.Log.EMode.None, false, JaldaRel.IO.Log.ELogHeader.None )
			{
				Level = JaldaRel.IO.Log.ELevel.Full,
			};
		}

		// thread ID that was executed in main thread
		public int MainThreadID { get { return m_nMainThreadID; } }
		private int m_nMainThreadID = -1;

		private ELevel m_nLevel = (ELevel)( -1 );
		private EMode m_nMode = EMode.Default;
		private ELogHeader m_eLogHeader = ELogHeader.Auto;
		private Object m_oLockLog;

		protected String m_sAssemblyLocation;
		protected String m_sCompanyShortName;
		protected String m_sProductShortName;
		protected String m_sModuleName;
		protected Boolean m_bMainProductLog;
		protected String m_sVersion;
		protected String m_sDir;
		protected StreamWriter m_fLog; // main log file
		private Boolean m_bLogHeaderWriten;
		protected StreamWriter m_fErr; // error log file

		protected Dictionary<int, List<int>> m_mapTiming;
		#endregion // variable definitions

		#region public methods and properties
		/// <summary>
		/// Creates the log writing to the files in the application data folder.
		/// </summary>
		/// <param name="sAssemblyLocation">assembly file to read the version from; if null or empty, no version is read</param>
		/// <param name="sCompanyShortName">company short name, part of the log directory and the registry path</param>
		/// <param name="sProductShortName">product short name, part of the log directory and the registry path</param>
		/// <param name="sModuleName">if null, the module is determined from sAssemblyLocation by Path.GetFileNameWithoutExtension(sAssemblyLocation)</param>
		/// <param name="pnMode">logging mode, EMode.Default if null</param>
		/// <param name="bMainProductLog">log of the main product, uses the product version and the common log level</param>
		/// <param name="eLogHeader">when the log header is written</param>
		public Log( string sAssemblyLocation, string sCompanyShortName, string sProductShortName, string sModuleName = null, EMode? pnMode = null, bool bMainProductLog = false, ELogHeader eLogHeader = ELogHeader.Auto )
		{
			m_nMainThreadID = Thread.CurrentThread.ManagedThreadId;
			m_oLockLog = new object();

			m_sAssemblyLocation = sAssemblyLocation;
			m_sCompanyShortName = sCompanyShortName;
			m_sProductShortName = sProductShortName;
			m_sModuleName = !string.IsNullOrEmpty( sModuleName ) ? sModuleName
								: !string.IsNullOrEmpty( sAssemblyLocation ) ? Path.GetFileNameWithoutExtension( sAssemblyLocation )
								: "Default";

			FileVersionInfo versionInfo = !string.IsNullOrEmpty( m_sAssemblyLocation ) ? FileVersionInfo.GetVersionInfo( m_sAssemblyLocation ) : null;
			ProductVersion = versionInfo == null ? "1.00.0000" : Version2JaldarelVersion( versionInfo.ProductVersion );
			FileVersion = versionInfo == null ? "1.00.0000" : versionInfo.FileVersion;

			m_sVersion = bMainProductLog ? ProductVersion : FileVersion;
			m_nMode = !pnMode.HasValue ? EMode.Default : pnMode.Value;
			m_mapTiming = new Dictionary<int, List<int>>();
			m_bMainProductLog = bMainProductLog;

			if( bMainProductLog )
			{
				m_sVersion = Version2JaldarelVersion( m_sVersion );
			}

			m_sCompanyShortName = sCompanyShortName;
			m_sProductShortName = sProductShortName;

			// initialize the level from the registry
			Level_Reload();

			m_eLogHeader = eLogHeader;
			if( ( int ) m_eLogHeader == ( int ) ELogHeader.Force )
			{
				LogHeader();
			}
		}

		public string ProductVersion { get; private set; }
		public string FileVersion { get; private set; }

		public string CompanyShortName
		{
			get { return m_sCompanyShortName; }
		}
		public string ProductShortName
		{
			get { return m_sProductShortName; }
		}


		public virtual EMode Mode
		{
			get { return m_nMode; }
			set
			{
				lock( m_oLockLog )
				{
					if( m_nMode == value ) return; // no change

					// check logging to the file closing not required anymore
					if( ( ( m_nMode & EMode.FileLog ) == EMode.FileLog ) &&
						( ( value & EMode.FileLog ) != EMode.FileLog ) &&
						( m_fLog != null ) )
					{
						m_fLog.Close();
						m_fLog = null;
					}
					// check logging to the file err closing not required anymore
					if( ( ( m_nMode & EMode.FileErr ) == EMode.FileErr ) &&
						( ( value & EMode.FileErr ) != EMode.FileErr ) &&
						( m_fErr != null ) )
					{
						m_fErr.Close();
						m_fErr = null;
					}

					m_nMode = value;
				}
			}
		}

		/// <summary>
		/// Reload level settings again.
		/// </summary>
		public ELevel Level_Reload()
		{
			m_nLevel = (ELevel)( -1 );
			return Level;
		}

		/// <summary>
		/// Level settings. Usefull to avoid very verbouse log mode when no needed.
		/// </summary>
		public virtual ELevel Level
		{
			get
			{
				if( ( int ) m_nLevel < 0 )
				{
					// was not initialized
					int nLevel = -1;

					// 1. read local constant current for the product, if available
					nLevel = m_bMainProductLog ? -1 : RegReadDWORD( Registry.CurrentUser, ProductRegPath, "LogLevel." + m_sModuleName, -1 );
					nLevel = nLevel != -1 ? nLevel : RegReadDWORD( Registry.CurrentUser, ProductRegPath, "LogLevel", -1 );
					nLevel = nLevel != -1 ? nLevel : RegReadDWORD( Registry.LocalMachine, ProductRegPath, "LogLevel", -1 );

					m_nLevel = nLevel == -1 ? ELevel.Default : ( ELevel ) nLevel; // min as default
				}
				return m_nLevel;
			}
			set
			{
				m_nLevel = value;
				// store local user setting
				RegWriteDWORD( Registry.CurrentUser, ProductRegPath, m_bMainProductLog ? "LogLevel" : "LogLevel." + m_sModuleName, ( int ) m_nLevel );
			}
		}

		public String FilenameErr
		{
			get { return Path.Combine( Directory, m_sModuleName + ".err" ); }
		}
		public String FilenameLog
		{
			get { return Path.Combine( Directory, m_sModuleName + ".log" ); }
		}

		public String Directory
		{
			get
			{
				if( !string.IsNullOrEmpty( m_sDir ) ) return m_sDir; /* cache for better performance */
				try
				{
					string sSpecialDir = Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData );
					if( sSpecialDir != null && sSpecialDir.Length > 0 )
					{
						m_sDir = Path.Combine( Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ), m_sCompanyShortName + @"\" + m_sProductShortName );

						System.IO.Directory.CreateDirectory( m_sDir );
					}
				}
				catch( Exception /*e*/ )
				{
				}
				// fallback - use the exe file location
				if( string.IsNullOrEmpty( m_sDir ) )
				{
					m_sDir = Path.GetDirectoryName( Application.ExecutablePath );
					return m_sDir;
				}

				return m_sDir;
			}
		}

		#endregion // public methods and properties

		#region protected methods and properties

		protected string ProductRegPath { get { return string.Format( @"Software\{0}\{1}", m_sCompanyShortName, m_sProductShortName ); } }

		protected static int RegReadDWORD( RegistryKey rkRoot, string path, string name, int dwDefVal )
		{
			try
			{
				return ( int ) RegReadValue( rkRoot, path, name, dwDefVal );
			}
			catch( Exception /*e*/ )
			{
				return dwDefVal;
			}
		}
		protected static object RegReadValue( RegistryKey rkRoot, string path, string name, object defVal )
		{
			RegistryKey key = null;
			try
			{
				key = rkRoot.OpenSubKey( path );
				return key == null ? defVal : key.GetValue( name, defVal );
			}
			catch( Exception /*e*/ )
			{
				return defVal;
			}
			finally
			{
				if( key != null ) key.Dispose();
			}
		}
		protected static bool RegWriteDWORD( RegistryKey rkRoot, string path, string name, int value )
		{
			try
			{
				RegWriteValue( rkRoot, path, name, value, RegistryValueKind.DWord );
				return true;
			}
			catch( Exception /*e*/ )
			{
				return false;
			}
		}
		protected static bool RegWriteValue( RegistryKey rkRoot, string path, string name, object value, RegistryValueKind valueKind )
		{
			RegistryKey key = null;
			try
			{
				key = rkRoot.CreateSubKey( path );
				key.SetValue( name, value, valueKind );
				return true;
			}
			catch( Exception )
			{
				return false;
			}
			finally
			{
				if( key != null ) key.Dispose();
			}
		}

		#region public methods and properties specialized with a type

		/// <summary>
		/// Info logging, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Info( String sFrom, String sDesc )
		{
			log( sFrom, EType.Info, ELevel.Average, null, sDesc, null );
		}

		/// <summary>
		/// Info logging with verbouse level 1, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Info1( String sFrom, String sDesc )
		{
			log( sFrom, EType.Info, ELevel.Min, null, sDesc, null );
		}

		/// <summary>
		/// Info logging with verbouse level 2, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Info2( String sFrom, String sDesc )
		{
			log( sFrom, EType.Info, ELevel.Average, null, sDesc, null );
		}

		/// <summary>
		/// Info logging with verbouse level 3, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Info3( String sFrom, String sDesc )
		{
			log( sFrom, EType.Info, ELevel.Full, null, sDesc, null );
		}

		/// <summary>
		/// Info logging with the formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void InfoFormat( String sFrom, String sFormat, params Object[] args )
		{
			log( sFrom, EType.Info, ELevel.Average, null, sFormat, args );
		}

		/// <summary>
		/// Info with the level 1 logging with the formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void InfoFormat1( String sFrom, String sFormat, params Object[] args )
		{
			log( sFrom, EType.Info, ELevel.Min, null, sFormat, args );
		}

		/// <summary>
		/// Info with the level 2 logging with the formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void InfoFormat2( String sFrom, String sFormat, params Object[] args )
		{
			log( sFrom, EType.Info, ELevel.Average, null, sFormat, args );
		}

		/// <summary>
		/// Info with the level 3 logging with the formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void InfoFormat3( String sFrom, String sFormat, params Object[] args )
		{
			log( sFrom, EType.Info, ELevel.Full, null, sFormat, args );
		}

		/// <summary>
		/// Warning logging, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Warning( String sFrom, String sDesc )
		{
			log( sFrom, EType.Warn, ELevel.Min, null, sDesc, null );
		}

		/// <summary>
		/// Warning logging with the error number, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		/// <param name="lNum">description error number</param>
		public void Warning( String sFrom, String sDesc, int lNum )
		{
			log( sFrom, EType.Warn, ELevel.Min, lNum, sDesc, null );
		}

		/// <summary>
		/// Warning logging with the error number verbose level 2, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Warning2( String sFrom, String sDesc )
		{
			log( sFrom, EType.Warn, ELevel.Average, null, sDesc, null );
		}

		/// <summary>
		/// Warning logging with the error number verbose level 3, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Warning3( String sFrom, String sDesc )
		{
			log( sFrom, EType.Warn, ELevel.Full, null, sDesc, null );
		}

		/// <summary>
		/// Warning logging with the formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void WarningFormat( String sFrom, String sFormat, params Object[] args )
		{
			log( sFrom, EType.Warn, ELevel.Min, null, sFormat, args );
		}

		/// <summary>
		/// Error logging, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="e">exception</param>
		public void Error( String sFrom, System.Exception e )
		{
			log( sFrom, EType.Err, ELevel.Min, null, e.ToString(), null );
		}

		/// <summary>
		/// Error logging with the additional description, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="e">exception</param>
		/// <param name="sAddDesc">additional description</param>
		public void Error( String sFrom, System.Exception e, string sAddDesc )
		{
			log( sFrom, EType.Err, ELevel.Min, null, "{0}\n\t{1}", e.ToString(), sAddDesc );
		}

		/// <summary>
		/// Error logging, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">description</param>
		public void Error( String sFrom, String sDesc )
		{
			log( sFrom, EType.Err, ELevel.Min, null, sDesc, null );
		}

		/// <summary>
		/// Error logging with the error number, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="lNum">description error number</param>
		/// <param name="sDesc">description</param>
		public void Error( String sFrom, int lNum, String sDesc )
		{
			log( sFrom, EType.Err, ELevel.Min, lNum, sDesc, null );
		}

		/// <summary>
		/// Error logging with the error number with the verbose level 2, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="lNum">description error number</param>
		/// <param name="sDesc">description</param>
		public void Error2( String sFrom, int lNum, String sDesc )
		{
			log( sFrom, EType.Err, ELevel.Average, lNum, sDesc, null );
		}

		/// <summary>
		/// Error logging with the error number with the verbose level 3, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="lNum">description error number</param>
		/// <param name="sDesc">description</param>
		public void Error3( String sFrom, int lNum, String sDesc )
		{
			log( sFrom, EType.Err, ELevel.Full, lNum, sDesc, null );
		}

		/// <summary>
		/// Error logging with the error number with additional description, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="lNum">description error number</param>
		/// <param name="sDesc">description</param>
		/// <param name="sAddDesc">additional description</param>
		public void Error( String sFrom, int lNum, String sDesc, String sAddDesc )
		{
			log( sFrom, EType.Err, ELevel.Min, lNum, "{0}\n\t{1}", sDesc, sAddDesc );
		}

		/// <summary>
		/// Error logging with the error number with the formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="lNum">description error number</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void ErrorFormat( String sFrom, int lNum, String sFormat, params Object[] args )
		{
			log( sFrom, EType.Err, ELevel.Min, lNum, sFormat, args );
		}

		/// <summary>
		/// Assert with the error logging, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="bAssert">boolean expression</param>
		/// <param name="sFrom">module name</param>
		/// <param name="sDesc">assert description</param>
		public void Assert( bool bAssert, String sFrom, String sDesc )
		{
			if( !bAssert ) Error( sFrom, 0, "ASSERT FAILED - " + sDesc );
		}

		/// <summary>
		/// Assert with the error logging and description formatting, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		/// <param name="bAssert">boolean expression</param>
		/// <param name="sFrom">module name</param>
		/// <param name="sFormat">description in the format Format(sFormat).</param>
		/// <param name="args">desctiption format attributes.</param>
		public void AssertFormat( bool bAssert, String sFrom, String sFormat, params Object[] args )
		{
			if( !bAssert ) Assert( bAssert, sFrom, String.Format( sFormat, args ) );
		}

		/// <summary>
		/// Timing start for this thread.
		/// </summary>
		public void TimingStart()
		{
			lock( m_mapTiming )
			{
				int nThreadId = Thread.CurrentThread.ManagedThreadId;
				List<int> lstTiming = null;
				if( !m_mapTiming.TryGetValue( nThreadId, out lstTiming ) )
				{
					lstTiming = new List<int>();
					m_mapTiming[nThreadId] = lstTiming;
				}
				lstTiming.Insert( 0, Environment.TickCount );
			}
		}
		/// <summary>
		/// Timing end for this thread simple, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		public int TimingEnd( String sFrom, string sTimingName )
		{
			return TimingEndEx( sFrom, EType.Info, ELevel.Average, sTimingName );
		}
		/// <summary>
		/// Timing end for this thread with the verbose level 1, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		public int TimingEnd1( String sFrom, string sTimingName )
		{
			return TimingEndEx( sFrom, EType.Info, ELevel.Min, sTimingName );
		}
		/// <summary>
		/// Timing end for this thread with the verbose level 2, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		public int TimingEnd2( String sFrom, string sTimingName )
		{
			return TimingEndEx( sFrom, EType.Info, ELevel.Average, sTimingName );
		}
		/// <summary>
		/// Timing end for this thread with the verbose level 3, funcion interface is based on Log.EType, Log.ELevel
		/// </summary>
		public int TimingEnd3( String sFrom, string sTimingName )
		{
			return TimingEndEx( sFrom, EType.Info, ELevel.Full, sTimingName );
		}

		#endregion // public methods and properties specialized with a type

		protected int TimingEndEx( String sFrom, EType nType, ELevel nLevel, string sTimingName )
		{
			int nEnd = Environment.TickCount;
			int nStart = 0;
			int nTiming = 0;

			lock( m_mapTiming )
			{
				int nThreadId = Thread.CurrentThread.ManagedThreadId;
				List<int> lstTiming = null;
				m_mapTiming.TryGetValue( nThreadId, out lstTiming );
				if( lstTiming == null || lstTiming.Count == 0 )
				{
					Assert( false, "Log.TimingEndEx", "lstTiming != null && lstTiming.Count > 0" );
					nStart = nEnd;
				}
				else
				{
					nStart = lstTiming[0];
					lstTiming.RemoveAt( 0 );
				}
			}

			nTiming = nEnd - nStart;
			log( sFrom, nType, nLevel, null, "Timing{0} = {1} ms", string.IsNullOrEmpty( sTimingName ) ? string.Empty : "(" + sTimingName + ")", nTiming );
			return nTiming;
		}
		#endregion // public methods and properties

		#region protected methods and properties
		protected virtual bool log2Debug()
		{
			return ( m_nMode & EMode.Debug ) == EMode.Debug && IsDebug;
		}
		protected virtual bool log2Log()
		{
			return ( m_nMode & EMode.FileLog ) == EMode.FileLog;
		}
		protected virtual bool log2Err()
		{
			return ( m_nMode & EMode.FileErr ) == EMode.FileErr;
		}

		/// <summary>
		/// Info|warn|error logging to the file for error and log specific for it's logging level setting
		/// </summary>
		/// <param name="sFrom">module name</param>
		/// <param name="nType">Log.EType.Info|Warn|Err</param>
		/// <param name="nLevel">verbose level</param>
		/// <param name="pnErrNo">error value</param>
		/// <param name="sDescFormat">description</param>
		/// <param name="args">description format args</param>
		protected virtual void log( String sFrom, EType nType, ELevel nLevel, int? pnErrNo, String sDescFormat, params Object[] args )
		{
			lock( m_oLockLog )
			{
				if( nLevel > Level ) return;
				if( !log2Debug() && !log2Log() && !log2Err() )
					return;

				try
				{
					string sThreadIdHeader = new Func<string>( () =>
					{
						int ThreadId = Thread.CurrentThread.ManagedThreadId;
						return ThreadId == m_nMainThreadID ? "" : string.Format( "TID[{0}] ", ThreadId.ToString( "00" ) );
					} )();

					String sDesc = sDescFormat == null ? "" :
						args == null ? sDescFormat : String.Format( sDescFormat, args );
					string sDateTimeNow = DateTime.Now.ToString( @"MM\/dd\/yy HH:mm:ss.fff" );

					string sErrorType;
					string sErrorTypeNum = string.Empty;
					switch( nType )
					{
						case EType.Info: sErrorType = "Inf"; break;
						case EType.Warn: sErrorType = "War"; break;
						case EType.Err: sErrorType = "Err"; break;
						default: sErrorType = "???"; break;
					}
					if( pnErrNo != null )
					{
						int nErrNo = ( int ) pnErrNo;
						sErrorTypeNum = nErrNo < -255 || nErrNo > 511 ? string.Format( "[0x{0}]", nErrNo.ToString( "x" ) ) : string.Format( "[{0}]", nErrNo.ToString() );
					}
					string sDesc_ = string.Format( @"{4}{0}{1} in {2}: {3}", sErrorType, sErrorTypeNum, sFrom, sDesc, sThreadIdHeader );

					if( log2Debug() )
					{
						System.Diagnostics.Debug.WriteLine( sDesc_ );
					}

					// logging to the file
					if( log2Log() )
					{
						string s = string.Format( "{0} {1}", sDateTimeNow, sDesc_ );
						if( m_fLog == null ) m_fLog = OpenOrCreateLog( FilenameLog );
						if( m_fLog != null )
						{
							if( !m_bLogHeaderWriten ) LogHeader( false );
							m_fLog.Write( s + "\r\n" );
							m_fLog.Flush();
						}
					}

					// logging to the err
					if( log2Err() )
					{
						if( nType == EType.Err || nType == EType.Warn )
						{
							String sBuf = string.Format( "{0} {1} {2}", m_sVersion, sDateTimeNow, sDesc_ );

							if( m_fErr == null ) m_fErr = OpenOrCreateLog( FilenameErr );
							if( m_fErr != null )
							{
								m_fErr.WriteLine( sBuf );
								m_fErr.Flush();
							}
						}
					}
				}
				catch( Exception /*e*/ )
				{
				}
			}
		}

		protected virtual void LogHeader( bool bCloseFilesTemporary = true )
		{
			// only in case the file logging is on
			if( log2Log() &&
				!m_bLogHeaderWriten &&
				( int ) m_eLogHeader != ( int ) ELogHeader.None )
			{
				if( m_fLog == null )
					m_fLog = OpenOrCreateLog( FilenameLog );

				if( m_fLog != null )
				{
					m_bLogHeaderWriten = true;
					m_fLog.Write( string.Format( "{0}-----------------------------------------------\r\nstart log: {1} {2}\r\n-----------------------------------------------\r\n", m_fLog.BaseStream.Position > 0 ? "\r\n" : "", m_sModuleName, m_sVersion ) );
					m_fLog.Flush();
					if( bCloseFilesTemporary )
						CloseFilesTemporary();
				}
			}
		}
		public virtual void LogEnd()
		{
			// only in case the file logging is on
			if( log2Log() )
			{
				if( m_fLog == null )
					m_fLog = OpenOrCreateLog( FilenameLog );

				if( m_fLog != null )
				{
					// log the end at least
					m_fLog.Write( string.Format( ":end log\r\n", new object[0] ) );
					m_fLog.Flush();
				}
			}
		}

		private StreamWriter OpenOrCreateLog( String sFilename )
		{
			try
			{
				return new StreamWriter( sFilename, true, Encoding.UTF8 );
			}
			catch( Exception /*e*/ )
			{
				return null;
			}
		}

		/// <summary>
		/// closed the opened free logging files
		/// </summary>
		protected void CloseFilesTemporary()
		{
			// log
			if( m_fLog != null )
			{
				m_fLog.Close();
				m_fLog = null;
			}
			// err
			if( m_fErr != null )
			{
				m_fErr.Close();
				m_fErr = null;
			}
		}

		public void Dispose()
		{
			CloseFilesTemporary(); // only temporary, can be reopened in logging
		}
		#endregion // protected methods and properties

		#region private methods and properties
		// converts the version 0.0.0.0 to the public format 0.00.0000
		private static string Version2JaldarelVersion( string sVersion )
		{
			string[] sSplitted = sVersion.Split( '.' );
			int nSize = sSplitted == null ? 0 : sSplitted.GetLength( 0 );
			int nPart1 = 0, nPart2 = 0, nPart3 = 0, nPart4 = 0;
			if( nSize > 0 )
				int.TryParse( sSplitted[0], out nPart1 );
			if( nSize > 1 )
				int.TryParse( sSplitted[1], out nPart2 );
			if( nSize > 2 )
				int.TryParse( sSplitted[2], out nPart3 );
			if( nSize > 3 )
				int.TryParse( sSplitted[3], out nPart4 );

			if( nPart3 == 0 && nPart4 != 0 ) nPart3 = nPart4;
			if( nPart3 > 9999 ) nPart3 = 9999;
			return String.Format( "{0}.{1:00}.{2:0000}", nPart1, nPart2, nPart3 );
		}

		#endregion // private methods and properties
	}
}
