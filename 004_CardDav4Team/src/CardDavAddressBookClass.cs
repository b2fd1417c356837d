/*
 * COM class for one address book; its own member, ToString, goes to the component through dispatch
 * ID 10 and returns a BSTR, in one line or several lines depending on bMultiLine.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ComImport]
	[Guid("0A6881C9-176C-4029-A97F-6CFAAA81D18C")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavAddressBookClass : ICardDavAddressBook, CardDavAddressBook
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string ToString([In] bool bMultiLine);
	}
}
