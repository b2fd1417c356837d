/*
 * Reader flags; cdrfDefault (3) is cdrfDownloadUriPhotos (1) plus cdrfCropICloudPhotos (2).
 */
namespace CardDav4Team
{
	public enum ECardDavReaderFlags
	{
		cdrfNone = 0,
		cdrfDownloadUriPhotos = 1,
		cdrfCropICloudPhotos = 2,
		cdrfDefault = 3,
		ToExportVCardsOnly = cdrfNone,
		ToDonwloadVCardPhotos = cdrfDownloadUriPhotos
	}
}
