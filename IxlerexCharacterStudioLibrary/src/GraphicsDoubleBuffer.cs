using System.Drawing;

namespace IxlerexCharacterStudioLibrary
{
	/// <summary>
	/// An off-screen image to draw into through g, then copied to the screen in one step.
	/// </summary>
	public class GraphicsDoubleBuffer
	{
		public Graphics g;
		private Bitmap buffer;

		/// <summary>
		/// Replaces the buffer with one of the given size, compatible with the graphics given.
		/// An empty size leaves no buffer.
		/// </summary>
		public void CreateDoubleBuffer(Graphics graphics, int width, int height)
		{
			if (g != null)
			{
				g.Dispose();
				buffer.Dispose();
				g = null;
				buffer = null;
			}
			if (width > 0 && height > 0)
			{
				buffer = new Bitmap(width, height, graphics);
				g = Graphics.FromImage(buffer);
			}
		}

		public bool CanDoubleBuffer()
		{
			return g != null;
		}

		public void Render(Graphics graphics)
		{
			graphics.DrawImageUnscaled(buffer, 0, 0);
		}
	}
}
