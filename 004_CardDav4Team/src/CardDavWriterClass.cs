/*
 * COM class that writes vCards in bulk through WriteContactsEx. Only vCards is required. File
 * names, eDR (default drmNewest), the iCloud group UID and name, iCloudGroup_CreateIfNotExists
 * (default true) and a progress callback may all be omitted. Abort takes no arguments.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ComImport]
	[Guid("DFD88CCE-0C49-478B-A896-18D3A9BC329B")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavWriterClass : ICardDavWriter, CardDavWriter
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void WriteContactsEx([In] Array vCards, [Optional][In] Array vCardFilenames, [Optional][In][DefaultParameterValue(EDRMethod.drmNewest)][ComAliasName("CardDav4Team.EDRMethod")] EDRMethod eDR, [Optional][In][MarshalAs(UnmanagedType.BStr)] string iCloudGroup_UID, [Optional][In][MarshalAs(UnmanagedType.BStr)] string iCloudGroup_GroupName, [Optional][In][DefaultParameterValue(true)] bool iCloudGroup_CreateIfNotExists, [Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavWriterProgress pProgress);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		public virtual extern void Abort();
	}
}
