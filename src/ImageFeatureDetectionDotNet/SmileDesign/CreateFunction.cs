namespace ImageFeatureDetectionDotNet.SmileDesign
{
    /// <summary>
    /// Holds the model path so Task.Run can call a parameterless Invoke.
    /// </summary>
    internal class CreateFunction
    {
        private string path;

        public CreateFunction(string path)
        {
            this.path = path;
        }

        public FeatureDetector Invoke()
        {
            return new FeatureDetector(path);
        }
    }
}
