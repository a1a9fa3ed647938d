namespace ImageFeatureDetectionDotNet.SmileDesign
{
    /// <summary>
    /// A class to build a single level of indirection between CreateAsync and the actual asychnronous code. This is because
    /// static member functions can not be inlined which produces unmanaged wrappers in our C++/CLI library.  
    /// </summary>
    internal class CreateFunction
    {
        /// <summary>
        /// The model path is kept until Invoke runs on the worker thread.
        /// </summary>
        private string path;

        public CreateFunction(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Runs on the thread pool through CreateAsync; it builds the detector, which loads the
        /// model.
        /// </summary>
        public FeatureDetector Invoke()
        {
            return new FeatureDetector(path);
        }
    }
}
