/*
 * Exception type for image feature failures, with optional message and inner cause.
 */
using System;

public class ImageFeatureException : Exception
{
    /// <summary>
    /// FeatureDetector's constructor uses this to wrap native model load failures, keeping the
    /// original exception.
    /// </summary>
    public ImageFeatureException(string message, Exception exception) : base(message, exception)
    {
    }

    public ImageFeatureException(string message) : base(message)
    {
    }

    public ImageFeatureException()
    {
    }
}
