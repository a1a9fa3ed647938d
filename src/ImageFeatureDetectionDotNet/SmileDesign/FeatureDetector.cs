using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SmileDesignDetection;
using Image = SmileDesignDetection.Image;

namespace ImageFeatureDetectionDotNet.SmileDesign
{
    /// <summary>
    /// Owns one native Detection object, which Dispose and the finalizer both free through Delete.
    /// </summary>
    public class FeatureDetector : IDisposable
    {
        unsafe private Detection* _detection;

        /// <summary>
        /// Builds the detector on a thread-pool thread, so loading the model does not block the
        /// caller.
        /// </summary>
        public static Task<FeatureDetector> CreateAsync(string pathToModel) 
        {
            var createFunction = new CreateFunction(pathToModel);
            return Task.Run(createFunction.Invoke);
        }

        ~FeatureDetector() 
        {
            Delete();
        }

        private void Delete()
        {
            unsafe
            {
                if (_detection != null) 
                {
                    // Destroy runs before Delete so the object's teardown happens while its
                    // 16-byte block is still allocated.
                    NativeMethods.DestroyDetection(_detection);
                    NativeMethods.Delete(_detection, 16);
                    // With the pointer nulled, a later call to Delete frees nothing twice.
                    _detection = null;
                }
            }
        }

        public unsafe int GetSizeMouthArray()
        {
            return NativeMethods.GetSizeMouthArray(_detection);
        }

        public class FaceImage : IDisposable
        {
            unsafe private Image* _sdImage;
            private Bitmap _bitMap;
            private BitmapData _bitMapData;
            private Boolean disposed = false;

            public unsafe FaceImage(Bitmap bitMap)
            {
                _bitMap = bitMap;

                var rect = new Rectangle(0, 0, bitMap.Width, bitMap.Height);
                // Format32bppArgb gives the native image four bytes per pixel, and the pixels stay
                // locked until Unlock.
                _bitMapData = _bitMap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var memory = (Image*)NativeMethods.New(16);
                try
                {
                    // If allocation returns null, _sdImage stays null and DeleteSdImage skips it.
                    _sdImage = memory != null ? NativeMethods.CreateImage(memory, (void*)_bitMapData.Scan0, _bitMapData.Height, _bitMapData.Width) : null;
                }
                catch
                {
                    // No _sdImage points at the block yet, so it is freed here.
                    NativeMethods.Delete(memory, 16);
                    throw;
                }
            }

            ~FaceImage() 
            {
                DeleteSdImage();
            }

            public int Width { get { return _bitMap.Width; } }
            public int Height { get { return _bitMap.Height; } }
            internal unsafe Image* SdImage { get { return _sdImage; } }

            private void Unlock()
            {
                // The flag keeps UnlockBits from running a second time.
                if (!disposed) 
                {
                    DeleteSdImage();
                    _bitMap.UnlockBits(_bitMapData);
                    disposed = true;
                }
            }

            private unsafe void DeleteSdImage()
            {
                if (_sdImage != null) 
                {
                    NativeMethods.DestroyImage(_sdImage);
                    NativeMethods.Delete(_sdImage, 16);
                }
            }

            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                // Only the Dispose path touches the managed Bitmap, which may already be finalized
                // when the finalizer runs.
                if (disposing)
                    Unlock();
                else
                    DeleteSdImage();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			Delete();
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public struct Point
        {
            public int x;
            public int y;
            public Point(int x, int y) { this.x = x; this.y = y; }
        }
    }
}
