using System;
using System.Runtime.InteropServices;

namespace SmileDesignDetection
{
    /// <summary>
    /// The native detection object: 8 bytes, the size that FeatureDetector allocates and deletes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Detection
    {
        /// <summary>
        /// The loaded model, a copy of stasm_landmarks.txt in unmanaged memory.
        /// </summary>
        public IntPtr model;
    }
}
