/*
 * Hosts a character canvas and a SAPI voice so that spoken text moves the character's mouth.
 * SpeakText puts text into a synchronized queue. A background thread started by StartSpeakThread
 * waits until the canvas reports it can speak, then takes each item and speaks it asynchronously.
 * Viseme events from the voice set the canvas mouth image, and the end-of-stream event clears the
 * speaking flag. Resize and debug events from the canvas are passed on to this control's own
 * subscribers, and the canvas's interrupt request wakes the speaking thread early.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using SpeechLib;

using IxlerexCharacterStudioLibrary;

namespace JalriRex
{
	public class IxlerexCharacterControl : System.Windows.Forms.UserControl
	{
		private IxlerexCharacterCanvas canvas;
		private System.ComponentModel.Container components = null;

		// Callback function to be called in order to resize main window when canvas size is updated
		public delegate void ClientResizeNeeded(int width, int height);
		/// <summary>
		/// Holds the subscribers of OnClientResizeNeeded and stays null until one is added, which
		/// is why Canvas_OnClientResizeNeeded checks it before calling.
		/// </summary>
		ClientResizeNeeded m_callback = null ;
		
		public event ClientResizeNeeded OnClientResizeNeeded
		{
			add{m_callback += value;}
			remove{m_callback -= value;}
		}
	
		/// <summary>
		/// Returns null while no character is loaded on the canvas, so callers must check before
		/// use.
		/// </summary>
		public AnimationList AnimationList
		{
			get {
				AnimationList a = null;
				if (canvas.CharacterCurrent!=null){
					a = canvas.CharacterCurrent.Animations;
				}
				return a;
			}
		}

		public Rectangle CharacterBounds
		{
			get {
				return canvas.CharacterBounds;
			}
		}

		public bool AllowUnsupportedFilesInCanvas
		{
			get {
				return canvas.AllowUnsupportedFilesInCanvas;
			}
			set {
				canvas.AllowUnsupportedFilesInCanvas = value;
			}
		}
		
		
		/// <summary>
		/// Makes the canvas, with animation on, and the voice, and joins their events to the
		/// handlers below.
		/// </summary>
		public IxlerexCharacterControl()
		{
			InitializeComponent();
			canvas = new IxlerexCharacterCanvas(true);
			canvas.OnClientResizeNeeded += new IxlerexCharacterCanvas.ClientResizeNeeded(Canvas_OnClientResizeNeeded);
			canvas.OnDebugInfoSend += new IxlerexCharacterCanvas.DebugInfoSend(Canvas_OnDebugInfoSend);
			canvas.OnInterruptSpeakThreadRequest += new IxlerexCharacterCanvas.InterruptSpeakThreadRequest(canvas_OnInterruptSpeakThreadRequest);
			canvas.OnUnsupportedFileExtension += new IxlerexCharacterCanvas.UnsupportedFileExtension(canvas_OnUnsupportedFileExtension);
			this.Controls.Add(canvas);

			// The voice is created after the canvas because its Viseme and EndStream handlers
			// write to the canvas.
			voice = new SpVoice();
			voice.Viseme += new _ISpeechVoiceEvents_VisemeEventHandler(voice_Viseme);
			voice.EndStream += new _ISpeechVoiceEvents_EndStreamEventHandler(voice_EndStream);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// IxlerexAgentControl
			// 
			this.Name = "IxlerexAgentControl";

		}
		#endregion

		

		/// <summary>
		/// The wrapper makes each single call atomic, but Count followed by Dequeue is not. The
		/// speaking thread therefore repeats the check under SyncRoot, because StopAll can clear
		/// the queue from another thread.
		/// </summary>
		Queue speakQueue = Queue.Synchronized(new Queue());		
		Thread speakThread;
		
		void interruptSpeakThread()
		{
			// There is nothing to interrupt until StartSpeakThread has run.
			if(this.speakThread != null)
				this.speakThread.Interrupt();
		}

		public void StartSpeakThread()
		{			
			// Each call starts a new thread and replaces the stored reference, and
			// interruptSpeakThread only reaches the latest one.
			this.speakThread = new Thread(new ThreadStart(speakThreadLoop));			
			// A background thread does not keep the process alive, which matters because
			// speakThreadLoop never returns.
			speakThread.IsBackground = true;
			this.speakThread.Start();
		}

		public void PlayAnimation(string stAnimationName)
		{
			canvas.ResetIdleTimer();
			canvas.PlayAnimation(stAnimationName);
		}

		public void LoadFaceXML(String stFullXmlFilePath)
		{
			canvas.LoadFaceXML(stFullXmlFilePath);
		}
		
		public void SetVisemeImage(int visemeId)
		{
			this.canvas.SetVisemeImage(visemeId);
		}

		public void SetVisemeImage(string stVisemeGroupName, int visemeId)
		{
			this.canvas.SetVisemeGroup(stVisemeGroupName);
			this.canvas.SetVisemeImage(visemeId);
		}

		

		private void Canvas_OnClientResizeNeeded(int width, int height)
		{
			if ( m_callback != null )
			{
				m_callback(width, height);
			}

		}

		public ISpeechObjectTokens GetVoices()
		{
			// With empty required and optional attribute filters, SAPI returns every installed
			// voice. Their order matches the index used by SetSpeechObjectToken(int).
			return voice.GetVoices("","");
		}

		//////////////////////////////////////////////////////////////////////
		// SpeakThread, TTS functionality goes here
		//////////////////////////////////////////////////////////////////////
		
		SpVoice voice;

		/// <summary>
		/// Polls the queue every 100 ms forever. An interrupt cuts the sleep short, so new text can
		/// start without waiting out the full interval.
		/// </summary>
		private void speakThreadLoop()
		{
			while(true)
			{				
				while(speakQueue.Count > 0)
				{
					// The thread waits before each item, not once per batch, so the canvas's
					// speech check runs again between sentences.
					sleepWhileAnimatingNonSpeechFrames();					
					canvas.ResetIdleTimer();
					// StopAll may have emptied the queue while this thread waited.
					object textToSpeak = null;
					lock(speakQueue.SyncRoot)
					{
						if(speakQueue.Count > 0)
							textToSpeak = speakQueue.Dequeue();
					}
					if(textToSpeak != null)
						textToSpeech(textToSpeak.ToString());
				}
				try
				{
					Thread.Sleep(100);
				}
				catch(System.Threading.ThreadInterruptedException)
				{
				}
			}
		}

		/// <summary>
		/// Blocks the speaking thread in 100 ms steps until canvas.CanSpeak is true. Interrupts are
		/// swallowed, so an interrupt only triggers an earlier re-check.
		/// </summary>
		void sleepWhileAnimatingNonSpeechFrames()
		{
			while(canvas.CanSpeak == false)
			{
				try
				{
					Thread.Sleep(100);
				}
				catch(System.Threading.ThreadInterruptedException)
				{
				}
			}
		}

		

		void textToSpeech(string stTextToSpeak)
		{
			try
			{				
				// The speaking flag is set before Speak so that the canvas counts as speaking even
				// before the first viseme event arrives.
				canvas.SetSpeaking(true);
				try
				{
					// The async flag makes Speak return at once. Mouth movement then comes from
					// voice_Viseme, and the end of speech is marked by voice_EndStream.
					this.voice.Speak(stTextToSpeak, SpeechVoiceSpeakFlags.SVSFlagsAsync);
				}
				catch (Exception err)
				{
					MessageBox.Show( err.ToString() );
				}
			}
			catch(Exception err)
			{
				MessageBox.Show("Speak error:\r\n" + err.ToString(), "SimpleTTS", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void SetSpeechObjectToken(int iVoice)
		{
			ISpeechObjectTokens tokens = this.voice.GetVoices("","");
			// SAPI token indices start at zero. An index outside the range throws here, before the
			// guarded assignment below is reached.
			SetSpeechObjectToken(tokens.Item(iVoice));			
		}

		/// <summary>
		/// The parameter shadows the field, so this.voice is the SpVoice and voice is the token
		/// being assigned.
		/// </summary>
		public void SetSpeechObjectToken(SpeechLib.SpObjectToken voice)
		{
			if(this.voice != null)
			{
				try
				{
					this.voice.Voice = voice;
				}
				catch (Exception e)
				{
					System.Windows.Forms.MessageBox.Show("SetSpeechObjectToken Error: " + e.ToString());
				}
			}
		}

		

		public void StopAll()
		{
			// The queue is emptied first so the speaking thread has nothing left to pick up.
			// Speaking an empty string with the purge flag then drops the voice's current and
			// pending speech.
			this.speakQueue.Clear();
			this.voice.Speak("", SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
			// Waits at most 1 ms for the voice and does not block until speech has fully stopped.
			this.voice.WaitUntilDone(1);
		}



		public bool IsSpeaking()
		{
			return this.canvas.IsSpeaking();
		}

		public void SpeakText(string stTextToSpeak)
		{			
			speakQueue.Enqueue(stTextToSpeak);			
		}



		//////////////////////////////////////////////////////////////////////
		// TTS Event Handlers
		//////////////////////////////////////////////////////////////////////
		
		private void voice_Viseme(int StreamNumber, object StreamPosition, int Duration, SpeechLib.SpeechVisemeType NextVisemeId, SpeechLib.SpeechVisemeFeature Feature, SpeechLib.SpeechVisemeType CurrentVisemeId)
		{			
			// SpeechVisemeType names end in the viseme number after the last underscore. For
			// example, SVP_7 becomes "7" and then 7.
			string stVisemeName = CurrentVisemeId.ToString();
			int visemeId = 0;
			// The speaking flag is set again on every viseme, so speech that began outside
			// textToSpeech still marks the canvas as speaking.
			canvas.SetSpeaking(true);			
			try
			{
				int lastTagIndex = stVisemeName.LastIndexOf("_");
				string number = stVisemeName.Substring(lastTagIndex + 1);
				visemeId = Int32.Parse(number);				
			}
			catch{}
			SetVisemeImage(visemeId);
		}
		private void voice_Phoneme(int StreamNumber, object StreamPosition, int Duration, short NextPhoneId, SpeechLib.SpeechVisemeFeature Feature, short CurrentPhoneId)
		{			
		}

		private void voice_Bookmark(int StreamNumber, object StreamPosition, string Bookmark, int BookmarkId)
		{			
		}
		private void voice_EndStream(int StreamNumber, object StreamPosition)
		{			
			// Clears the flag set in textToSpeech and voice_Viseme once the voice finishes a
			// stream, including a stream cut short by StopAll's purge.
			canvas.SetSpeaking(false);
		}

		
		public delegate void DebugInfoSend(string stDebug);
		/// <summary>
		/// Stays null until a subscriber is added, and sendDebugInfo skips the call in that case.
		/// </summary>
		DebugInfoSend m_debugInfoSend = null;
		
		public event DebugInfoSend OnDebugInfoSend
		{
			add{m_debugInfoSend += value;}
			remove{m_debugInfoSend -= value;}
		}
		
		/// <summary>
		/// Debug text from the canvas reaches this control's subscribers through sendDebugInfo.
		/// </summary>
		private void Canvas_OnDebugInfoSend(string stDebug)
		{
			sendDebugInfo(stDebug);
		}

		private void sendDebugInfo(string stDebug)
		{
			if ( m_debugInfoSend != null )
			{
				m_debugInfoSend(stDebug);
			}
		}
		

		private void canvas_OnInterruptSpeakThreadRequest()
		{
			// Lets the canvas wake the speaking thread from either of its 100 ms sleeps.
			interruptSpeakThread();
		}

		private void canvas_OnUnsupportedFileExtension(string stFileName)
		{
			// Shows a warning that names the files the canvas reported. The canvas decides when to
			// raise this event.
			MessageBox.Show(
				"One or more unsupported file extensions were found, this character may be an online-only character if it contains .swf files.\r\nThe unsupported file(s) were: " 
				+ stFileName, 
				"Unsupported File Type", 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Warning
				);
		}
	}
}
