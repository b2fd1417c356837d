/*
 * The duplicate-resolution choice in the contact engine's terms, apart from the other mappings so
 * that the file services build with the engine alone.
 */
using System;

namespace vCardWizard.Extensions
{
    public static partial class EDuplicateResolutionExtensions
    {
        /// <summary> Gets the corresponding <see cref="CardConverter4Team.EDRMethod"/> </summary>
        /// <param name="eDR"> Current <see cref="EDuplicateResolution"/>. </param>
        /// <returns> Returns the <see cref="CardConverter4Team.EDRMethod"/> for the current <see cref="EDuplicateResolution"/>. </returns>
        public static CardConverter4Team.EDRMethod ToCardConvertorEnum(this EDuplicateResolution eDR)
        {
            // Same mapping again, into CardConverter4Team.EDRMethod; unmapped values throw.
            switch (eDR)
            {
                case EDuplicateResolution.DoNotImport:
                    return CardConverter4Team.EDRMethod.DoNotImport;

                case EDuplicateResolution.KeepNewest:
                    return CardConverter4Team.EDRMethod.KeepNewest;

                case EDuplicateResolution.TransferAll:
                    return CardConverter4Team.EDRMethod.TransferAll;

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
