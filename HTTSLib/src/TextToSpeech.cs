/*
 * Declares the COM interop types for a text-to-speech engine object. ITextToSpeech is a dual
 * interface with Speak, playback controls, four dialog methods, index-taking queries that return
 * strings or ints, and Select and Find. TextToSpeech joins that interface with the event
 * interface. TextToSpeechClass is the creatable class that binds to the engine. Every method is
 * extern with InternalCall, so no managed code runs here: each call goes through the runtime to
 * the COM object, with strings marshalled as BSTRs. Events declared on the class are subscribed
 * through _TextToSpeechEvents_Event.
 */
namespace HTTSLib {
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// FDual exposes both dispatch and vtable binding. Late-bound callers use the DispId numbers,
	/// while early-bound calls use slots that follow declaration order, so reordering or inserting
	/// members here would send calls to the wrong engine method.
	/// </summary>
	[ComImport, Guid("2398E32E-5C6E-11D1-8C65-0060081841DE"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface ITextToSpeech {
		/// <summary>
		/// Text is marked In, so it is copied into a BSTR for the call and nothing is copied back.
		/// </summary>
		[DispId(2)]
		void Speak([MarshalAs(UnmanagedType.BStr), In] string Text);

		[DispId(3)]
		void StopSpeaking();

		[DispId(4)]
		void FastForward();

		[DispId(5)]
		void Pause();

		[DispId(6)]
		void Resume();

		[DispId(7)]
		void Rewind();

		/// <summary>
		/// The four dialog methods share one signature, hWnd as a 32-bit int plus a BSTR title, and
		/// differ only in their DispIds, 13 to 16.
		/// </summary>
		[DispId(13)]
		void AboutDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);

		[DispId(14)]
		void GeneralDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);

		[DispId(15)]
		void LexiconDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);

		[DispId(16)]
		void TranslateDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);

		/// <summary>
		/// The queries from here to dialect each take an int index and return one value, either a
		/// BSTR or an int. Their DispIds run without a gap from 0x13 to 0x1F.
		/// </summary>
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x13)]
		string ModeName(int index);

		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x14)]
		string MfgName(int index);

		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x15)]
		string ProductName(int index);

		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x16)]
		string ModeID(int index);

		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x17)]
		string Speaker(int index);

		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x18)]
		string Style(int index);

		[DispId(0x19)]
		int Gender(int index);

		[DispId(0x1a)]
		int Age(int index);

		[DispId(0x1b)]
		int Features(int index);

		[DispId(0x1c)]
		int Interfaces(int index);

		[DispId(0x1d)]
		int EngineFeatures(int index);

		/// <summary>
		/// 30 is written in decimal but equals 0x1E, so the run from 0x1D to 0x1F stays unbroken.
		/// </summary>
		[DispId(30)]
		int LanguageID(int index);

		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x1f)]
		string dialect(int index);

		/// <summary>
		/// Select and Find sit at 0x3D and 0x41, outside the query run; Find sends its argument as
		/// a BSTR and returns an int.
		/// </summary>
		[DispId(0x3d)]
		void Select(int index);

		[DispId(0x41)]
		int Find([MarshalAs(UnmanagedType.BStr), In] string RankList);
	}

	/// <summary>
	/// The coclass interface: the default interface and the events together, created as
	/// TextToSpeechClass.
	/// </summary>
	[ComImport, Guid("2398E32E-5C6E-11D1-8C65-0060081841DE"), CoClass(typeof(TextToSpeechClass))]
	public interface TextToSpeech : ITextToSpeech, _TextToSpeechEvents_Event {
	}

	/// <summary>
	/// ComSourceInterfaces names _TextToSpeechEvents as the event source, and the double null ends
	/// the name list. ClassInterfaceType.None stops the runtime from generating a class interface,
	/// so the object is reached through the listed interfaces, and FCanCreate marks the class as
	/// creatable. Its Guid differs from the interface's because it names the class.
	/// </summary>
	[ComImport, ComSourceInterfaces("HTTSLib._TextToSpeechEvents\0\0"), Guid("2398E32F-5C6E-11D1-8C65-0060081841DE"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class TextToSpeechClass : ITextToSpeech, TextToSpeech, _TextToSpeechEvents_Event {
		[MethodImpl(MethodImplOptions.InternalCall)]
		// The event Speak takes the name, so the method Speak is reached through ITextToSpeech.
		[DispId(2)]
		extern void ITextToSpeech.Speak([MarshalAs(UnmanagedType.BStr), In] string Text);
		/// <summary>
		/// Each extern InternalCall method has no managed body; the runtime forwards the call, with
		/// its DispId and marshalling, to the wrapped COM object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void StopSpeaking();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void FastForward();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		public virtual extern void Pause();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		public virtual extern void Resume();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		public virtual extern void Rewind();
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		public virtual extern void AboutDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		public virtual extern void GeneralDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(15)]
		public virtual extern void LexiconDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(16)]
		public virtual extern void TranslateDlg(int hWnd, [MarshalAs(UnmanagedType.BStr), In] string title);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x13)]
		public virtual extern string ModeName(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x14)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string MfgName(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x15)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string ProductName(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x16)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string ModeID(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x17)]
		public virtual extern string Speaker(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x18)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string Style(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x19)]
		public virtual extern int Gender(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x1a)]
		public virtual extern int Age(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x1b)]
		public virtual extern int Features(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x1c)]
		public virtual extern int Interfaces(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x1d)]
		public virtual extern int EngineFeatures(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(30)]
		public virtual extern int LanguageID(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x1f)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string dialect(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x3d)]
		public virtual extern void Select(int index);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x41)]
		public virtual extern int Find([MarshalAs(UnmanagedType.BStr), In] string RankList);
		/// <summary>
		/// These extern events have no managed bodies; handlers attach through
		/// _TextToSpeechEvents_Event, which the class implements.
		/// </summary>
		public virtual extern event _TextToSpeechEvents_ClickInEventHandler ClickIn;
		public virtual extern event _TextToSpeechEvents_ClickOutEventHandler ClickOut;
		public virtual extern event _TextToSpeechEvents_AttribChangedEventHandler AttribChanged;
		public virtual extern event _TextToSpeechEvents_SpeakingStartedEventHandler SpeakingStarted;
		public virtual extern event _TextToSpeechEvents_SpeakingDoneEventHandler SpeakingDone;
		/// <summary>
		/// On this class the name Speak belongs to this event, so tts.Speak += h subscribes a
		/// handler rather than calling the method.
		/// </summary>
		public virtual extern event _TextToSpeechEvents_SpeakEventHandler Speak;
		public virtual extern event _TextToSpeechEvents_VisualEventHandler Visual;
	}
}
