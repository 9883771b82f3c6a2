/*
 * Connects the engine's COM connection-point events to .NET delegates. The provider holds the
 * engine's IConnectionPointContainer and finds the _TextToSpeechEvents connection point on the
 * first subscription. For each handler added, it creates a sink helper carrying that one delegate,
 * advises the sink, and keeps it with its cookie in a shared list. The engine calls the advised
 * sinks, and each sink forwards a call only when its own delegate for that event is set. Removing
 * a handler unadvises the first matching sink, and removing the last sink releases the connection
 * point so the next add starts over.
 */
namespace HTTSLib {
	using System;
	using System.Runtime.InteropServices;
	using System.Collections;
	using System.Runtime.InteropServices.ComTypes;
	using System.Runtime.CompilerServices;
	using System.Threading;

	/// <summary>
	/// FHidden keeps the sink out of type-library browsing, and ClassInterfaceType.None exposes it
	/// to COM only through _TextToSpeechEvents.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
	public sealed class _TextToSpeechEvents_SinkHelper : _TextToSpeechEvents {
		/// <summary>
		/// Each helper carries one delegate, set by the matching add method; the other six stay
		/// null.
		/// </summary>
		public _TextToSpeechEvents_ClickInEventHandler m_ClickInDelegate;
		public _TextToSpeechEvents_ClickOutEventHandler m_ClickOutDelegate;
		public _TextToSpeechEvents_AttribChangedEventHandler m_AttribChangedDelegate;
		public _TextToSpeechEvents_SpeakingStartedEventHandler m_SpeakingStartedDelegate;
		public _TextToSpeechEvents_SpeakingDoneEventHandler m_SpeakingDoneDelegate;
		public _TextToSpeechEvents_SpeakEventHandler m_SpeakDelegate;
		public _TextToSpeechEvents_VisualEventHandler m_VisualDelegate;

		/// <summary>
		/// Cookie returned by Advise; the remove methods pass it to Unadvise to detach exactly this
		/// sink.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// A connection point calls every event method on each advised sink, so each method checks
		/// its own delegate and does nothing on a sink created for another event.
		/// </summary>
		public void ClickIn(int x, int y) {
			if (m_ClickInDelegate != null)
				m_ClickInDelegate(x, y);
		}

		public void ClickOut(int x, int y) {
			if (m_ClickOutDelegate != null)
				m_ClickOutDelegate(x, y);
		}

		public void AttribChanged(int attribute) {
			if (m_AttribChangedDelegate != null)
				m_AttribChangedDelegate(attribute);
		}

		public void SpeakingStarted() {
			if (m_SpeakingStartedDelegate != null)
				m_SpeakingStartedDelegate();
		}

		public void SpeakingDone() {
			if (m_SpeakingDoneDelegate != null)
				m_SpeakingDoneDelegate();
		}

		public void Speak(string text, string source, int type) {
			if (m_SpeakDelegate != null)
				m_SpeakDelegate(text, source, type);
		}

		/// <summary>
		/// Forwards all eleven values unchanged and in the same order.
		/// </summary>
		public void Visual(short phoneme, short enginePhoneme, int hints, short mouthHeight, short mouthWidth, short mouthUpturn, short jawOpen, short teethUpperVisible, short teethLowerVisible, short tonguePosition, short lipTension) {
			if (m_VisualDelegate != null)
				m_VisualDelegate(phoneme, enginePhoneme, hints, mouthHeight, mouthWidth, mouthUpturn, jawOpen, teethUpperVisible, teethLowerVisible, tonguePosition, lipTension);
		}

		/// <summary>
		/// Internal, so only this assembly creates sinks; the fields start empty and an add method
		/// fills one delegate and the cookie after Advise.
		/// </summary>
		internal _TextToSpeechEvents_SinkHelper() {
			m_dwCookie = 0;
			m_ClickInDelegate = null;
			m_ClickOutDelegate = null;
			m_AttribChangedDelegate = null;
			m_SpeakingStartedDelegate = null;
			m_SpeakingDoneDelegate = null;
			m_SpeakDelegate = null;
			m_VisualDelegate = null;
		}
	}

