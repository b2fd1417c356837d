/*
 * COM class for one contact. GetNameExtFromURL returns a string taken from the contact URL, with
 * EnsureExt defaulting to true, and GetVCardAsText defaults to code page 65001, the UTF-8 code
 * page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ComImport]
	[Guid("B69D07F5-D661-4536-917B-3A553551A8A1")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavContactClass : ICardDavContact, CardDavContact
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetNameExtFromURL([In] bool EnsureExt = true);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(31)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetVCardAsText([In] int nCodePage = 65001);
	}
}
