/*
 * Static wrappers over a four-byte native struct: CopyFrom passes both pointers to Module1.Copy
 * and Release passes the cell to Module1.Clear.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace ATL
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	[NativeCppClass]
	internal struct NativeCell
	{
		[SpecialName]
		public static unsafe void CopyFrom(NativeCell* target, NativeCell* source)
		{
			Module1.Copy(target, source);
		}

		[SpecialName]
		public static unsafe void Release(NativeCell* cell)
		{
			Module1.Clear(cell);
		}
	}
}
