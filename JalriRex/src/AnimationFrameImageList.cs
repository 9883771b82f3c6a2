using System.Collections;

using IxlerexCharacterStudioLibrary;

namespace JalriRex
{
	/// <summary>
	/// The frame images of an animation, in order, together with the animation they were loaded from.
	/// </summary>
	public class AnimationFrameImageList : ArrayList
	{
		/// <summary>
		/// Holds the animation settings the frames were loaded for, such as hold-last-frame,
		/// speaking and the return animation.
		/// </summary>
		public Animation BaseAnimationObject;

		public AnimationFrameImageList(Animation baseAnimationObject, int initialSize) : base(initialSize)
		{
			BaseAnimationObject = baseAnimationObject;

		}

		/// <summary>
		/// Items added through ArrayList.Add that are not FrameImage make this cast throw.
		/// </summary>
		public new FrameImage this[int index]
		{
			get{return (FrameImage)base[index];}
			set{base[index] =  value;}
		}
	}
}
