/*
 * COM class for one listed item; GetNameExtFromURL, dispatch ID 11, returns a string taken from
 * its URL, with EnsureExt defaulting to true.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ComImport]
	[Guid("E7F35839-4E56-4E61-8497-DA7E3E032EBC")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavItemClass : ICardDavItem, CardDavItem
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetNameExtFromURL([In] bool EnsureExt = true);
	}
}
