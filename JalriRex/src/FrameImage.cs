/*
 * Pairs a loaded bitmap with the frame description it came from, so playback can read both.
 */
using System.Drawing; //for Bitmap

using IxlerexCharacterStudioLibrary;

namespace JalriRex
{
	public class FrameImage
	{
		public System.Drawing.Bitmap ImageBitmap;
		public Frame BaseFrameObject;
		
		public FrameImage(Bitmap srcBmp, Frame baseObject)
		{
			ImageBitmap = srcBmp;
			BaseFrameObject = baseObject;
		}
	
	}
}
