using System.Collections.Generic;

namespace IxlerexCharacterStudioLibrary
{
	/// <summary>
	/// Frames played in order, then the animation named by ReturnAnimationName, if any.
	/// </summary>
	public class Animation
	{
		public string Name;
		public FrameList AnimationFrames = new FrameList();
		public bool EnableFrameSpeaking;
		public bool FirstFrameUnderlay;
		public bool HoldLastFrameForSpeak;
		public string ReturnAnimationName;
	}

	public class AnimationList : List<Animation>
	{
	}

	/// <summary>
	/// One image file, relative to the face file, shown for Duration hundredths of a second, with
	/// the viseme group that speech uses meanwhile.
	/// </summary>
	public class Frame
	{
		public string ImageResource;
		public int Duration;
		public string VisemeGroupName;
	}

	public class FrameList : List<Frame>
	{
	}
}
