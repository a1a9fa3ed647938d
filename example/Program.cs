/*
 * Loads the detection model from the folder named first, whose path needs its trailing slash,
 * wraps the image file named second, and prints the mouth array size and the image's dimensions.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using ImageFeatureDetectionDotNet.SmileDesign;

namespace Example
{
    /// <summary>
    /// Usage: Example.exe MODEL_FOLDER/ IMAGE_FILE
    /// </summary>
    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            // The using blocks dispose in reverse order, so the FaceImage lets go of the bitmap's
            // locked bits before the bitmap is disposed.
            using (var detector = await FeatureDetector.CreateAsync(args[0]))
            using (var bitmap = new Bitmap(args[1]))
            using (var image = new FeatureDetector.FaceImage(bitmap))
            {
                Console.WriteLine("Mouth array size: " + detector.GetSizeMouthArray());
                Console.WriteLine("Image: " + image.Width + " x " + image.Height);
            }
        }
    }
}
