using System;

/// <summary>
/// Carries a message and, optionally, the exception that caused it.
/// </summary>
public class ImageFeatureException : Exception
{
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
