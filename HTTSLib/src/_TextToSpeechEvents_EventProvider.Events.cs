namespace HTTSLib {
	using System.Runtime.InteropServices;
	using System.Threading;

	internal sealed partial class _TextToSpeechEvents_EventProvider {
		/// <summary>
		/// Each event of _TextToSpeechEvents_Event is added and removed through the provider's own
		/// add_X and remove_X methods, whose names a public event X would take.
		/// </summary>
		event _TextToSpeechEvents_ClickInEventHandler _TextToSpeechEvents_Event.ClickIn {
			add { add_ClickIn(value); }
			remove { remove_ClickIn(value); }
		}

		event _TextToSpeechEvents_ClickOutEventHandler _TextToSpeechEvents_Event.ClickOut {
			add { add_ClickOut(value); }
			remove { remove_ClickOut(value); }
		}

		event _TextToSpeechEvents_AttribChangedEventHandler _TextToSpeechEvents_Event.AttribChanged {
			add { add_AttribChanged(value); }
			remove { remove_AttribChanged(value); }
		}

		event _TextToSpeechEvents_SpeakingStartedEventHandler _TextToSpeechEvents_Event.SpeakingStarted {
			add { add_SpeakingStarted(value); }
			remove { remove_SpeakingStarted(value); }
		}

		event _TextToSpeechEvents_SpeakingDoneEventHandler _TextToSpeechEvents_Event.SpeakingDone {
			add { add_SpeakingDone(value); }
			remove { remove_SpeakingDone(value); }
		}

		event _TextToSpeechEvents_SpeakEventHandler _TextToSpeechEvents_Event.Speak {
			add { add_Speak(value); }
			remove { remove_Speak(value); }
		}

		event _TextToSpeechEvents_VisualEventHandler _TextToSpeechEvents_Event.Visual {
			add { add_Visual(value); }
			remove { remove_Visual(value); }
		}

		/// <summary>
		/// Unadvises every sink still advised and releases the connection point.
		/// </summary>
		public void Finalize() {
			Monitor.Enter(this);
			try {
				if (m_ConnectionPoint != null) {
					foreach (_TextToSpeechEvents_SinkHelper tempSinkHelper in m_aEventSinkHelpers)
						m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
					Marshal.ReleaseComObject(m_ConnectionPoint);
				}
			}
			finally {
				Monitor.Exit(this);
			}
		}
	}
}
