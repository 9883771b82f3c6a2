// Stand-in for the event side of the text-to-speech engine, a Windows COM server that can't run
// here: one connection point for _TextToSpeechEvents that advises sinks by cookie, and a Speak
// that raises SpeakingStarted, one Visual per letter and SpeakingDone on every sink advised.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace HTTSLib
{
	public class TextToSpeechEngine : IConnectionPointContainer, IConnectionPoint
	{
		private Dictionary<int, _TextToSpeechEvents> sinks = new Dictionary<int, _TextToSpeechEvents>();
		private int lastCookie;

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			ppCP = riid == typeof(_TextToSpeechEvents).GUID ? this : null;
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(_TextToSpeechEvents).GUID;
		}

		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
		{
			ppCPC = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			pdwCookie = ++lastCookie;
			sinks[pdwCookie] = (_TextToSpeechEvents)pUnkSink;
		}

		public void Unadvise(int dwCookie)
		{
			sinks.Remove(dwCookie);
		}

		public void EnumConnections(out IEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The mouth of each letter: a vowel opens the jaw, and the letter's place in the
		/// alphabet sets the phoneme and the mouth's width.
		/// </summary>
		public void Speak(string text)
		{
			List<_TextToSpeechEvents> advised = new List<_TextToSpeechEvents>(sinks.Values);
			foreach (_TextToSpeechEvents sink in advised)
				sink.SpeakingStarted();
			foreach (char letter in text.ToLower())
			{
				short phoneme = (short)letter;
				short jawOpen = (short)("aeiou".IndexOf(letter) >= 0 ? 200 : 40);
				short width = (short)(char.IsLetter(letter) ? (letter - 'a') * 10 : 0);
				foreach (_TextToSpeechEvents sink in advised)
					sink.Visual(phoneme, phoneme, 0, jawOpen, width, 0, jawOpen, 1, 1, 0, 0);
			}
			foreach (_TextToSpeechEvents sink in advised)
				sink.SpeakingDone();
		}
	}
}
