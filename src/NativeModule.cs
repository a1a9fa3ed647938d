using System;
using System.IO;
using System.Runtime.InteropServices;
using SmileDesignDetection;
using std;

/// <summary>
/// The native half of the mixed-mode assembly, written in C# over unmanaged memory.
/// </summary>
internal static unsafe class NativeModule
{
    /// <summary>
    /// Allocates <paramref name="size"/> bytes of unmanaged memory.
    /// </summary>
    public static void* New(int size)
    {
        return Marshal.AllocHGlobal(size).ToPointer();
    }

    /// <summary>
    /// Frees a block that <see cref="New"/> allocated.
    /// </summary>
    public static void Delete(void* pointer, int size)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }

    /// <summary>
    /// Frees a buffer of the native heap, as C's free does.
    /// </summary>
    public static void Free(sbyte* pointer)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }

    /// <summary>
    /// Builds the detection in <paramref name="detection"/> and loads the model into it.
    /// </summary>
    /// <exception cref="IOException">stasm_landmarks.txt can't be read</exception>
    public static Detection* ConstructDetection(Detection* detection, char* pathToModel)
    {
        // The folder and the file name are joined as they are, so the folder needs its trailing slash.
        string landmarks = File.ReadAllText(new string(pathToModel) + "stasm_landmarks.txt");
        detection->model = Marshal.StringToHGlobalUni(landmarks);
        return detection;
    }

    /// <summary>
    /// Frees the model that the detection holds.
    /// </summary>
    public static void DestroyDetection(Detection* detection)
    {
        Marshal.FreeHGlobal(detection->model);
        detection->model = IntPtr.Zero;
    }

    /// <summary>
    /// The number of mouth points the detection finds; FeatureDetector.SizeOfMouthArray must match it.
    /// </summary>
    public static int GetSizeMouthArray(Detection* detection)
    {
        return 10;
    }

    /// <summary>
    /// Builds the image in <paramref name="image"/> over the locked pixels, which stay the Bitmap's.
    /// </summary>
    public static Image* ConstructImage(Image* image, void* pixels, int height, int width)
    {
        image->pixels = pixels;
        image->height = height;
        image->width = width;
        return image;
    }

    /// <summary>
    /// Lets go of the pixels; the Bitmap unlocks them.
    /// </summary>
    public static void DestroyImage(Image* image)
    {
        *image = default(Image);
    }

    /// <summary>
    /// Copies one exception_ptr onto another.
    /// </summary>
    public static void __ExceptionPtrCopy(exception_ptr* target, exception_ptr* source)
    {
        *target = *source;
    }

    /// <summary>
    /// Resets the exception_ptr.
    /// </summary>
    public static void __ExceptionPtrDestroy(exception_ptr* ptr)
    {
        *ptr = default(exception_ptr);
    }
}
