using std;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using msclr;

namespace ImageFeatureDetectionDotNet.SmileDesign
{
    /// <summary>
    /// Used to detect smile design features from an image ie. lines identifying the smile curve, midline etc
    /// </summary>
    public unsafe partial class FeatureDetector : IDisposable
    {

        /// <summary>
        /// Asynchronously creates a new instance of the feature detector Object and initializes the underlying C++ model
        /// </summary>
        /// <param name="pathToModel">The path to model.</param>
        /// <remarks>The path to the model is the path that contains the contains the model and stasm_landmarks.txt and must have a trailing slash '\'</remarks>
        public static Task<FeatureDetector> CreateAsync(string pathToModel)
        {
            // The model loads on a thread-pool thread, so a caller awaiting this is not blocked; a
            // failure in the constructor surfaces as a faulted task.
            return Task.Run(new CreateFunction(pathToModel).Invoke);
        }

        /// <summary>
        /// An image that is used for performing feature detection
        /// </summary>
        public class FaceImage : IDisposable
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="FaceImage"/> class with the bitmap representation of the image
            /// </summary>
            /// <param name="bitMap">C# bitmap representing the image</param>
            public FaceImage(Bitmap bitMap)
            {
                _bitMap = bitMap;

                var rectangle = new Rectangle(0, 0, bitMap.Width, bitMap.Height);

                // The bits stay locked for the life of this object because the native image reads
                // straight from Scan0; they are unlocked only in Dispose(true).
                _bitMapData = _bitMap.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                // The 16 passed here must match the size given to Delete in the catch block and in
                // ReleaseImage.
                var image = (SmileDesignDetection.Image*)NativeModule.New(16);
                try
                {
                    // If allocation returned null, _sdImage stays null and ReleaseImage skips the
                    // native teardown.
                    _sdImage = image != null
                        ? NativeModule.ConstructImage(image, _bitMapData.Scan0.ToPointer(), _bitMapData.Height, _bitMapData.Width)
                        : null;
                }
                catch
                {
                    // Construction failed, so only the raw allocation is freed; DestroyImage is
                    // not called on an object that was never built.
                    NativeModule.Delete(image, 16);
                    throw;
                }

                // Keeps this instance reachable until the native call above has finished, so the
                // finalizer cannot free the image while it is in use.
                GC.KeepAlive(this);
            }

            ~FaceImage()
            {
                Dispose(false);
            }

            #region Fields

            private SmileDesignDetection.Image* _sdImage;
            private readonly Bitmap _bitMap;
            private BitmapData _bitMapData;
            private bool disposed;

            #endregion

            #region Properties

            /// <summary>
            /// Gets the width of the image
            /// </summary>
            public int Width
            {
                get { return _bitMap.Width; }
            }

            /// <summary>
            /// Gets the height of the image.
            /// </summary>
            public int Height
            {
                get { return _bitMap.Height; }
            }

            /// <summary>
            /// Gets the underlying C++ image representation
            /// </summary>
            internal SmileDesignDetection.Image* SdImage
            {
                get { return _sdImage; }
            }

            #endregion

            #region Disposal

            /// <summary>
            /// Lets native access violations raised during teardown reach this method instead of
            /// being skipped past it.
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The disposed flag guards only the managed path; a second Dispose call would
                    // otherwise unlock the bits twice.
                    if (!disposed)
                    {
                        ReleaseImage();

                        // Dispose C# resources that cannot be finalized
                        _bitMap.UnlockBits(_bitMapData);

                        disposed = true;
                    }
                }
                else
                {
                    // The finalizer frees only native memory; the Bitmap is a managed object and
                    // may already be finalized, so it is not touched here.
                    ReleaseImage();
                }
            }

            /// <summary>
            /// Frees the native image with the same 16-byte size it was allocated with.
            /// </summary>
            private void ReleaseImage()
            {
                if (_sdImage != null)
                {
                    NativeModule.DestroyImage(_sdImage);
                    NativeModule.Delete(_sdImage, 16);
                }

                GC.KeepAlive(this);
            }

            /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
            /// <remarks>This method calls the protected Dispose method passing in true.</remarks>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        /// <summary>
        /// The number of expected mouth points in every face image used or returned by the search function.
        /// </summary>
        /// <remarks>If this value is changed then the underlying C++ code will need to be changed also</remarks>
        public static int SizeOfMouthArray = 10;

        /// <summary>
        /// Represents a Point in a two dimensional space
        /// </summary>
        public struct Point
        {
            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public int x;
            public int y;
        }

        #region Fields

        /// <summary>
        /// Holds the native detector; it is set back to null once freed so that a later Dispose or
        /// the finalizer does nothing.
        /// </summary>
        private SmileDesignDetection.Detection* _detection;

        #endregion

        #region Disposal

        ~FeatureDetector()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">Indicates whether this was called as part of a Dispose method</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // For both dispose and finalize release the native detection object
            if (_detection != null)
            {
                NativeModule.DestroyDetection(_detection);
                // The 8 must match the size of the allocation that holds the native detection
                // object.
                NativeModule.Delete(_detection, 8);
                _detection = null;
            }

            // Stops the finalizer from running while the native destroy call is still in progress.
            GC.KeepAlive(this);
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        /// <remarks>This method calls the protected Dispose method passing in true.</remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }

}
