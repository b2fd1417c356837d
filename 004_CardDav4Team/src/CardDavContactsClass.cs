/*
 * COM class for a set of contacts with three bulk readers: an href array, the vCards as an array
 * and the vCards as a string. By default they append a zero at the end, ensure CR LF line ends and
 * use code page 65001, which is UTF-8.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("03F2123F-C5E3-440C-A881-6F3670E88421")]
	public class CardDavContactsClass : ICardDavContacts, CardDavContacts
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern Array GetHrefArray();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		public virtual extern Array GetVCardsAsBinary([In] bool AppendZeroAtEnd = true, [In] bool bEnsureCrLf = true);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetVCardsAsText([In] int nCodePage = 65001, [In] bool bEnsureCrLf = true);
	}
}