	internal sealed partial class _TextToSpeechEvents_EventProvider : _TextToSpeechEvents_Event, IDisposable {
		/// <summary>
		/// Engine object cast to its container interface; it is kept so Init can look the
		/// connection point up again after a full release.
		/// </summary>
		IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds one sink per live subscription across all seven events; it is null before the
		/// first add and after the last remove.
		/// </summary>
		ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null means no connection is held; each add method tests it to decide whether to run
		/// Init.
		/// </summary>
		IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Init looks up the engine's connection point for the _TextToSpeechEvents interface. The sink
		/// list is created only here, so Init must run before any Add.
		/// </summary>
		void Init() {
			// The connection point is found by the event interface's GUID, passed by ref as
			// FindConnectionPoint requires.
			Guid tmpGuid = typeof(_TextToSpeechEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref tmpGuid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new ArrayList();
		}

		public void add_ClickIn(_TextToSpeechEvents_ClickInEventHandler handler) {
			// Locks the provider itself, so all adds and removes, for every event, take turns over
			// the shared list and connection point.
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				// Advise runs before the sink joins the list, so a failing Advise leaves no
				// cookie-less entry behind. An event fired before the delegate is assigned finds
				// it null and is dropped.
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_ClickInDelegate = handler;
				// Adding the same handler twice advises two sinks, so it runs twice per event
				// until it has been removed twice.
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Removes only the first sink whose ClickIn delegate equals handler; an unknown handler,
		/// or a provider with no sinks, leaves everything unchanged.
		/// </summary>
		public void remove_ClickIn(_TextToSpeechEvents_ClickInEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					// count is read before RemoveAt and covers sinks of every event type; the
					// break right after the removal keeps the shortened list from being indexed
					// past its end.
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						// Delegate Equals compares target and method, so a new delegate built from
						// the same object and method still matches.
						if (tempSinkHelper.m_ClickInDelegate != null && tempSinkHelper.m_ClickInDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							// Unadvise with the stored cookie stops the engine from calling this
							// sink.
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							// count <= 1 means the removed sink was the last of any kind. For
							// example, with one ClickIn sink and one Speak sink, removing ClickIn
							// sees count 2 and keeps the connection. Removing Speak then sees 1,
							// releases the point and nulls both fields, so the next add runs Init
							// again.
							if (count <= 1) {
								// ReleaseComObject drops the runtime wrapper's reference to the
								// connection point before the field is cleared.
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as add_ClickIn, storing the delegate in m_ClickOutDelegate; a ClickOut sink
		/// ignores ClickIn calls from the engine.
		/// </summary>
		public void add_ClickOut(_TextToSpeechEvents_ClickOutEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_ClickOutDelegate = handler;
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Matches only on m_ClickOutDelegate, so a ClickIn handler that equals this one is left
		/// attached.
		/// </summary>
		public void remove_ClickOut(_TextToSpeechEvents_ClickOutEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (tempSinkHelper.m_ClickOutDelegate != null && tempSinkHelper.m_ClickOutDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							if (count <= 1) {
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps, with the handler receiving the int attribute the engine sends.
		/// </summary>
		public void add_AttribChanged(_TextToSpeechEvents_AttribChangedEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_AttribChangedDelegate = handler;
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public void remove_AttribChanged(_TextToSpeechEvents_AttribChangedEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (tempSinkHelper.m_AttribChangedDelegate != null && tempSinkHelper.m_AttribChangedDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							if (count <= 1) {
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// SpeakingStarted and SpeakingDone sinks carry parameterless delegates; their add and
		/// remove methods follow the same steps.
		/// </summary>
		public void add_SpeakingStarted(_TextToSpeechEvents_SpeakingStartedEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_SpeakingStartedDelegate = handler;
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public void remove_SpeakingStarted(_TextToSpeechEvents_SpeakingStartedEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (tempSinkHelper.m_SpeakingStartedDelegate != null && tempSinkHelper.m_SpeakingStartedDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							if (count <= 1) {
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public void add_SpeakingDone(_TextToSpeechEvents_SpeakingDoneEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_SpeakingDoneDelegate = handler;
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public void remove_SpeakingDone(_TextToSpeechEvents_SpeakingDoneEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (tempSinkHelper.m_SpeakingDoneDelegate != null && tempSinkHelper.m_SpeakingDoneDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							if (count <= 1) {
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The Speak sink passes text, source and type through as the engine sends them;
		/// subscribing follows the same steps.
		/// </summary>
		public void add_Speak(_TextToSpeechEvents_SpeakEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_SpeakDelegate = handler;
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		public void remove_Speak(_TextToSpeechEvents_SpeakEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (tempSinkHelper.m_SpeakDelegate != null && tempSinkHelper.m_SpeakDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							if (count <= 1) {
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// A Visual sink forwards all eleven values per call; adding it follows the same steps and
		/// shares the same connection point.
		/// </summary>
		public void add_Visual(_TextToSpeechEvents_VisualEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint == null)
					Init();
				_TextToSpeechEvents_SinkHelper tempSinkHelper = new _TextToSpeechEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(tempSinkHelper, out cookie);
				tempSinkHelper.m_dwCookie = cookie;
				tempSinkHelper.m_VisualDelegate = handler;
				m_aEventSinkHelpers.Add(tempSinkHelper);
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Like the other removes, this stops at the first match, and releases the connection point
		/// only when this was the last sink of any kind.
		/// </summary>
		public void remove_Visual(_TextToSpeechEvents_VisualEventHandler handler) {
			Monitor.Enter(this);
			try {
				if (m_aEventSinkHelpers != null) {
					int count = m_aEventSinkHelpers.Count;
					for(int i = 0; i < count; i++) {
						_TextToSpeechEvents_SinkHelper tempSinkHelper = (_TextToSpeechEvents_SinkHelper)m_aEventSinkHelpers[i];
						if (tempSinkHelper.m_VisualDelegate != null && tempSinkHelper.m_VisualDelegate.Equals(handler)) {
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
							if (count <= 1) {
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Only stores the container and makes no connection until the first add. The cast fails at
		/// once if the object does not implement IConnectionPointContainer.
		/// </summary>
		public _TextToSpeechEvents_EventProvider(Object container) {
			m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}

		/// <summary>
		/// Dispose calls Finalize directly, then SuppressFinalize keeps the garbage collector from
		/// running it again later.
		/// </summary>
		public void Dispose() {
			Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
