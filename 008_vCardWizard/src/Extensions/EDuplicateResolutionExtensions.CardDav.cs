/*
 * The duplicate-resolution choice in the CardDAV engine's terms, apart from the other mappings so
 * that the iCloud and Google services build with that engine alone.
 */
using System;

namespace vCardWizard.Extensions
{
    public static partial class EDuplicateResolutionExtensions
    {
        /// <summary> Gets the corresponding <see cref="CardDav4Team.EDRMethod"/>. </summary>
        /// <param name="eDR"> Current <see cref="EDuplicateResolution"/>. </param>
        /// <returns> Returns the <see cref="CardDav4Team.EDRMethod"/> for the current <see cref="EDuplicateResolution"/>. </returns>
        public static CardDav4Team.EDRMethod ToCardDavEnum(this EDuplicateResolution eDR)
        {
            // Same three-way mapping as ToCardRdoEnum, into CardDav4Team.EDRMethod.
            switch (eDR)
            {
                case EDuplicateResolution.DoNotImport:
                    return CardDav4Team.EDRMethod.DoNotImport;

                case EDuplicateResolution.KeepNewest:
                    return CardDav4Team.EDRMethod.KeepNewest;

                case EDuplicateResolution.TransferAll:
                    return CardDav4Team.EDRMethod.TransferAll;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
