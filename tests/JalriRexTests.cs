/*
 * Drives the character control and its canvas with the sample face, telling frames and mouth
 * images apart by the colour of their 48x48 images. Animation, idle timing and speech run off the
 * test thread, so the tests poll with WaitFor and read debug lines under a lock. WriteFace puts
 * faces with changed settings in a temporary folder of their own, and Dispose turns animation off
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using IxlerexCharacterStudioLibrary;
using JalriRex;
using SpeechLib;
using Xunit;

namespace Tests
{
	public class JalriRexTests : IDisposable
	{
		static readonly string FacePath = Samples.PathOf("face/face.xml");
		/// <summary>
		/// These are the pixel colours of the sample images: Rest is the face at rest, Wave1 and
		/// Wave2 are the Wave frames, and Blink is the Blink frame.
		/// </summary>
		static readonly Color Rest = Color.FromArgb(128, 128, 128), Wave1 = Color.FromArgb(255, 0, 255),
			Wave2 = Color.FromArgb(128, 0, 128), Blink = Color.FromArgb(0, 0, 0);

		IxlerexCharacterControl control = new IxlerexCharacterControl();
		List<string> debug = new List<string>();

		public JalriRexTests()
		{
			// Debug lines arrive from other threads, hence the lock, which Logged takes as well.
			control.OnDebugInfoSend += line => { lock (debug) debug.Add(line); };
		}

		public void Dispose()
		{
			Canvas.AnimationEnabled = false;
		}

		/// <summary>
		/// The canvas as the control joins it.
		/// </summary>
		IxlerexCharacterCanvas Canvas
		{
			get { return (IxlerexCharacterCanvas)control.Controls[0]; }
		}

		bool Logged(string line)
		{
			lock (debug) return debug.Exists(l => l.StartsWith(line));
		}

		static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Polls every 5 ms. On timeout it returns false rather than throwing, so callers wrap
			// it in Assert.True or Assert.False.
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
					return false;
				Thread.Sleep(5);
			}
			return true;
		}

		static bool Is(Color expected, Color actual)
		{
			// Colours are compared by ARGB value because Color equality also depends on whether a
			// colour is named.
			return expected.ToArgb() == actual.ToArgb();
		}

		static Color ColorOf(Bitmap bitmap)
		{
			return bitmap == null ? Color.Empty : bitmap.GetPixel(0, 0);
		}

		/// <summary>
		/// What the canvas paints, at the face's centre.
		/// </summary>
		Color Shown()
		{
			Canvas.UseDoubleBuffer = false;
			using (Bitmap bitmap = new Bitmap(48, 48))
			{
				Canvas.DrawToBitmap(bitmap, new Rectangle(0, 0, 48, 48));
				return bitmap.GetPixel(24, 24);
			}
		}

		/// <summary>
		/// A copy of the sample face, changed, in a folder of its own with the sample .swf.
		/// </summary>
		static string WriteFace(Action<Character> change)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			// The images and the sample .swf go beside the new face.xml because image resources
			// are resolved relative to the face file.
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(FacePath), "*.png"))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			File.Copy(Samples.PathOf("sample.swf"), Path.Combine(folder, "sample.swf"));
			Character character = (Character)new XMLToolbox(typeof(Character)).LoadXML(FacePath);
			change(character);
			string path = Path.Combine(folder, "face.xml");
			using (FileStream stream = File.Create(path))
				new XmlSerializer(typeof(Character)).Serialize(stream, character);
			return path;
		}

		[Fact]
		public void LoadingAFaceResizesToVisemeZeroAndTellsTheHost()
		{
			Size asked = Size.Empty;
			control.OnClientResizeNeeded += (width, height) => asked = new Size(width, height);
			// Drawn away from the host's corner.
			Canvas.Location = new Point(30, 30);

			control.LoadFaceXML(FacePath);

			// The host is told the size of the viseme-0 image, 48x48. The centre pixel still shows
			// the rest colour with the canvas moved.
			Assert.Equal(new Size(48, 48), asked);
			Assert.Equal(new Size(48, 48), control.CharacterBounds.Size);
			Assert.Equal(3, control.AnimationList.Count);
			Assert.True(Is(Rest, Shown()));
		}

		[Fact]
		public void UnsupportedExtensionsAreNamedInOneWarningAndLoadWhenAllowed()
		{
			IxlerexCharacterCanvas canvas = new IxlerexCharacterCanvas(true);
			List<string> warnings = new List<string>();
			canvas.OnUnsupportedFileExtension += warnings.Add;
			string path = WriteFace(c =>
			{
				c.Animations[0].AnimationFrames[0].ImageResource = "sample.swf";
				c.Animations[0].AnimationFrames[1].ImageResource = "noextension";
				c.Animations[0].AnimationFrames[2].ImageResource = "Capital.PNG";
				c.Animations[2].AnimationFrames[0].ImageResource = "sample.swf";
			});

			canvas.LoadFaceXML(path);
			// A single warning names each unsupported resource followed by CRLF, including
			// sample.swf twice. Capital.PNG isn't named, so the extension check ignores case.
			Assert.Equal(new[] { "sample.swf\r\nnoextension\r\nsample.swf\r\n" }, warnings);

			canvas.AllowUnsupportedFilesInCanvas = true;
			// Once unsupported files are allowed, reloading lets Blink, the third animation, show
			// its .swf frame at 48x48.
			canvas.LoadFaceXML(path);
			canvas.PlayAnimation("Blink");
			Assert.True(WaitFor(() => canvas.BitmapToShow != null));
			Assert.Equal(new Size(48, 48), canvas.BitmapToShow.Size);
			canvas.AnimationEnabled = false;
		}

		[Fact]
		public void AnAnimationPlaysItsFramesInOrderThenItsReturnAnimation()
		{
			// Queued before any face is loaded, so it has no frames.
			control.PlayAnimation("none");
			Thread.Sleep(200);
			control.LoadFaceXML(FacePath);
			List<Bitmap> shown = new List<Bitmap>();
			List<long> times = new List<long>();
			Stopwatch watch = Stopwatch.StartNew();

			// Written in capitals to check that animation names match regardless of case.
			control.PlayAnimation("WAVE");
			Assert.True(WaitFor(() =>
			{
				Bitmap bitmap = Canvas.BitmapToShow;
				// A bitmap is recorded only when it differs from the last one, so each showing of
				// a frame is counted once.
				if (bitmap != null && (shown.Count == 0 || shown[shown.Count - 1] != bitmap))
				{
					shown.Add(bitmap);
					times.Add(watch.ElapsedMilliseconds);
				}
				return Is(Rest, ColorOf(bitmap));
			}));

			Assert.Equal(new[] { Wave1, Wave2, Wave1, Rest }.Select(c => c.ToArgb()), shown.Select(b => ColorOf(b).ToArgb()));
			// The first and third frames are expected to be the very same Bitmap object.
			Assert.Same(shown[0], shown[2]);
			// The first frame must stay on screen between 450 ms and 2 s.
			Assert.InRange(times[1] - times[0], 450, 2000);
		}

		[Fact]
		public void TheLastFrameIsHeldWhileSpeechGoesOn()
		{
			control.LoadFaceXML(FacePath);
			// Speech is marked as running before Wave starts, so Wave is expected to hold its last
			// frame, Wave1, and to keep showing it until speech is switched off.
			Canvas.SetSpeaking(true);

			control.PlayAnimation("Wave");
			Assert.True(WaitFor(() => Logged("Holding Frame for speaking.")));
			Thread.Sleep(300);
			Assert.True(Is(Wave1, ColorOf(Canvas.BitmapToShow)));

			Canvas.SetSpeaking(false);
			Assert.True(WaitFor(() => Is(Rest, ColorOf(Canvas.BitmapToShow))));
		}

		[Fact]
		public void AnAnimationThatHoldsItsLastFrameForSpeechEndsWhenNoneComes()
		{
			// No speak thread is started: the animation thread has none to interrupt.
			control.LoadFaceXML(WriteFace(c => c.Animations[2].HoldLastFrameForSpeak = true));

			control.PlayAnimation("Blink");
			// Blink is set to hold its last frame for speech, but no speak thread is running. The
			// animation thread is expected to log the interruption and return to rest rather than
			// hold.
			Assert.True(WaitFor(() => Logged("Interrupting Speak Thread Sleep")));
			Assert.True(WaitFor(() => Is(Rest, Shown())));
		}

		[Fact]
		public void SpeechWaitsForAnAnimationThatForbidsItAndKeepsTheAnimatingBit()
		{
			control.LoadFaceXML(FacePath);
			Assert.True(Canvas.CanSpeak);

			control.PlayAnimation("Blink");
			// While Blink plays, CanSpeak stays false. Switching speech on and off changes
			// IsSpeaking but must leave CanSpeak false until Blink ends.
			Assert.True(WaitFor(() => !Canvas.CanSpeak));
			Canvas.SetSpeaking(true);
			Assert.True(control.IsSpeaking());
			Canvas.SetSpeaking(false);
			Assert.False(control.IsSpeaking());
			Assert.False(Canvas.CanSpeak);

			Assert.True(WaitFor(() => Canvas.CanSpeak));
		}

		[Fact]
		public void AVisemeImageShowsFromTheCurrentOrTheNamedGroup()
		{
			control.LoadFaceXML(FacePath);

			control.SetVisemeImage(3);
			Assert.True(Is(Color.FromArgb(255, 255, 0), Shown()));
			// The named group becomes the current one, so the plain index 4 that follows is also
			// taken from Wide.
			control.SetVisemeImage("Wide", 1);
			Assert.True(Is(Color.FromArgb(0, 0, 96), Shown()));
			control.SetVisemeImage(4);
			Assert.True(Is(Color.FromArgb(0, 0, 96), Shown()));
		}

		[Fact]
		public void QueuedTextMovesTheMouthUntilTheStreamEnds()
		{
			control.LoadFaceXML(FacePath);
			control.StartSpeakThread();
			List<int> shown = new List<int> { Shown().ToArgb() };
			bool spoke = false;

			// The voice gives each letter viseme 1 + (letter - 'a') % 21, so "b" gives 2 and "d"
			// gives 4. The test expects these as orange and then green, with the closing viseme 0
			// bringing back the rest image.
			control.SpeakText("bd");
			Assert.True(WaitFor(() =>
			{
				int color = Shown().ToArgb();
				if (shown[shown.Count - 1] != color)
					shown.Add(color);
				// spoke latches once speech has been seen, so the wait ends only after speech has
				// started and then stopped.
				return (spoke |= control.IsSpeaking()) && !control.IsSpeaking();
			}));

			Assert.Equal(new[] { Color.FromArgb(255, 128, 0).ToArgb(), Color.FromArgb(0, 192, 0).ToArgb() }, shown.Where(c => c != Rest.ToArgb()));
			Assert.True(Is(Rest, Shown()));
		}

		[Fact]
		public void StopAllEmptiesTheQueueAndStopsTheVoice()
		{
			control.LoadFaceXML(FacePath);
			control.StartSpeakThread();

			control.SpeakText("a long text that takes seconds to say");
			Assert.True(WaitFor(() => control.IsSpeaking()));
			control.StopAll();
			Assert.True(WaitFor(() => !control.IsSpeaking(), 200));

			control.PlayAnimation("Blink");
			Assert.True(WaitFor(() => !Canvas.CanSpeak));
			// Blink holds this text back while CanSpeak is false. StopAll then drops it, so
			// nothing is spoken for 600 ms, yet text queued afterwards is still spoken.
			control.SpeakText("queued");
			Thread.Sleep(150);
			control.StopAll();
			Assert.False(WaitFor(() => control.IsSpeaking(), 600));
			control.SpeakText("again");
			Assert.True(WaitFor(() => control.IsSpeaking()));
		}

		[Fact]
		public void AVoiceIsChosenByIndexOrByToken()
		{
			ISpeechObjectTokens voices = control.GetVoices();
			FieldInfo voice = typeof(IxlerexCharacterControl).GetField("voice", BindingFlags.NonPublic | BindingFlags.Instance);

			control.SetSpeechObjectToken(1);
			Assert.Same(voices.Item(1), ((SpVoice)voice.GetValue(control)).Voice);
			control.SetSpeechObjectToken(voices.Item(0));
			Assert.Same(voices.Item(0), ((SpVoice)voice.GetValue(control)).Voice);
		}

		[Fact]
		public void IdleAnimationsPlayFromEachIdleLevelInTurn()
		{
			control.LoadFaceXML(WriteFace(c =>
			{
				foreach (IdleLevel level in c.IdleLevels)
				{
					// Every delay, duration and interval is cut to one or two seconds so that both
					// idle levels are reached within the 6 s wait.
					level.MinStartDelay = level.MinDuration = level.MinInterval = 1;
					level.MaxStartDelay = level.MaxDuration = level.MaxInterval = 2;
				}
				c.IdleLevels[0].AnimationNames = new List<string> { "Blink" };
				c.IdleLevels[1].AnimationNames = new List<string> { "Wave" };
			}));
			bool blinked = false;

			// The "2" log line is expected after Blink shows from the first level, followed by
			// Wave1 from the second, with no move to a third level.
			Assert.True(WaitFor(() => (blinked |= Is(Blink, ColorOf(Canvas.BitmapToShow))) && Logged("Changing Current Idle Level: 2"), 6000));
			Assert.True(WaitFor(() => Is(Wave1, ColorOf(Canvas.BitmapToShow))));
			Assert.False(Logged("Changing Current Idle Level: 3"));
		}

		[Fact]
		public void LoadingAFaceAgainOrDisposingLeavesNoOldIdleTimer()
		{
			IxlerexCharacterCanvas canvas = new IxlerexCharacterCanvas(true);
			canvas.OnDebugInfoSend += line => { lock (debug) debug.Add(line); };
			string path = WriteFace(c =>
			{
				foreach (IdleLevel level in c.IdleLevels)
					level.MinStartDelay = level.MaxStartDelay = level.MinDuration = level.MaxDuration = level.MinInterval = level.MaxInterval = 1;
			});
			canvas.LoadFaceXML(path);
			// Loading twice must leave a single idle timer: with one-second times, the second
			// level arrives no sooner than about 1.8 s.
			canvas.LoadFaceXML(path);
			Stopwatch watch = Stopwatch.StartNew();

			// One second of start delay, then one of idling, counted by one timer.
			Assert.True(WaitFor(() => Logged("Changing Current Idle Level: 2"), 6000));
			Assert.InRange(watch.ElapsedMilliseconds, 1800, 6000);

			canvas.Dispose();
			Thread.Sleep(500);
			// After Dispose and a half-second pause, the log is cleared. No Animation State line
			// may appear in the next 1.5 s.
			lock (debug) debug.Clear();
			Thread.Sleep(1500);
			Assert.False(Logged("Animation State"));
			canvas.AnimationEnabled = false;
		}
	}
}
