// Stand-in for SWFToImage, a commercial COM component that renders Flash files to images: Execute
// reads the .swf file and renders a blank white image of the size asked for, kept as PNG bytes.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SWFToImage
{
	public class SWFToImageObjectClass
	{
		public string InputSWFFileName;
		public int ImageWidth = 550;
		public int ImageHeight = 400;
		public object BinaryImage;
		public int BinaryImageSize;

		/// <summary>
		/// Checks no key: the library counts as initialized.
		/// </summary>
		public void InitLibrary(string name, string key)
		{
		}

		public void Execute()
		{
			File.ReadAllBytes(InputSWFFileName);
			using (Bitmap bitmap = new Bitmap(ImageWidth, ImageHeight))
			using (MemoryStream stream = new MemoryStream())
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
					graphics.Clear(Color.White);
				bitmap.Save(stream, ImageFormat.Png);
				byte[] bytes = stream.ToArray();
				BinaryImage = bytes;
				BinaryImageSize = bytes.Length;
			}
		}
	}
}
