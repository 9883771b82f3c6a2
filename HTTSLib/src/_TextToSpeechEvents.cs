/*
 * Declares the COM interop surface for a text-to-speech engine's outgoing events.
 * _TextToSpeechEvents is the dispatch interface the engine calls. Each delegate mirrors one of its
 * seven methods. _TextToSpeechEvents_Event exposes those methods as .NET events, and the
 * ComEventInterface attribute ties them to _TextToSpeechEvents_EventProvider, which subscribes to
 * the engine.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HTTSLib
{
	/// <summary>
	/// The delegates are hidden from COM. Each takes exactly the parameters of the same-named
	/// interface method, so a call can be forwarded to subscribers unchanged.
	/// </summary>
	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_ClickInEventHandler([In] int x, [In] int y);

	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_ClickOutEventHandler([In] int x, [In] int y);

	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_AttribChangedEventHandler(int attrib);

	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_SpeakingStartedEventHandler();

	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_SpeakingDoneEventHandler();

	/// <summary>
	/// Text and App arrive as COM BSTRs and are marshaled to managed strings.
	/// </summary>
	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_SpeakEventHandler([MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.BStr)] string App, int thetype);

	[ComVisible(false)]
	public delegate void _TextToSpeechEvents_VisualEventHandler(short Phoneme, short EnginePhoneme, int hints, short MouthHeight, short bMouthWidth, short bMouthUpturn, short bJawOpen, short TeethUpperVisible, short TeethLowerVisible, short TonguePosn, short LipTension);

	/// <summary>
	/// Because this is a pure IDispatch interface, the engine reaches each method through Invoke by
	/// its DispId. The DispId values must match the engine's type library, and declaration order
	/// plays no part.
	/// </summary>
	[Guid("2398E331-5C6E-11D1-8C65-0060081841DE")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface _TextToSpeechEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void ClickIn([In] int x, [In] int y);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void ClickOut([In] int x, [In] int y);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void AttribChanged(int attrib);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void SpeakingStarted();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void SpeakingDone();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void Speak([MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.BStr)] string App, int thetype);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void Visual(short Phoneme, short EnginePhoneme, int hints, short MouthHeight, short bMouthWidth, short bMouthUpturn, short bJawOpen, short TeethUpperVisible, short TeethLowerVisible, short TonguePosn, short LipTension);
	}

	/// <summary>
	/// The events of _TextToSpeechEvents as .NET events. The runtime finds the provider that
	/// connects them to the engine through ComEventInterface.
	/// </summary>
	[ComEventInterface(typeof(_TextToSpeechEvents), typeof(_TextToSpeechEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComVisible(false)]
	public interface _TextToSpeechEvents_Event
	{
		/// <summary>
		/// Each event uses the delegate whose signature matches the interface method of the same
		/// name.
		/// </summary>
		event _TextToSpeechEvents_ClickInEventHandler ClickIn;
		event _TextToSpeechEvents_ClickOutEventHandler ClickOut;
		event _TextToSpeechEvents_AttribChangedEventHandler AttribChanged;
		event _TextToSpeechEvents_SpeakingStartedEventHandler SpeakingStarted;
		event _TextToSpeechEvents_SpeakingDoneEventHandler SpeakingDone;
		event _TextToSpeechEvents_SpeakEventHandler Speak;
		event _TextToSpeechEvents_VisualEventHandler Visual;
	}
}
