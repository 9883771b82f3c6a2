using System.Drawing;
using System.IO;
using SWFToImageLibrary;

namespace IxlerexCharacterStudioLibrary
{
	public class Toolbox
	{
		/// <summary>
		/// Loads an image file; a .swf file is rendered at the given size.
		/// </summary>
		public static Image GetImageSWFCompatible(string stPath, int width, int height)
		{
			if (Path.GetExtension(stPath).ToLower() == ".swf")
			{
				SWFToImageIndex.InitLibrary();
				return SWFToImageIndex.GetImageFromSWF(stPath, width, height);
			}
			return new Bitmap(stPath);
		}
	}
}
