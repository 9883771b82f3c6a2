/*
 * Converts SWF files to bitmaps through one shared converter and caches each bitmap by its file
 * path. InitLibrary must run before GetImageFromSWF, since only it creates the converter.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

namespace SWFToImageLibrary
{
    public class SWFToImageIndex
    {
        private static SWFToImage.SWFToImageObjectClass swfToImage = null;
        /// <summary>
        /// Keyed by path alone, so a cached image is returned even when later calls ask for another
        /// size.
        /// </summary>
        private static System.Collections.Hashtable swfFileImageIndex = new System.Collections.Hashtable();

        public static void InitLibrary()
        {
            if (swfToImage == null)
            {
                swfToImage = new SWFToImage.SWFToImageObjectClass();
                swfToImage.InitLibrary("WebLicenseA", "XXXX-XXXX-XXXX-XXXX");
            }
        }

        public static Image GetImageFromSWF(string stFullSWFFilePath, 
            int imageWidth, int imageHeight)
        {
            if (!swfFileImageIndex.ContainsKey(stFullSWFFilePath))
            {
                // Execute conversion, output to memory
                swfToImage.InputSWFFileName = stFullSWFFilePath;

                // The converter is shared, so a zero or negative size keeps whatever width or
                // height an earlier call set.
                if (imageWidth > 0)
                {
                    swfToImage.ImageWidth = imageWidth;
                }
                if (imageHeight > 0)
                {
                    swfToImage.ImageHeight = imageHeight;
                }

                swfToImage.Execute();

                byte[] bytes = new byte[swfToImage.BinaryImageSize];
                ((Array)swfToImage.BinaryImage).CopyTo(bytes, 0);

                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                Bitmap image = (Bitmap)Image.FromStream(ms);
                // Every pure white pixel becomes transparent, including white inside the drawing.
                image.MakeTransparent(Color.White);

                swfFileImageIndex[stFullSWFFilePath] = image;
            }
            return ((Image)swfFileImageIndex[stFullSWFFilePath]);
        }                
    }
}
