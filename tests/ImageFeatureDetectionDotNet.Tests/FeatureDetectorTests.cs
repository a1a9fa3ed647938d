/*
 * Each test gets a fresh temporary folder holding a two-line stasm_landmarks.txt, created in the
 * constructor and deleted in Dispose, which xUnit calls after each test. The tests check model
 * loading, the trailing-separator rule for the model path, and that FaceImage holds the bitmap's
 * bits locked until disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using ImageFeatureDetectionDotNet.SmileDesign;
using Xunit;

namespace ImageFeatureDetectionDotNet.Tests
{
    public class FeatureDetectorTests : IDisposable
    {
        private readonly string _modelFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FeatureDetectorTests()
        {
            Directory.CreateDirectory(_modelFolder);
            File.WriteAllLines(Path.Combine(_modelFolder, "stasm_landmarks.txt"), new[] { "MouthLeftCorner", "MouthRightCorner" });
        }

        public void Dispose()
        {
            Directory.Delete(_modelFolder, true);
        }

        [Fact]
        public async Task CreateAsyncLoadsTheModelAndTellsTheMouthArraySize()
        {
            // The separator is required because the model file name is appended to this path as it
            // stands.
            var detector = await FeatureDetector.CreateAsync(_modelFolder + Path.DirectorySeparatorChar);

            Assert.Equal(FeatureDetector.SizeOfMouthArray, detector.GetSizeMouthArray());

            detector.Dispose();
            detector.Dispose();
        }

        [Fact]
        public async Task CreateAsyncFaultsWhenThePathHasNoTrailingSeparator()
        {
            // Without it the file name is glued onto the folder name, naming a file that doesn't
            // exist.
            var exception = await Assert.ThrowsAsync<ImageFeatureException>(() => FeatureDetector.CreateAsync(_modelFolder));

            Assert.IsType<FileNotFoundException>(exception.InnerException);
        }

        [Fact]
        public void FaceImageKeepsTheBitsLockedUntilDisposed()
        {
            using (var bitmap = new Bitmap(3, 2))
            {
                var rectangle = new Rectangle(0, 0, 3, 2);
                var image = new FeatureDetector.FaceImage(bitmap);

                Assert.Equal(3, image.Width);
                Assert.Equal(2, image.Height);
                // While FaceImage holds the bits, a second lock throws.
                Assert.Throws<InvalidOperationException>(() => bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb));

                image.Dispose();
                image.Dispose();
                // Locking again now succeeds, so Dispose unlocked the bits, and the second Dispose
                // above didn't throw.
                bitmap.UnlockBits(bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb));
            }
        }
    }
}
