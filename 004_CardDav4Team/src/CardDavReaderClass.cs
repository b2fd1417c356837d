/*
 * COM class that reads contacts in bulk. ReadContactsEx returns contacts and iCloud groups
 * together through two out parameters, while ReadContacts and ReadICloudGroups each return one set
 * on its own. Progress callbacks and property lists are optional. eFlags defaults to cdrfDefault
 * (3), which is cdrfDownloadUriPhotos (1) plus cdrfCropICloudPhotos (2).
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	[Guid("1ED2C05B-7D13-448A-A186-D1B2D50D107C")]
	public class CardDavReaderClass : ICardDavReader, CardDavReader
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void ReadContactsEx([MarshalAs(UnmanagedType.Interface)] out CardDavContacts ppContacts, [MarshalAs(UnmanagedType.Interface)] out CardDavContacts ppICloudGroups, [Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavReaderProgress Progress, [Optional][In][DefaultParameterValue(ECardDavReaderFlags.cdrfDefault)][ComAliasName("CardDav4Team.ECardDavReaderFlags")] ECardDavReaderFlags eFlags, [Optional][In] Array arProps);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavContacts ReadContacts([Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavReaderProgress Progress, [Optional][In][DefaultParameterValue(ECardDavReaderFlags.cdrfDefault)][ComAliasName("CardDav4Team.ECardDavReaderFlags")] ECardDavReaderFlags eFlags, [Optional][In] Array arProps);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern CardDavContacts ReadICloudGroups([Optional][In][MarshalAs(UnmanagedType.Interface)] ICardDavReaderProgress Progress);

		/// <summary>
		/// Takes no arguments and is sent to this reader's own COM object, separate from the
		/// writer's Abort.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		public virtual extern void Abort();
	}
}
