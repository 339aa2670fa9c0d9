// Stand-in for the module's native ATL helpers called by ATL.NativeCell.
using ATL;

internal static class Module1
{
	// Copies the source cell's 4 bytes into target.
	internal static unsafe void Copy(NativeCell* target, NativeCell* source)
	{
		*(uint*)target = *(uint*)source;
	}

	// Clears the cell's 4 bytes.
	internal static unsafe void Clear(NativeCell* cell)
	{
		*(uint*)cell = 0;
	}
}
