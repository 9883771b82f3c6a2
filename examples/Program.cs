/*
 * Runs one short demonstration per verb in args[0]: text-to-speech events, microphone muting,
 * Flash rendering, the character control, the startup tip and the knowledge-base merge dialog.
 * Main passes the remaining arguments by position to a static method, which prints what it sees to
 * the console. The character and dialog verbs block until their window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CoreAudioApi;
using CoreAudioMuteMicAPI;
using HTTSLib;
using Ixlerex.Verbot5;
using IxlerexCharacterStudioLibrary;
using JalriRex;
using SpeechLib;
using SWFToImageLibrary;

namespace Examples
{
	/// <summary>
	/// One short run of each part: Examples.exe PART ARGS...
	/// </summary>
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// With no arguments the empty string falls through to the usage line and exit code 1.
			// A verb that is missing its arguments throws IndexOutOfRangeException, and a WIDTH or
			// HEIGHT that isn't an integer makes int.Parse throw FormatException.
			switch (args.Length > 0 ? args[0] : "")
			{
				case "tts": Tts(args[1]); return 0;
				case "mic": Mic(); return 0;
				case "swf": Swf(args[1], int.Parse(args[2]), int.Parse(args[3]), args[4]); return 0;
				case "character": Character(args[1], args[2], args[3]); return 0;
				case "tip": new StartupTipPopup().ShowDialog(); return 0;
				case "merge": Merge(args[1]); return 0;
				default:
					Console.WriteLine("usage: Examples.exe tts TEXT | mic | swf FILE.swf WIDTH HEIGHT OUT.png | character FACE.xml TEXT ANIMATION | tip | merge DEST.vkb");
					return 1;
			}
		}

		/// <summary>
		/// Does the runtime's part: finds the event provider through ComEventInterface and
		/// creates it on the engine.
		/// </summary>
		static void Tts(string text)
		{
			TextToSpeechEngine engine = new TextToSpeechEngine();
			ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
				typeof(_TextToSpeechEvents_Event), typeof(ComEventInterfaceAttribute));
			// The provider is built with the engine as its only constructor argument, so each +=
			// and -= below goes through the provider's add_ and remove_ methods.
			_TextToSpeechEvents_Event events = (_TextToSpeechEvents_Event)Activator.CreateInstance(attribute.EventProvider, engine);
			_TextToSpeechEvents_VisualEventHandler visual = (phoneme, enginePhoneme, hints, mouthHeight, mouthWidth, mouthUpturn, jawOpen, teethUpper, teethLower, tongue, lipTension) =>
				Console.WriteLine("Visual phoneme=" + phoneme + " mouthHeight=" + mouthHeight + " mouthWidth=" + mouthWidth + " jawOpen=" + jawOpen);
			events.SpeakingStarted += () => Console.WriteLine("SpeakingStarted");
			events.Visual += visual;
			events.SpeakingDone += () => Console.WriteLine("SpeakingDone");
			// TextToSpeechEngine.Speak raises the events synchronously. For "Hi" it passes the
			// lowercased letter codes 104 and 105 as phonemes, a jaw value of 40 for "h" and 200
			// for the vowel "i", and widths 70 and 80 from (letter - 'a') * 10.
			engine.Speak(text);
			Console.WriteLine("-- Visual handler removed --");
			events.Visual -= visual;
			// This run should print SpeakingStarted and SpeakingDone but no Visual line.
			engine.Speak(text);
		}

		static void Mic()
		{
			// PluggedIn is static, so these endpoints stay for the rest of the process. They are
			// added before MicMute is built because, as the tests show, its constructor throws
			// InvalidOperationException when only a Microphone Array is plugged in.
			MMDeviceEnumerator.PluggedIn.Add(new MMDevice("Microphone", EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE));
			MMDeviceEnumerator.PluggedIn.Add(new MMDevice("Microphone Array", EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE));
			MicMute micMute = new MicMute();
			micMute.SetMute(true);
			PrintEndpoints("muted");
			micMute.SetMute(false);
			PrintEndpoints("unmuted");
		}

		static void PrintEndpoints(string title)
		{
			Console.WriteLine(title + ":");
			foreach (MMDevice device in MMDeviceEnumerator.PluggedIn)
				Console.WriteLine("  " + device.FriendlyName + ": Mute=" + device.AudioEndpointVolume.Mute);
		}

		static void Swf(string swfPath, int width, int height, string pngPath)
		{
			SWFToImageIndex.InitLibrary();
			Image image = SWFToImageIndex.GetImageFromSWF(swfPath, width, height);
			image.Save(pngPath, ImageFormat.Png);
			Console.WriteLine("Saved " + image.Width + "x" + image.Height + " image of " + swfPath + " to " + pngPath);
		}

		/// <summary>
		/// A form hosting the character, which fits itself to the face.
		/// </summary>
		static void Character(string facePath, string text, string animation)
		{
			Form form = new Form();
			form.Text = "Character";
			IxlerexCharacterControl character = new IxlerexCharacterControl();
			// This is subscribed before LoadFaceXML, which raises it with the face's size, so the
			// control and the form's client area both take that size.
			character.OnClientResizeNeeded += (width, height) =>
			{
				character.Size = new Size(width, height);
				form.ClientSize = new Size(width, height);
			};
			character.OnDebugInfoSend += line => Console.WriteLine(line);
			form.Controls.Add(character);

			ISpeechObjectTokens voices = character.GetVoices();
			for (int i = 0; i < voices.Count; i++)
				Console.WriteLine("Voice " + i + ": " + voices.Item(i).GetDescription(0));

			character.LoadFaceXML(Path.GetFullPath(facePath));
			character.StartSpeakThread();
			character.PlayAnimation(animation);
			character.SpeakText(text);
			Application.Run(form);
		}

		static void Merge(string destPath)
		{
			// Nothing is written back to destPath. The dialog result only decides whether the same
			// KnowledgeBase object that was handed to the popup gets printed.
			KnowledgeBase kb = (KnowledgeBase)new XMLToolbox(typeof(KnowledgeBase)).LoadXML(destPath);
			MergeKnowledgeBasesPopup popup = new MergeKnowledgeBasesPopup(kb);
			DialogResult result = popup.ShowDialog();
			Console.WriteLine("Merge closed with " + result);
			if (result == DialogResult.OK)
				PrintRules(kb.Rules, "");
		}

		/// <summary>
		/// Depth-first: each rule is printed before its children, which get four more spaces.
		/// Inputs and outputs sit two spaces in from their rule, so a child's input line starts
		/// with six spaces.
		/// </summary>
		static void PrintRules(List<Rule> rules, string indent)
		{
			foreach (Rule rule in rules)
			{
				Console.WriteLine(indent + "Rule " + rule.Id + ": " + rule.Name);
				foreach (Input input in rule.Inputs)
					Console.WriteLine(indent + "  input " + input.Id + ": " + input.Text);
				foreach (Output output in rule.Outputs)
					Console.WriteLine(indent + "  output " + output.Id + ": " + output.Text);
				PrintRules(rule.Children, indent + "    ");
			}
		}
	}
}
