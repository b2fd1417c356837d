/*
 * Connects managed OnTest handlers to the COM object's ISessionEvents connection point. The
 * provider treats the source object as a connection point container and looks up the connection
 * point when the first handler is added. Each added handler then gets its own sink helper, which
 * is advised separately and kept in a list together with its cookie. When the component raises
 * OnTest on a sink, that sink calls its stored delegate. Removing a handler unadvises the first
 * sink holding an equal delegate and releases the connection point once the last sink is gone;
 * both accessors lock on the provider instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
namespace CardDav4Team
{
	/// <summary>Sink helper is a callback implementation of ISessionEvents.</summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class ISessionEvents_SinkHelper : ISessionEvents
	{
		/// <summary>
		/// Set by the provider only after Advise returns; while it is still null, OnTest skips the
		/// call.
		/// </summary>
		public ISessionEvents_OnTestEventHandler m_OnTestDelegate;

		/// <summary>
		/// Cookie returned by Advise for this sink; remove passes it to Unadvise so that exactly
		/// this sink is disconnected.
		/// </summary>
		public int m_dwCookie;

		public void OnTest()
		{
			if (m_OnTestDelegate != null)
			{
				m_OnTestDelegate();
			}
		}

		internal ISessionEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnTestDelegate = null;
		}
	}
	/// <summary>Event provider implements the default members of ISessionEvents_Event, which allows you to hook up (advise) and disconnect (unadvise) event handlers on an ISessionEvents.</summary>
	internal sealed partial class ISessionEvents_EventProvider : ISessionEvents_Event, IDisposable
	{
		/// <summary>
		/// Assigned in the constructor; the cast there throws InvalidCastException if the source
		/// object lacks IConnectionPointContainer.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// One sink per added handler, in the order they were added; Init creates it and the last
		/// removal sets it back to null.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;

		/// <summary>Looks up the connection point for ISessionEvents and prepares the list of sink helpers.</summary>
		private void Init()
		{
			checked
			{
				IConnectionPoint connectionPoint = null;
				Guid riid = new Guid(new byte[16]
				{
					31,
					121,
					224,
					41,
					112,
					209,
					247,
					76,
					148,
					25,
					108,
					109,
					95,
					158,
					69,
					172
				});
				// A failed lookup throws, so m_ConnectionPoint stays null and the next add runs
				// Init again.
				m_ConnectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
				m_ConnectionPoint = (IConnectionPoint)connectionPoint;
				m_aEventSinkHelpers = new System.Collections.ArrayList();
			}
		}

		public event ISessionEvents_OnTestEventHandler OnTest
		{
			add
			{
				checked
				{
					Monitor.Enter(this);
					try
					{
						// The connection point is fetched lazily, both on the first add and on the
						// first add after the last removal released it.
						if (m_ConnectionPoint == null)
						{
							Init();
						}
						ISessionEvents_SinkHelper sinkHelper = new ISessionEvents_SinkHelper();
						int pdwCookie = 0;
						// Advise comes before the delegate is stored, so an event arriving in
						// between meets the null check in OnTest and is dropped.
						m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
						sinkHelper.m_dwCookie = pdwCookie;
						sinkHelper.m_OnTestDelegate = value;
						// Adding the same delegate twice makes two sinks, so a single remove drops
						// only one of them.
						m_aEventSinkHelpers.Add(sinkHelper);
					}
					finally
					{
						Monitor.Exit(this);
					}
				}
			}
			remove
			{
				checked
				{
					Monitor.Enter(this);
					try
					{
						// Removing when nothing was added, or after the last handler was removed,
						// does nothing.
						if (m_aEventSinkHelpers != null)
						{
							int count = m_aEventSinkHelpers.Count;
							int index = 0;
							if (0 < count)
							{
								do
								{
									ISessionEvents_SinkHelper sinkHelper = (ISessionEvents_SinkHelper)m_aEventSinkHelpers[index];
									// Matches by delegate equality, not by reference; a handler
									// that was never added matches nothing and leaves everything
									// unchanged.
									if (sinkHelper.m_OnTestDelegate != null && sinkHelper.m_OnTestDelegate.Equals(value))
									{
										m_aEventSinkHelpers.RemoveAt(index);
										m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
										// count was read before RemoveAt, so a value of 1 means
										// the sink just removed was the last one.
										if (count <= 1)
										{
											// After this release the next add has to look the
											// connection point up again through Init.
											Marshal.ReleaseComObject(m_ConnectionPoint);
											m_ConnectionPoint = null;
											m_aEventSinkHelpers = null;
										}
										break;
									}
									index = unchecked(index + 1);
								}
								while (index < count);
							}
						}
					}
					finally
					{
						Monitor.Exit(this);
					}
				}
			}
		}

		/// <summary>Initializes a new instance of ISessionEvents_EventProvider.</summary>
		/// <param name="objectWithSource">The COM object that has events from which you want to receive callbacks.</param>
		public ISessionEvents_EventProvider(object objectWithSource)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer)objectWithSource;
		}

		/// <summary>Frees ISessionEvents_EventProvider resources (connection point container and connection point).</summary>
		public void Dispose()
		{
			this.Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
namespace CardDav4Team
{
	internal sealed partial class ISessionEvents_EventProvider
	{
		/// <summary>Disconnects every sink and releases the connection point; Dispose calls it.</summary>
		private void Finalize()
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint != null)
				{
					foreach (ISessionEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
						m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}
	}
}
