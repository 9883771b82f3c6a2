// Stand-in for SpeechLib, the COM interop of a Windows speech engine, which can't run here: a voice
// that "speaks" a text on a thread of its own by raising one Viseme event per letter, then, for a text
// spoken to its end, one more for the silence after it (SVP_0), then EndStream.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SpeechLib
{
	[Flags]
	public enum SpeechVoiceSpeakFlags
	{
		SVSFDefault = 0,
		SVSFlagsAsync = 1,
		SVSFPurgeBeforeSpeak = 2
	}

	public enum SpeechVisemeType
	{
		SVP_0, SVP_1, SVP_2, SVP_3, SVP_4, SVP_5, SVP_6, SVP_7, SVP_8, SVP_9, SVP_10,
		SVP_11, SVP_12, SVP_13, SVP_14, SVP_15, SVP_16, SVP_17, SVP_18, SVP_19, SVP_20, SVP_21
	}

	public enum SpeechVisemeFeature
	{
		SVF_None = 0
	}

	public delegate void _ISpeechVoiceEvents_VisemeEventHandler(int StreamNumber, object StreamPosition, int Duration, SpeechVisemeType NextVisemeId, SpeechVisemeFeature Feature, SpeechVisemeType CurrentVisemeId);

	public delegate void _ISpeechVoiceEvents_EndStreamEventHandler(int StreamNumber, object StreamPosition);

	public class SpObjectToken
	{
		private string description;

		internal SpObjectToken(string description)
		{
			this.description = description;
		}

		public string GetDescription(int Locale)
		{
			return description;
		}
	}

	public interface ISpeechObjectTokens
	{
		int Count { get; }
		SpObjectToken Item(int Index);
	}

	class SpObjectTokens : List<SpObjectToken>, ISpeechObjectTokens
	{
		public SpObjectToken Item(int Index)
		{
			return this[Index];
		}
	}

	public class SpVoice
	{
		/// <summary>
		/// How long each letter takes to say, in milliseconds.
		/// </summary>
		const int letterDuration = 60;
		static SpObjectTokens voices = new SpObjectTokens { new SpObjectToken("Stand-in Voice 1"), new SpObjectToken("Stand-in Voice 2") };

		public event _ISpeechVoiceEvents_VisemeEventHandler Viseme;
		public event _ISpeechVoiceEvents_EndStreamEventHandler EndStream;
		public SpObjectToken Voice = voices[0];

		private Queue<string> texts = new Queue<string>();
		private int lastStream;
		private int doneStream;
		/// <summary>
		/// Streams numbered below this are cut short by a purge.
		/// </summary>
		private volatile int purgedBelow;

		public ISpeechObjectTokens GetVoices(string RequiredAttributes, string OptionalAttributes)
		{
			return voices;
		}

		/// <summary>
		/// Queues the text as a new stream and returns its number; without SVSFlagsAsync it
		/// returns once the stream has ended.
		/// </summary>
		public int Speak(string Text, SpeechVoiceSpeakFlags Flags)
		{
			int stream;
			lock (texts)
			{
				stream = ++lastStream;
				if ((Flags & SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak) != 0)
					purgedBelow = stream;
				texts.Enqueue(Text);
				if (texts.Count == 1)
				{
					Thread thread = new Thread(new ThreadStart(speakLoop));
					thread.IsBackground = true;
					thread.Start();
				}
			}
			if ((Flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) == 0)
				WaitUntilDone(Timeout.Infinite);
			return stream;
		}

		/// <summary>
		/// Waits at most msTimeout milliseconds for every stream to end, and says whether they did.
		/// </summary>
		public bool WaitUntilDone(int msTimeout)
		{
			DateTime end = DateTime.Now.AddMilliseconds(msTimeout);
			lock (texts)
			{
				while (texts.Count > 0)
				{
					TimeSpan left = end - DateTime.Now;
					if (msTimeout != Timeout.Infinite && left <= TimeSpan.Zero)
						return false;
					Monitor.Wait(texts, msTimeout == Timeout.Infinite ? Timeout.Infinite : (int)left.TotalMilliseconds + 1);
				}
			}
			return true;
		}

		/// <summary>
		/// A letter's viseme comes from its place in the alphabet; anything else is silence, 0.
		/// </summary>
		static SpeechVisemeType visemeOf(string text, int index)
		{
			if (index >= text.Length || !char.IsLetter(text[index]))
				return SpeechVisemeType.SVP_0;
			return (SpeechVisemeType)(1 + (char.ToLower(text[index]) - 'a') % 21);
		}

		/// <summary>
		/// Speaks the queued streams in order, until none is left. A stream that isn't empty and
		/// isn't purged ends with the silence after its last sound, viseme 0.
		/// </summary>
		private void speakLoop()
		{
			while (true)
			{
				string text;
				int stream;
				lock (texts)
				{
					text = texts.Peek();
					stream = doneStream + 1;
				}
				for (int i = 0; i < text.Length && stream >= purgedBelow; i++)
				{
					if (Viseme != null)
						Viseme(stream, i, letterDuration, visemeOf(text, i + 1), SpeechVisemeFeature.SVF_None, visemeOf(text, i));
					Thread.Sleep(letterDuration);
				}
				if (text.Length > 0 && stream >= purgedBelow && Viseme != null)
					Viseme(stream, text.Length, letterDuration, SpeechVisemeType.SVP_0, SpeechVisemeFeature.SVF_None, SpeechVisemeType.SVP_0);
				if (EndStream != null)
					EndStream(stream, text.Length);
				lock (texts)
				{
					texts.Dequeue();
					doneStream = stream;
					Monitor.PulseAll(texts);
					if (texts.Count == 0)
						return;
				}
			}
		}
	}
}
