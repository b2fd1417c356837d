/*
 * COM class for stored sign-in details. RegSave and RegLoad each take a registry path and a value
 * name, and IsRegSaved with the same pair returns whether details are stored there, so a caller
 * can test before loading. Clear takes no arguments.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[Guid("3709483A-7955-4019-96E0-CE96BD2EECC6")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	public class DavAuthClass : IDavAuth, DavAuth
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void Clear();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void RegSave([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void RegLoad([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern bool IsRegSaved([In][MarshalAs(UnmanagedType.BStr)] string bsRegPath, [In][MarshalAs(UnmanagedType.BStr)] string bsRegName);
	}
}
