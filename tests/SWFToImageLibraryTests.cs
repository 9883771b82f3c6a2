/*
 * Two tests render the sample SWF through SWFToImageIndex, each calling InitLibrary first. One
 * checks that the bitmap has the size asked for and that its centre pixel has zero alpha. The
 * other checks that a path already rendered returns the cached image.
 */
using System.Drawing;
using System.IO;
using SWFToImageLibrary;
using Xunit;

namespace Tests
{
	public class SWFToImageLibraryTests
	{
		/// <summary>
		/// A copy of the sample under a new path, as the library caches images by path.
		/// </summary>
		string CopyOfSample()
		{
			// A random file name gives each test its own path, so one test's cached image cannot
			// answer another's call.
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".swf");
			File.Copy(Samples.PathOf("sample.swf"), path);
			return path;
		}

		[Fact]
		public void RendersTheSizeAskedForWithWhiteTransparent()
		{
			SWFToImageIndex.InitLibrary();
			Bitmap image = (Bitmap)SWFToImageIndex.GetImageFromSWF(CopyOfSample(), 30, 20);

			Assert.Equal(new Size(30, 20), image.Size);
			Assert.Equal(0, image.GetPixel(15, 10).A);
		}

		[Fact]
		public void ASecondCallForThePathReturnsTheFirstImage()
		{
			SWFToImageIndex.InitLibrary();
			string path = CopyOfSample();
			Image first = SWFToImageIndex.GetImageFromSWF(path, 30, 20);

			// The second call asks for a different size yet must return the same object, so cached
			// entries ignore the size.
			Assert.Same(first, SWFToImageIndex.GetImageFromSWF(path, 60, 40));
		}
	}
}
