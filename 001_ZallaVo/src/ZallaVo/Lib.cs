/*
 * Lib keeps the settings given to its constructor, a log, a string table, the sessions it creates,
 * and a case-insensitive map from domain to server version that is stored under the current user's
 * registry key. The constructor works in a fixed order: it sets the names, creates the log (which
 * Lang and the registry error paths use), loads strings, creates the session list, loads the map
 * and then sets TLS protocols for the whole process. CreateSession adds sessions, RemoveSession
 * drops one, and Done ends them all. Each change to the map rewrites the whole registry value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

using JaldaRel.IO;

namespace ZallaVo
{
public class Lib
{
	const string dbgMODULENAME = "Lib";
	#region Variables
	// внешние параметры
	internal const string COMPANY_SHORT_NAME = "braveBex";
	/// <summary>
	/// A blank or null product code falls back to MODULE_SHORT_NAME; this name also picks the log
	/// and the registry key path.
	/// </summary>
	internal readonly string	PRODUCT_SHORT_NAME;
	internal const string MODULE_SHORT_NAME = "ZallaVo";
	internal readonly string	PRODUCT_HTTP_USER_AGENT;
	internal readonly string	VCARD_PROGID;
	internal readonly string	SupEncFilename;
	// работа с системой
	private Log			m_log;
	internal Log			Log { get { return m_log; } }
	private	Lang			m_lang;
	internal Lang			Lang	{get { return m_lang; }}
	// данные (общие для всех сессий)
	private List<Session>		m_lstSessions;
	/// <summary>
	/// Keys are always stored lowercased. The map is created here so that RegLoad can clear it
	/// during construction.
	/// </summary>
	private	Dictionary<string, string>	m_mapEDomain2Server = new Dictionary<string, string>();
	#endregion

	#region Public: Lib (Конструктор), Done (Деструктор), CreateSession, RemoveSession
	///========================================================================
	/// Lib
	/// <summary>
	/// конструктор
	/// </summary>
	///========================================================================
	public Lib(string sProductCode, string sHttpUserAgent, string sProgID, string sSupEncFilename, string sLangFilename, bool bLog = true)
	{
		// сохранить переданные значения
		PRODUCT_SHORT_NAME = (!String.IsNullOrWhiteSpace(sProductCode) ? sProductCode : ZallaVo.Lib.MODULE_SHORT_NAME);
		PRODUCT_HTTP_USER_AGENT = sHttpUserAgent;
		VCARD_PROGID = sProgID;
		SupEncFilename = sSupEncFilename;

		// иницализировать лог
		m_log = new Log(Assembly.GetExecutingAssembly().Location, COMPANY_SHORT_NAME, PRODUCT_SHORT_NAME, MODULE_SHORT_NAME, (bLog ? Log.EMode.Config : Log.EMode.Empty), false, Log.ELogHeader.Auto);

		// загрузить таблицу строк
		m_lang = new Lang(m_log);
		// Lang was built with m_log, so the log must already exist here.
		m_lang.Init(sLangFilename, MODULE_SHORT_NAME);

		// описать переменные и константы
		m_lstSessions = new List<Session>();

		// загрузить сопоставления EDomain -> Server
		EDomain2Server_RegLoad();

		// настроить соединение для работы по TLS
		System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
	}

	///========================================================================
	/// Done
	/// <summary>
	/// деструктор
	/// </summary>
	///========================================================================
	public void Done()
	{
		// удалить все сессии
		if (m_lstSessions != null)
		{
			// Walking backwards keeps RemoveAt from shifting entries not yet visited. Each entry
			// leaves the list before its Done runs.
			for (int isz = m_lstSessions.Count-1; isz >= 0; --isz)
			{
				var session = m_lstSessions[isz];
				m_lstSessions.RemoveAt(isz);
				if (session != null)
					session.Done();
			}
			// With the list null, a later CreateSession fails on Add and returns null, and
			// RemoveSession returns at once.
			m_lstSessions = null;
		}
	}

	///========================================================================
	/// CreateSession
	/// <summary>
	/// создать сессию
	/// </summary>
	///========================================================================
	public Session CreateSession()
	{
		Session session = null;
		try
		{
			// Any exception from the Session constructor or from Add is logged, and the caller
			// gets null.
			session = new Session(this);
			m_lstSessions.Add(session);
			return session;
		}
		catch (Exception exp)
		{
			m_log.Error("Lib.CreateSession", exp);
			return null;
		}
	}

	///========================================================================
	/// RemoveSession
	/// <summary>
	/// удалить сессию
	/// </summary>
	///========================================================================
	internal void RemoveSession(Session session)
	{
		try
		{
			if (m_lstSessions == null || m_lstSessions.Count == 0)
				return;
			// удалить все совпадения указанной сессии без учета возможных ошибок в коллекции
			for (int isz = m_lstSessions.Count-1; isz >= 0; --isz)
			{
				// The backward loop removes every occurrence, so a session added twice is fully
				// dropped.
				if (m_lstSessions[isz] == session)
					m_lstSessions.RemoveAt(isz);
			}
		}
		catch (Exception exp)
		{
			m_log.Error("Lib.RemoveSession", exp);
		}
	}
	#endregion

	#region Public: Ось домена -> Версия сервера
	///========================================================================
	/// EDomain2Server
	/// <summary>
	/// Версия сервера по указанному домену
	/// </summary>
	///========================================================================
	internal string EDomain2Server(string sEDomain)
	{
		string sServer = null;
		// Lowercasing makes the lookup case-insensitive, so "Mail.Example" and "mail.example" hit
		// the same entry. TryGetValue leaves null when the domain is absent, and a null domain
		// throws.
		m_mapEDomain2Server.TryGetValue(sEDomain.ToLower(), out sServer);
		return sServer;
	}
	/// <summary>
	/// This replaces any earlier server for the domain and saves the whole map at once.
	/// </summary>
	internal void EDomain2Server_Set(string sEDomain, string sServer)
	{
		// задать сопоставление
		m_mapEDomain2Server[sEDomain.ToLower()] = sServer;
		// сохранить изменения в реестре
		EDomain2Server_RegSave();
	}

	///========================================================================
	/// EDomain2Server_RegLoad
	/// <summary>
	/// загрузить сопоставления
	/// </summary>
	///========================================================================
	private void EDomain2Server_RegLoad()
	{
		// The map is kept under HKCU\Software\<company>\<product> in one value named
		// "<module>.EDomain2Server".
		string sREGKEY = String.Format(@"Software\{0}\{1}", COMPANY_SHORT_NAME, PRODUCT_SHORT_NAME);
		string sREGPREFIX = String.Format(@"{0}.EDomain2Server", MODULE_SHORT_NAME);
		RegistryKey	regKey = null;
		try
		{
			// очистить карту сопоставлений
			m_mapEDomain2Server.Clear();
			// открыть ветку
			regKey = Registry.CurrentUser.OpenSubKey(sREGKEY);
			if (regKey != null)
			{
				// загрузить данные из реестра
				string[] sl = (string[])regKey.GetValue(sREGPREFIX);
				// The value holds domain and server strings in turn, and Length/2 drops an
				// unpaired last item: 5 strings give 2 pairs. Pairs with an empty part are
				// skipped, and a later duplicate domain overrides an earlier one.
				for (int ip = 0, isz = (sl == null ? 0 : sl.Length/2); ip < isz; ++ip)
				{
					string sEDomain = sl[ip*2];
					string sServer = sl[ip*2+1];
					if (String.IsNullOrEmpty(sEDomain) || String.IsNullOrEmpty(sServer))
						continue;
					m_mapEDomain2Server[sEDomain.ToLower()] = sServer;
				}
			}
		}
		catch (Exception exp)
		{
			// A value of another type fails the cast before the loop and is logged, which leaves
			// the map empty because it was cleared first.
			Log.Error("Lib.EDomain2Server_RegLoad", exp);
		}
		finally
		{
			if (regKey != null)
				regKey.Dispose();
		}
	}

	///========================================================================
	/// EDomain2Server_RegSave
	/// <summary>
	/// сохранить сопоставления 
	/// </summary>
	///========================================================================
	private void EDomain2Server_RegSave()
	{
		string sREGKEY = String.Format(@"Software\{0}\{1}", COMPANY_SHORT_NAME, PRODUCT_SHORT_NAME);
		string sREGPREFIX = String.Format(@"{0}.EDomain2Server", MODULE_SHORT_NAME);
		RegistryKey regKey = null;
		string[] sl = null;
		try
		{
			// подготовить массив пар сопоставлений
			regKey = Registry.CurrentUser.CreateSubKey(sREGKEY);
			// An empty map removes the value, and passing false means no error when it is already
			// absent.
			if (m_mapEDomain2Server.Count == 0)
			{
				// удалить значение для всех сопоставлений
				regKey.DeleteValue(sREGPREFIX, false);
			}
			else
			{
				int ip = 0;
				// Keys go at even indexes and values at odd ones, the layout RegLoad reads back.
				// For example, 3 entries give 6 strings.
				sl = new string[m_mapEDomain2Server.Count*2];
				foreach (var kvp in m_mapEDomain2Server)
				{
					sl[ip++] = kvp.Key;
					sl[ip++] = kvp.Value;
				}
				regKey.SetValue(sREGPREFIX, sl, RegistryValueKind.MultiString);
			}
		}
		catch (Exception exp)
		{
			Log.Error("Lib.EDomain2Server_RegSave", exp);
		}
		finally
		{
			// The key is closed even when writing fails.
			if (regKey != null)
				regKey.Dispose();
		}
	}
	#endregion
}
}
