/*
 * Raises the engine's events through the event provider that the runtime would find, and logs what
 * each handler receives. The tests check event order, that each handler is called once, and that
 * removing one handler leaves the others advised.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HTTSLib;
using Xunit;

// WinForms under Mono is not safe across threads, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class HTTSLibTests
	{
		/// <summary>
		/// These are fresh for each test, since xUnit builds a new instance per test.
		/// </summary>
		TextToSpeechEngine engine = new TextToSpeechEngine();
		List<string> log = new List<string>();

		/// <summary>
		/// The provider as the runtime finds it, through ComEventInterface, on the engine.
		/// </summary>
		_TextToSpeechEvents_Event CreateEvents()
		{
			ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
				typeof(_TextToSpeechEvents_Event), typeof(ComEventInterfaceAttribute));
			return (_TextToSpeechEvents_Event)Activator.CreateInstance(attribute.EventProvider, engine);
		}

		_TextToSpeechEvents_VisualEventHandler Visual(string name)
		{
			// The engine passes each lowercased letter's code as the phoneme, so casting back
			// gives the letter: "Hi" logs "h" and then "i".
			return (p, ep, h, mh, mw, mu, jaw, tu, tl, tp, lt) => log.Add(name + " " + (char)p);
		}

		[Fact]
		public void HandlersReceiveTheEngineEventsInOrder()
		{
			_TextToSpeechEvents_Event events = CreateEvents();
			events.SpeakingStarted += () => log.Add("started");
			events.Visual += Visual("visual");
			events.SpeakingDone += () => log.Add("done");

			engine.Speak("Hi");

			Assert.Equal(new[] { "started", "visual h", "visual i", "done" }, log);
		}

		[Fact]
		public void EachSinkCallsOnlyItsOwnHandler()
		{
			_TextToSpeechEvents_Event events = CreateEvents();
			events.SpeakingStarted += () => log.Add("first");
			// Two handlers on one event are each expected to be called once, in the order they
			// were added.
			events.SpeakingStarted += () => log.Add("second");
			events.SpeakingDone += () => log.Add("done");

			engine.Speak("a");

			Assert.Equal(new[] { "first", "second", "done" }, log);
		}

		[Fact]
		public void RemovingAHandlerUnadvisesOnlyItsSink()
		{
			_TextToSpeechEvents_Event events = CreateEvents();
			_TextToSpeechEvents_VisualEventHandler removed = Visual("removed");
			events.Visual += removed;
			events.Visual += Visual("kept");
			events.SpeakingDone += () => log.Add("done");

			events.Visual -= removed;
			// Removing a delegate that was never added must not disturb the kept handler.
			events.Visual -= Visual("never added");
			engine.Speak("o");

			Assert.Equal(new[] { "kept o", "done" }, log);
		}
	}
}
