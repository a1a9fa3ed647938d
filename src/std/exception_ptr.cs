/*
 * Mirrors a 16-byte native exception_ptr and copies or destroys it through NativeModule calls.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal unsafe struct exception_ptr
	{
		private long __mobj;

		public static void CopyFrom(exception_ptr* target, exception_ptr* source)
		{
			// A null target makes the copy a no-op, while source is passed through unchecked.
			if (target != null)
			{
				NativeModule.__ExceptionPtrCopy(target, source);
			}
		}

		public static void Destroy(exception_ptr* ptr)
		{
			NativeModule.__ExceptionPtrDestroy(ptr);
		}
	}
}
