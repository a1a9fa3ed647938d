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
    public partial class FeatureDetector : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureDetector"/> class and loads the underlying C++ model
        /// </summary>
        /// <param name="pathToModel">The path that contains stasm_landmarks.txt, with a trailing slash</param>
        /// <exception cref="ImageFeatureException">The model could not be loaded from the path</exception>
        internal unsafe FeatureDetector(string pathToModel)
        {
            using (var context = new msclr.interop.marshal_context())
            {
                char* path;
                context._clean_up_list.AddLast(new msclr.interop.MarshaledString(&path, pathToModel));

                // The 8 passed here must match the size given to Delete in the catch block and in
                // Dispose.
                var detection = (Detection*)NativeModule.New(8);
                try
                {
                    _detection = NativeModule.ConstructDetection(detection, path);
                }
                catch (Exception exception)
                {
                    NativeModule.Delete(detection, 8);
                    throw new ImageFeatureException("The model could not be loaded from " + pathToModel, exception);
                }
            }

            GC.KeepAlive(this);
        }

        public unsafe int GetSizeMouthArray()
        {
            return NativeModule.GetSizeMouthArray(_detection);
        }
    }
}
