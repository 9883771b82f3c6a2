/*
 * Displays a talking character on a Windows Forms control. A face description loaded from XML
 * supplies viseme images grouped by name and named animations made of timed frames. Speech code
 * calls SetSpeaking and SetVisemeImage to show mouth shapes, while PlayAnimation queues names that
 * a background thread plays frame by frame, setting the shared characterState, bitmapToShow and
 * viseme group and invalidating so OnPaint draws the result, optionally through an off-screen
 * buffer. The Speaking and Animating bits of characterState let speech and animation wait for each
 * other, and let a finished animation hold its last frame while speech goes on. When the face
 * defines idle levels, a 100 ms timer counts tenth-second ticks and queues random idle animations,
 * moving through the levels over time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using IxlerexCharacterStudioLibrary;

namespace JalriRex
{
	/// <summary>
	/// Used as bit flags: Speaking and Animating can both be set, giving the value 3, and Default
	/// means neither is set.
	/// </summary>
	[Serializable]
	public enum CharacterState
	{
		Default=0,
		Speaking=1,
		Animating=2
	}

	public class IxlerexCharacterCanvas : System.Windows.Forms.UserControl
	{
		public event ClientResizeNeeded OnClientResizeNeeded;
		public event DebugInfoSend OnDebugInfoSend;
		public event InterruptSpeakThreadRequest OnInterruptSpeakThreadRequest;
		public event UnsupportedFileExtension OnUnsupportedFileExtension;
		public bool AllowUnsupportedFilesInCanvas; //enable this if you're hand-coding the faces and you won't be using the Face Studio
		public delegate void ClientResizeNeeded(int width, int height);
		public delegate void DebugInfoSend(string stDebug);
		public delegate void InterruptSpeakThreadRequest();
		public delegate void UnsupportedFileExtension(string stFileName);
		public XMLToolbox XmlToolbox;
		/// <summary>
		/// Root and member types handed to XMLToolbox when the face XML is read.
		/// </summary>
		private Type[] types = new Type[] {	typeof(Character), 
											  typeof(VisemeGroup),  typeof(VisemeGroupList),  typeof(VisemeImage), typeof(VisemeImageList),
											  typeof(Animation),  typeof(AnimationList),  typeof(Frame), typeof(FrameList)
										  };
		/// <summary>
		/// Copied from the playing animation; when set, drawBitmapToShow draws that animation's
		/// first frame under each frame.
		/// </summary>
		private bool bCurrentAnimationFirstFrameUnderlay;

		private CharacterState characterState;
		/// <summary>
		/// Taken while characterState is changed, since the speech and animation threads both
		/// change it.
		/// </summary>
		private object characterStateLock = new object();
		/// <summary>
		/// Id of the viseme to draw from the current group. The value -1, set while an animation
		/// plays, makes OnPaint draw only the frame bitmaps, and 0 is the resting image.
		/// </summary>
		private int iCurrentVisemeIndex=-1;
		private string stCurrentVisemeGroupName="Default";
		private bool bCurrentAnimationAllowsSpeak;
		/// <summary>
		/// Set while a finished animation keeps its last frame on screen for speech; CanSpeak then
		/// returns true even though Animating is still set.
		/// </summary>
		private bool bHoldingOnLastFrameForSpeak;
		/// <summary>
		/// Holds lowercased animation names. Callers and the idle timer add to it, and the
		/// animation thread takes from it, so it is synchronized.
		/// </summary>
		private System.Collections.Queue animationQueue = System.Collections.Queue.Synchronized(new System.Collections.Queue());
		/// <summary>
		/// First frame of the playing animation, or null when it has no frames or no underlay is
		/// wanted.
		/// </summary>
		private System.Drawing.Bitmap animationUnderlayBitmap;
		/// <summary>
		/// Directory of the loaded face XML, ending in a separator; image file names from the XML
		/// are appended to it.
		/// </summary>
		private string faceCurrentBasePath="";
		private System.Drawing.Bitmap bitmapToShow;
		private bool bStrechToFit;
		/// <summary>
		/// Viseme group name mapped to a Hashtable of viseme id to Bitmap.
		/// </summary>
		private Hashtable faceVisemeGroupImageIndex;
		/// <summary>
		/// Lowercased animation name mapped to its AnimationFrameImageList.
		/// </summary>
		private Hashtable faceAnimationIndex;
		/// <summary>
		/// File names whose extensions are not in arrSupportedExtensions, gathered during one
		/// loadImages pass.
		/// </summary>
		private ArrayList alUnsupportedFiles = new ArrayList();
		private bool bUseDoubleBuffer = true;
		private string[] arrSupportedExtensions = new string[] {".jpg", ".jpeg", ".png", ".gif", ".bmp"};
		public bool AnimationEnabled;
		private Thread animationThread;
		private Character characterCurrent;
		private Rectangle characterBounds;
		private GraphicsDoubleBuffer graphicsDoubleBuffer;
		private Random idleRandom;
		private System.Timers.Timer idleTimer;
		/// <summary>
		/// The idle counters below count ticks of the 100 ms idle timer, so 10 ticks make one
		/// second; this one counts toward the current level's start delay.
		/// </summary>
		private int idleTimerStartDelayTenthSecondTicks;
		/// <summary>
		/// Ticks spent idling in the current level, compared with its drawn duration.
		/// </summary>
		private int idleTimerDurationTenthSecondTicks;
		/// <summary>
		/// Ticks since the last idle animation was queued.
		/// </summary>
		private int idleTimeIntervalTenthSecondTicks;
		/// <summary>
		/// Targets drawn at random for the current level from its minimum and maximum settings, in
		/// ticks.
		/// </summary>
		private int idleTimerCurrentLevelStartDelay;
		private int idleTimerCurrentLevelDuration;
		private int idleTimerCurrentLevelInterval;
		private IdleLevel idleLevelCurrent;
		private int idleLevelCurrentIndex;
		/// <summary>
		/// False until the first start delay has run out; it decides whether a tick counts toward
		/// the start delay or toward the duration.
		/// </summary>
		private bool characterIdling;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The buffer is created at the control's size at construction time; OnResize and
		/// resizeCanvas rebuild it later. characterBounds starts as the control's Bounds and is
		/// replaced when a face's viseme 0 image sets the size.
		/// </summary>
		public IxlerexCharacterCanvas(bool bAnimationEnabled)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			graphicsDoubleBuffer = new GraphicsDoubleBuffer();
			graphicsDoubleBuffer.CreateDoubleBuffer(
				this.CreateGraphics(), this.Width, this.Height);

			//create the transparent BackColor
			this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor,true);

			XmlToolbox = new XMLToolbox(typeof(Character), types);
			faceVisemeGroupImageIndex = new Hashtable();
			faceAnimationIndex = new Hashtable();
			AnimationEnabled = bAnimationEnabled;

			// Without the thread, names given to PlayAnimation stay queued. They are played only
			// after AnimationEnabled is set and StartAnimationThread is called.
			if (AnimationEnabled)
				StartAnimationThread();

			characterBounds = this.Bounds;
			
		}

		/// <summary>
		/// Speech is refused only while an animation that disallows frame speaking is playing and
		/// is not holding its last frame; every other state returns true.
		/// </summary>
		public bool CanSpeak
		{
			get
			{
				bool bCanSpeak = true;
				if (!this.bCurrentAnimationAllowsSpeak && !this.bHoldingOnLastFrameForSpeak &&
					(this.characterState & CharacterState.Animating) == CharacterState.Animating)
				{
					bCanSpeak =false;
				}
				return bCanSpeak;
			}
		}

		/// <summary>
		/// The setter invalidates the control. The animation thread assigns the field directly and
		/// calls Invalidate itself.
		/// </summary>
		public System.Drawing.Bitmap BitmapToShow
		{
			get
			{
				return bitmapToShow;
			}
			set
			{
				bitmapToShow = value;
				this.Invalidate();
			}
		}

		public Character CharacterCurrent
		{
			get
			{
				return characterCurrent;
			}
		}

		public Rectangle CharacterBounds
		{
			get
			{
				return characterBounds;
			}
		}

		/// <summary>
		/// Also disposes the idle timer, so it stops queuing idle animations.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(idleTimer != null)
				{
					idleTimer.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private void raiseOnInterruptSpeakThreadRequestEvent()
		{
			if(OnInterruptSpeakThreadRequest!=null)
			{
				OnInterruptSpeakThreadRequest();
			}
		}

		private void raiseOnUnsupportedFileExtensionEvent(string stFileName)
		{
			if(OnUnsupportedFileExtension!=null)
			{
				OnUnsupportedFileExtension(stFileName);
			}
		}

		private void sendDebugInfo(string stDebug)
		{
			if(OnDebugInfoSend!=null)
			{
				OnDebugInfoSend(stDebug);
			}
		}

		/// <summary>
		/// An id is accepted only if the current group has an image for it. Otherwise the previous
		/// viseme stays on screen and nothing is repainted.
		/// </summary>
		public void SetVisemeImage(int visemeId)
		{
			if(faceVisemeGroupImageIndex[stCurrentVisemeGroupName]!=null)
			{
				Hashtable visemeIdIndex=(Hashtable)faceVisemeGroupImageIndex[stCurrentVisemeGroupName];
				if(visemeIdIndex[visemeId]!=null)
				{
					iCurrentVisemeIndex=visemeId;
					this.Invalidate();
				}
			}


		}

		/// <summary>
		/// A null or empty name falls back to the Default group. A name that matches no group is
		/// only reported later, by OnPaint through debug info.
		/// </summary>
		public void SetVisemeGroup(string stVisemeGroupName)
		{
			if(stVisemeGroupName==null || stVisemeGroupName=="")
			{
				stVisemeGroupName="Default";
			}
			stCurrentVisemeGroupName=stVisemeGroupName;


		}

		/// <summary>
		/// The thread runs animationThreadLoop until AnimationEnabled is false. As a background
		/// thread it does not keep the process running.
		/// </summary>
		public void StartAnimationThread()
		{
			animationThread = new Thread(new ThreadStart(animationThreadLoop));
			animationThread.IsBackground = true;
			animationThread.Start();
		}

		/// <summary>
		/// Turning speech off keeps only the Animating bit and turning it on adds the Speaking bit,
		/// so the animation state is left as it was either way.
		/// </summary>
		public void SetSpeaking(bool bSpeakingOn)
		{
			if(bSpeakingOn)
			{
				lock(characterStateLock)
					characterState = characterState | CharacterState.Speaking;
			}
			else
			{
				lock(characterStateLock)
					characterState=characterState & CharacterState.Animating;
			}
		}

		/// <summary>
		/// Read without the lock; the animation thread polls this while it waits for speech to end.
		/// </summary>
		public bool IsSpeaking()
		{
			return (characterState & CharacterState.Speaking)==CharacterState.Speaking;
		}

		/// <summary>
		/// Names are lowercased to match the keys of faceAnimationIndex, so lookups ignore case. A
		/// name with no loaded animation is still queued, then dequeued with nothing played.
		/// </summary>
		public void PlayAnimation(string stAnimationName)
		{
			animationQueue.Enqueue(stAnimationName.ToLower());
		}

		/// <summary>
		/// Peeks first so that an animation which disallows speaking stays at the head of the
		/// queue, polling every 100 ms, until the Speaking bit clears. It also sets
		/// bCurrentAnimationAllowsSpeak for CanSpeak before playback begins. The dequeued name is
		/// the peeked one as long as this thread is the only one dequeuing.
		/// </summary>
		private string PeekWaitIfNecessaryAndDequeue()
		{
			string stAnimationName = animationQueue.Peek().ToString();
			AnimationFrameImageList frameImageList = (AnimationFrameImageList)faceAnimationIndex[stAnimationName];
			if(frameImageList!=null)
			{
				this.bCurrentAnimationAllowsSpeak = frameImageList.BaseAnimationObject.EnableFrameSpeaking;
				if(!this.bCurrentAnimationAllowsSpeak)
				{
					if(IsSpeaking())
					{
						sendDebugInfo("Animation " + stAnimationName + 
							" in Queue Doesn't Allow Speach. Waiting.");
					}
					while(IsSpeaking())
					{
						Thread.Sleep(100);
					}
				}
			}

			return animationQueue.Dequeue().ToString();
		}

		/// <summary>
		/// Continuosly loop through the animationQueue until it is empty.
		/// If the Queue is empty then sleep for 100 MS and restart.
		/// </summary>
		private void animationThreadLoop()
		{
			while (AnimationEnabled)
			{
				while (animationQueue.Count > 0)
				{
					string stAnimationName = PeekWaitIfNecessaryAndDequeue();

					AnimationFrameImageList frameImageList = (AnimationFrameImageList)faceAnimationIndex[stAnimationName];
					if(frameImageList!=null)
					{
						// The underlay is set before the Animating bit, so a paint that sees
						// Animating already finds this animation's underlay.
						bCurrentAnimationFirstFrameUnderlay = 
							frameImageList.BaseAnimationObject.FirstFrameUnderlay;

						if(bCurrentAnimationFirstFrameUnderlay && frameImageList.Count > 0)
						{
							animationUnderlayBitmap = frameImageList[0].ImageBitmap;
						}
						else
						{
							animationUnderlayBitmap = null;
						}

						lock(characterStateLock)
							characterState = characterState | CharacterState.Animating;
						sendDebugInfo("Animation State: " + characterState);

						// -1 makes OnPaint draw the frames without a viseme until speech sets one
						// through SetVisemeImage.
						iCurrentVisemeIndex= -1;
						this.bHoldingOnLastFrameForSpeak=false;

						// Each frame sets its own viseme group, so speech during that frame uses
						// the matching mouth images. Duration times 10 gives milliseconds, so a
						// Duration of 5 shows the frame for 50 ms.
						foreach(FrameImage frameImage in frameImageList)
						{
							SetVisemeGroup(frameImage.BaseFrameObject.VisemeGroupName);
							bitmapToShow = frameImage.ImageBitmap;
							this.Invalidate();
							Thread.Sleep(frameImage.BaseFrameObject.Duration*10);
						}

						if(frameImageList.Count>0)
						{
							// If the animation disallows frame speaking and there is no speech
							// yet, the speech side is asked to interrupt its sleep so it can start
							// over the last frame, and the 1 ms sleep yields to it. If speech is
							// then on, the last frame is redrawn and kept until the Speaking bit
							// clears, polled every 10 ms.
							if(frameImageList.BaseAnimationObject.HoldLastFrameForSpeak)
							{
								//if animations doesn't start speaking immediately upon closing the mouth.
								if(!frameImageList.BaseAnimationObject.EnableFrameSpeaking)
								{
									//we are not speaking, then interrupt the ticker sleep
									if(!IsSpeaking())
									{
										this.bHoldingOnLastFrameForSpeak=true;
										sendDebugInfo("Interrupting Speak Thread Sleep for speaking on last frame.");
										raiseOnInterruptSpeakThreadRequestEvent();
										Thread.Sleep(1);
									}
								}

								if(IsSpeaking())
								{
									sendDebugInfo("Holding Frame for speaking.");
									this.bHoldingOnLastFrameForSpeak=true;
									FrameImage frameImage = 
										frameImageList[frameImageList.Count-1];
									SetVisemeGroup(frameImage.BaseFrameObject.VisemeGroupName);
									bitmapToShow = frameImage.ImageBitmap;
									this.Invalidate();

									while(IsSpeaking())
									{
										Thread.Sleep(10);
									}
								}

							}


								
						}
						// The return animation is queued at the tail, so names already waiting
						// play first.
						this.bHoldingOnLastFrameForSpeak=false;
						//automatically play return Animation string if information is attached
						if(frameImageList.BaseAnimationObject.ReturnAnimationName!=null &&
							frameImageList.BaseAnimationObject.ReturnAnimationName!="")
						{
							PlayAnimation(frameImageList.BaseAnimationObject.ReturnAnimationName);
						}
					}

					// Runs even for a name with no loaded frames. Only the Animating bit is cleared,
					// so speech that goes on keeps the Speaking bit.
					iCurrentVisemeIndex=0;
					lock(characterStateLock)
						characterState = characterState & CharacterState.Speaking;
					SetVisemeGroup("");
					this.Invalidate();
				}
				// Poll interval while the queue is empty. Clearing AnimationEnabled ends the loop
				// within about this time once the queue is drained.
				Thread.Sleep(100);
			}

		}

		/// <summary>
		/// Order matters: the base path must be set before loadImages resolves image file names,
		/// and SetVisemeImage(0) only takes effect once the new indexes exist. The idle timer is
		/// created only for a face with idle levels, and ResetIdleTimer creates idleRandom before
		/// any level is chosen.
		/// </summary>
		public void LoadFaceXML(string stFullFaceXmlPath)
		{
			characterCurrent = (Character)XmlToolbox.LoadXML(stFullFaceXmlPath);
			updateFaceCurrentBasePath(stFullFaceXmlPath);
			loadImages();
			SetVisemeImage(0);

			// The previous face's timer stops, so that only one timer counts the idle ticks.
			if (idleTimer != null)
				idleTimer.Dispose();
			if (characterCurrent != null && characterCurrent.IdleLevels.Count > 0)
			{
				idleTimer = new System.Timers.Timer(100);
				idleTimer.Elapsed += new ElapsedEventHandler(idleTimer_Elapsed);
				idleTimer.Start();
				ResetIdleTimer();
			}
		}

		/// <summary>
		/// Keeps everything up to and including the last separator, so faces/smile/face.xml gives
		/// faces/smile/ where the separator is '/'. With no separator, the previous base path
		/// stays.
		/// </summary>
		private void updateFaceCurrentBasePath(string stXmlFullFilePath)
		{
			int iLastSlashIndex = stXmlFullFilePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			if(iLastSlashIndex!=-1)
			{
				faceCurrentBasePath = stXmlFullFilePath.Substring(0, iLastSlashIndex + 1);
			}
		}

		//if you paint in onPaintBackground, you get a huge speed increase with double buffering 
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// When the buffer is in use, the background is painted into it, so OnPaint's Render
			// copies the background and the images together.
			if(UseDoubleBuffer)
			{
				if(!graphicsDoubleBuffer.CanDoubleBuffer())
				{
					recreateDoubleBuffer();
				}
			}
			System.Drawing.Graphics graphics = null;

			if(UseDoubleBuffer)
			{
				graphics = graphicsDoubleBuffer.g;
			}
			else
			{
				graphics = pevent.Graphics;
			}
			System.Windows.Forms.PaintEventArgs p =
				new PaintEventArgs(graphics, pevent.ClipRectangle);
			base.OnPaintBackground(p);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if(UseDoubleBuffer)
				{
					if(!graphicsDoubleBuffer.CanDoubleBuffer())
					{
						recreateDoubleBuffer();
					}
				}

				System.Drawing.Graphics graphics = null;

				if(UseDoubleBuffer)
				{
					graphics = graphicsDoubleBuffer.g;
				}
				else
				{
					graphics = e.Graphics;
				}

				if(graphics!=null)
				{

					// Resets any transform left on the shared buffer graphics, so drawing uses
					// client coordinates.
					graphics.Transform = new Matrix();
					// Clipped to the control's client area, whatever its location in the parent.
					graphics.Clip = new Region(this.ClientRectangle);

					// When stretching is on, the images fill this client-area rectangle.
					RectangleF clippingRect = graphics.ClipBounds;

					// A non-negative viseme index draws the face from the current viseme group.
					// -1, set during animation frames, draws only the frame bitmaps.
					if(iCurrentVisemeIndex>=0)
					{
						if(faceVisemeGroupImageIndex[stCurrentVisemeGroupName]!=null)
						{
							Hashtable visemeIdIndex=(Hashtable)faceVisemeGroupImageIndex[stCurrentVisemeGroupName];
							if(visemeIdIndex!=null && visemeIdIndex.Count>0)
							{


								//now, if strech to fit is true, use the default Bounds (IE the ClippingRect)
								//otherwise, use the size of the bitmap lading it at the ClippingRect location
								if(!bStrechToFit)
								{
									// The current group's viseme 0 image fixes the size. If it is
									// 120x80, every viseme in this paint is drawn 120x80 at the
									// clip's origin.
									Bitmap defaultBitmap = (Bitmap)visemeIdIndex[0];
									clippingRect = new RectangleF(clippingRect.Location, defaultBitmap.Size);

								}
								sendDebugInfo("Character State on Paint: " + 
									this.characterState);
								if((this.characterState & CharacterState.Animating)==CharacterState.Animating)
								{

									// for animating frames, draw the underlay and the bitmap to show, but DO NOT draw the 
									//default bitmap - this allows the animations to have things like visible eyes 
									//(via the underlay) but overlays
									//(via the BitmapToShow from the currently animating frame).
									drawBitmapToShow(graphics, clippingRect);

									// Only a non-zero viseme is laid over the frame. The Count
									// check treats viseme ids as running from 0 without gaps.
									if(iCurrentVisemeIndex!=0 && visemeIdIndex.Count>iCurrentVisemeIndex)
									{
										graphics.DrawImage((Bitmap)visemeIdIndex[iCurrentVisemeIndex], clippingRect);
									}
								}
								else	//draw the default bitmap
								{
									// Viseme 0 is the base face. When the current viseme is 0, it
									// is skipped here so it is drawn only once, below.
									if(iCurrentVisemeIndex!=0)
									{
										graphics.DrawImage((Bitmap)visemeIdIndex[0], clippingRect);
									}

									if(visemeIdIndex.Count>iCurrentVisemeIndex)
									{
										graphics.DrawImage((Bitmap)visemeIdIndex[iCurrentVisemeIndex], clippingRect);
									}

								}

							}
						}
						else
						{
							sendDebugInfo("Invalid Viseme Group Name: "+stCurrentVisemeGroupName);
						}

					}
					else
					{
						drawBitmapToShow(graphics, clippingRect);
					}
					// The finished buffer is copied to the control in one step.
					if(UseDoubleBuffer)
					{
						using(System.Drawing.Graphics formGraphics = this.CreateGraphics())
						{
							graphicsDoubleBuffer.Render(formGraphics);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Drawing failures are written to the console and do not leave the paint event.
				Console.WriteLine("Paint method exception: " + ex);
			}
		}

		/// <summary>
		/// Get the location of a child control (IE, PictureBox) within it's parent form
		/// So that the img (Bitmap) can be drawn on the correct place on the form.
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public Rectangle GetFormRelativeBounds(Control control)
		{
			// Sums the Location of the control and of each parent below the form. A control at
			// (5,5) inside a panel at (10,20) on the form gives (15,25); the size is the control's
			// own.
			Control parent = control;
			Form form = control.FindForm();
			int relX = 0;
			int relY = 0;

			while (parent != control.FindForm())
			{
				relX += parent.Location.X;
				relY += parent.Location.Y;
				parent = parent.Parent;
			}

			return new Rectangle(relX, relY, control.Bounds.Width, control.Bounds.Height);
		}

		private void drawBitmapToShow(Graphics g, RectangleF rect)
		{
			// The underlay is drawn first so the frame bitmap lies on top. Each is drawn at its
			// own size unless stretching is on.
			if(bCurrentAnimationFirstFrameUnderlay && animationUnderlayBitmap!=null)
			{
				if(!bStrechToFit)
				{
					rect = new RectangleF(rect.Location, animationUnderlayBitmap.Size);
				}
				g.DrawImage(animationUnderlayBitmap, rect);
			}
			if(BitmapToShow!=null)
			{
				if(!bStrechToFit)
				{
					rect = new RectangleF(rect.Location, BitmapToShow.Size);
				}
				g.DrawImage(BitmapToShow, rect);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// The buffer is rebuilt at the new size before the base handler raises Resize.
			recreateDoubleBuffer();
			base.OnResize(e);
		}

		private void loadImages()
		{
			// Rebuilds both indexes from the loaded Character. loadedBitmaps maps file name to
			// Bitmap for this pass, so a file used by several visemes or frames is read once. Only
			// successful loads are cached, so a file that fails is tried again, and an unsupported
			// one listed again, for each reference.
			alUnsupportedFiles = new ArrayList();

			if(characterCurrent!=null)
			{

				Hashtable loadedBitmaps = new Hashtable();

				faceVisemeGroupImageIndex=new Hashtable();
				faceAnimationIndex=new Hashtable();
				foreach(VisemeGroup visemeGroup in characterCurrent.VisemeGroups)
				{
					Hashtable visemeIdIndex = new Hashtable();


					foreach(VisemeImage visemeImage in visemeGroup.VisemeImages)
					{
						Bitmap bmp = GetLoadedImage(loadedBitmaps, visemeImage.ImageResource);
						visemeIdIndex[visemeImage.VisemeIndex]=bmp;
						// Each group's viseme 0 resizes the canvas, so the last group with a
						// viseme 0 sets the final size. Groups load before animations, so frames
						// are read with that size in characterBounds.
						if(visemeImage.VisemeIndex==0)
						{
							resizeCanvas(bmp);
						}
					}
					faceVisemeGroupImageIndex[visemeGroup.Name]=visemeIdIndex;
				}

				//now load all of the animation frames.
				foreach(Animation animation in characterCurrent.Animations)
				{
					AnimationFrameImageList frameImages
						= new AnimationFrameImageList(animation, animation.AnimationFrames.Count);
					foreach(Frame frame in animation.AnimationFrames)
					{
						Bitmap bmp = GetLoadedImage(loadedBitmaps, frame.ImageResource);
						FrameImage frameImage = new FrameImage(bmp, frame);
						frameImages.Add(frameImage);
					}
					// The lowercased key matches PlayAnimation; animations whose names differ only
					// in case replace one another.
					faceAnimationIndex[animation.Name.ToLower()] = frameImages;
				}

				// All unsupported names go out in one event, one per line.
				if(alUnsupportedFiles.Count>0)
				{
					System.Text.StringBuilder sbaUnsupportedFiles = 
						new System.Text.StringBuilder();
					foreach(string stFileName in alUnsupportedFiles)
					{
						sbaUnsupportedFiles.Append(stFileName + "\r\n");
					}

					raiseOnUnsupportedFileExtensionEvent(sbaUnsupportedFiles.ToString());
				}

			}
		}

		private Bitmap GetLoadedImage(Hashtable loadedBitmapsIndex, string stFileName)
		{
			Bitmap bmp = (Bitmap)loadedBitmapsIndex[stFileName];
			if(bmp==null)
			{
				bmp = loadImage(stFileName);
				if(bmp!=null)
				{
					loadedBitmapsIndex[stFileName]=bmp;
				}
			}
			return bmp;
		}

		private Bitmap loadImage(string fileName)
		{
			Bitmap returnValue=null;

			// Null or empty names load nothing. An unsupported extension is recorded either way
			// and is loaded only when AllowUnsupportedFilesInCanvas is set.
			if(fileName!=null && fileName!="")
			{
				bool bSupportedFileExtension=supportedFileExtension(fileName);
				
				if(!bSupportedFileExtension)
				{
					alUnsupportedFiles.Add(fileName);
				}

				if( bSupportedFileExtension || AllowUnsupportedFilesInCanvas)
				{
			
					try
					{
					
						string stFullFileName = faceCurrentBasePath + fileName;
						// Nothing is read until a face path with a directory part has set the base
						// path.
						if(faceCurrentBasePath!=null && faceCurrentBasePath!="")
						{
							if(System.IO.File.Exists(stFullFileName))
							{
								// The size of characterBounds is passed along with the full file
								// path.
								returnValue = (Bitmap)Toolbox.GetImageSWFCompatible
									(stFullFileName, characterBounds.Width, characterBounds.Height);
							}
							else
							{
								sendDebugInfo ("Referenced File Not Found: " + fileName);
							}
						}
					}
					catch(Exception ex)
					{
						// Load errors are shown in a message box, and the image stays null.
						MessageBox.Show(ex.ToString());
					}
				}
			}

			return returnValue;
		}

		public bool UseDoubleBuffer
		{
			get
			{
				// Double buffering needs the flag, an existing buffer and a usable buffer;
				// otherwise painting uses the event's Graphics.
				return bUseDoubleBuffer && 
						this.graphicsDoubleBuffer != null &&
						graphicsDoubleBuffer.CanDoubleBuffer();
			}
			set
			{
				bUseDoubleBuffer = value;
			}
		}

		private bool supportedFileExtension(string stFileName)
		{
			bool bReturnValue = false;
			// The extension is taken from the last dot and lowercased. Mouth.PNG is accepted,
			// archive.tar.gz gives .gz and is rejected, and a name with no dot is rejected.
			int iLastDotIndex = stFileName.LastIndexOf(".");
			if(iLastDotIndex==-1)
			{
				return bReturnValue;
			}
			string stExtension = stFileName.Substring(iLastDotIndex).ToLower();
			foreach(string stSupportedExtension in arrSupportedExtensions)
			{
				if(stSupportedExtension == stExtension)
				{
					bReturnValue=true;
					break;
				}
			}
			return bReturnValue;
		}

		/// <summary>
		/// recreate the double buffer and invalidate
		/// </summary>
		private void recreateDoubleBuffer()
		{
			graphicsDoubleBuffer.CreateDoubleBuffer(
				this.CreateGraphics(), this.Width, this.Height);
			this.Invalidate();
		}

		/// <summary>
		/// resize the client area to be the same as the default face image size.
		/// </summary>
		/// <param name="bmp"></param>
		private void resizeCanvas(Bitmap bmp)
		{

			if (bmp != null)
			{
				int width = bmp.Width;
				int height = bmp.Height;
				if(width > 0 && height >0)
				{

					// characterBounds keeps the control's location with the bitmap's size. Setting
					// Size raises OnResize when the size changes, which rebuilds the buffer.
					characterBounds = new Rectangle(this.Location, new Size(width, height));
					this.Size = new Size(width, height);


					// Passes the new size to any OnClientResizeNeeded handler.
					if(this.OnClientResizeNeeded != null)
					{
						this.OnClientResizeNeeded(width, height);
					}
				}
			}
			else
			{
				sendDebugInfo("Bitmap passed to Resize Canvas is NULL!!!");
			}
		}

		/// <summary>
		/// Runs every 100 ms on a timer thread. Before idling starts, each tick counts toward the
		/// start delay; afterwards, toward the level's duration. Reaching the duration moves to the
		/// next level, which does nothing at the last level. characterIdling stays true across
		/// level changes, so later levels go straight to interval-timed animations.
		/// </summary>
		private void idleTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!characterIdling)
				idleTimerStartDelayTenthSecondTicks += 1;
			else
				idleTimerDurationTenthSecondTicks += 1;

			if (idleTimerDurationTenthSecondTicks >= idleTimerCurrentLevelDuration)
				changeCurrentIdleLevel(idleLevelCurrentIndex + 1);

			if (idleLevelCurrent != null)
			{
				// The start delay and the interval each fire only on the tick where the count
				// equals its target.
				if (idleTimerStartDelayTenthSecondTicks == idleTimerCurrentLevelStartDelay)
				{
					//commence idleing
					idleTimerStartDelayTenthSecondTicks = 0;
					characterIdling = true;
					playIdleAnimation();
				}

				// This compares the whole state. Only a state of exactly Animating pauses the
				// interval count, and Animating with Speaking still counts.
				if (characterIdling && characterState != CharacterState.Animating)
				{
					idleTimeIntervalTenthSecondTicks += 1;
					if (idleTimeIntervalTenthSecondTicks == idleTimerCurrentLevelInterval)
						playIdleAnimation();
				}
			}
		}

		/// <summary>
		/// Picks a name uniformly from the level's list, then restarts the interval count with a
		/// new target. MinInterval 3 and MaxInterval 6 give 30 to 59 ticks, since Random.Next
		/// excludes its upper bound. A level with no names queues nothing and leaves the interval
		/// unchanged.
		/// </summary>
		private void playIdleAnimation()
		{
			if (idleLevelCurrent.AnimationNames.Count > 0)
			{
				int idleAnimationIndex = idleRandom.Next(0, idleLevelCurrent.AnimationNames.Count);
				PlayAnimation(idleLevelCurrent.AnimationNames[idleAnimationIndex]);
				idleTimeIntervalTenthSecondTicks = 0;
				idleTimerCurrentLevelInterval = idleRandom.Next((idleLevelCurrent.MinInterval * 10), 
					(idleLevelCurrent.MaxInterval * 10));
			}
		}

		/// <summary>
		/// Starts idling over from level 0 with all counts at zero and a new Random, which
		/// changeCurrentIdleLevel and playIdleAnimation both use.
		/// </summary>
		public void ResetIdleTimer()
		{
			idleTimerStartDelayTenthSecondTicks = 0;
			idleTimerDurationTenthSecondTicks = 0;
			idleTimeIntervalTenthSecondTicks = 0;
			characterIdling = false;
			idleRandom = new Random();

			changeCurrentIdleLevel(0);

		}

		/// <summary>
		/// Indexes past the last level are ignored, so the current level stays in place. The start
		/// delay and duration are drawn in ticks: MinStartDelay 2 and MaxStartDelay 5 give 20 to 49
		/// ticks. Random.Next throws if a maximum is below its minimum.
		/// </summary>
		private void changeCurrentIdleLevel(int newIndex)
		{
			if (characterCurrent != null && characterCurrent.IdleLevels.Count > newIndex)
			{
				idleLevelCurrentIndex = newIndex;
				idleLevelCurrent = characterCurrent.IdleLevels[newIndex];

				idleTimerStartDelayTenthSecondTicks = 0;
				idleTimerCurrentLevelStartDelay = idleRandom.Next((idleLevelCurrent.MinStartDelay * 10), 
					(idleLevelCurrent.MaxStartDelay * 10));

				idleTimerDurationTenthSecondTicks = 0;
				idleTimerCurrentLevelDuration = idleRandom.Next((idleLevelCurrent.MinDuration * 10), 
					(idleLevelCurrent.MaxDuration * 10));

				sendDebugInfo("Changing Current Idle Level: " + (newIndex + 1) 
					+ ", start delay: " + (float)idleTimerCurrentLevelStartDelay/10 
					+ ", duration: " + (float)idleTimerCurrentLevelDuration/10);
			}
		}
	}
}
