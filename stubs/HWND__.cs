// Stand-in for the Win32 window handle struct (HWND__) that NetTcpServeur.hDlg points to.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
}
