/*
 * The duplicate-resolution choice in the Outlook contact engine's terms, apart from the other
 * mappings so that the Outlook service builds with that engine alone.
 */
using System;
using CardRdo4Team;

namespace vCardWizard.Extensions
{
    public static partial class EDuplicateResolutionExtensions
    {
        /// <summary> Gets the corresponding <see cref="EConflictResolution"/> </summary>
        /// <param name="eDR"> Current <see cref="EDuplicateResolution"/>. </param>
        /// <returns> Returns the <see cref="EConflictResolution"/> for the current <see cref="EDuplicateResolution"/>. </returns>
        public static EConflictResolution ToCardRdoEnum(this EDuplicateResolution eDR)
        {
            // Maps each member to the target member of the same name. The three target enums
            // belong to different libraries, so all three methods must be kept in step when
            // EDuplicateResolution gains a member.
            switch (eDR)
            {
                case EDuplicateResolution.DoNotImport:
                    return EConflictResolution.DoNotImport;

                case EDuplicateResolution.TransferAll:
                    return EConflictResolution.TransferAll;

                case EDuplicateResolution.KeepNewest:
                    return EConflictResolution.KeepNewest;

                default:
                    // Any value without a case, such as a newly added member or a cast integer,
                    // throws NotSupportedException.
                    throw new NotSupportedException();
            }
        }
    }
}
