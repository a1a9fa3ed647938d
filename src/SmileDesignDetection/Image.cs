using System.Runtime.InteropServices;

namespace SmileDesignDetection
{
    /// <summary>
    /// The native image: 16 bytes, the size that FaceImage allocates and deletes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct Image
    {
        /// <summary>
        /// The locked Format32bppArgb pixels, four bytes a pixel; they stay the Bitmap's.
        /// </summary>
        public void* pixels;
        public int height;
        public int width;
    }
}
