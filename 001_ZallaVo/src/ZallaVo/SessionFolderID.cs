/*
 * Identifies an EWS folder by its Exchange id, an optional well-known name and the well-known name
 * of its root. It converts to and from a dotted string "known.root.id", where each well-known name
 * is written as its integer enum value and an absent part is left empty. ewsId builds the FolderId
 * used for EWS calls, and IsPublic classifies the folder by its root or by its own well-known
 * name.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace ZallaVo
{
    /// <summary>
    /// EWS folder identification
    /// </summary>
    internal class SessionFolderID
    {
        private string m_id;
        private WellKnownFolderName? m_peKnownName;
        private WellKnownFolderName? m_peRootKnownName;

        public string id { get { return m_id; } internal set { m_id = value; } }
        public FolderId ewsId { get { return CreateEwsId(); } }
        public WellKnownFolderName? KnownName { get { return m_peKnownName; } set { m_peKnownName = value; } }
        public WellKnownFolderName? RootKnownName { get { return m_peRootKnownName; } set { m_peRootKnownName = value; } }

        /// <summary>
        /// constructor
        /// </summary>
        public SessionFolderID(string id, WellKnownFolderName? peKnownName, WellKnownFolderName? peRootKnownName)
        {
            m_id = id;
            m_peKnownName = peKnownName;
            m_peRootKnownName = peRootKnownName;
        }

        public bool? IsPublic
        {
            get
            {
                // The root decides when it is known; otherwise the folder's own name counts only
                // if it is one of the two roots, and anything else gives null (unknown).
                if (m_peRootKnownName.HasValue)
                    return m_peRootKnownName.Value == WellKnownFolderName.PublicFoldersRoot;

                if (!m_peKnownName.HasValue)
                    return null;

                if (m_peKnownName.Value == WellKnownFolderName.PublicFoldersRoot)
                    return true;

                if (m_peKnownName.Value == WellKnownFolderName.MsgFolderRoot)
                    return false;

                return null;
            }
        }
        public override string ToString()
        {
            // An absent part becomes an empty segment, which FromString reads back as null, so the
            // string round-trips.
            return string.Format("{0}.{1}.{2}",
                (m_peKnownName == null ?  "" : ((int)m_peKnownName.Value).ToString()),
                (m_peRootKnownName == null ? "" : ((int)m_peRootKnownName.Value).ToString()), 
                (m_id ?? string.Empty));
        }
        public static SessionFolderID FromString(string sFolderID)
        {
            if( sFolderID == null)
                return null;
            // Only the first two dots split the string, so an id that contains dots stays whole in
            // the third part.
            int i1 = sFolderID.IndexOf('.');
            int i2 = i1 < 0 ? -1 : sFolderID.IndexOf('.', i1 + 1);
            string[] arStrings = null;
            WellKnownFolderName? peKnownName = null;
            WellKnownFolderName? peRootKnownName = null;
            // Fewer than two dots is not a valid string and gives null.
            if( i1 < 0 || i2 < 0)
                return null;
            arStrings = new string[3];

            arStrings[0] = i1 == 0 ? null : sFolderID.Substring(0, i1);
            arStrings[1] = (i2 - i1 - 1) == 0 ? null : sFolderID.Substring(i1+1, i2 - i1 - 1);
            arStrings[2] = i2 == sFolderID.Length - 1 ? null : sFolderID.Substring(i2+1);

            if (arStrings[0] != null)
            {
                int intKnownValue = -1;
                if (!int.TryParse(arStrings[0], out intKnownValue))
                    return null;
                // The parsed number is cast to the enum as it is.
                peKnownName = (WellKnownFolderName)intKnownValue;
            }
            if (arStrings[1] != null)
            {
                int intKnownValue = -1;
                if (!int.TryParse(arStrings[1], out intKnownValue))
                    return null;
                peRootKnownName = (WellKnownFolderName)intKnownValue;
            }
            string id = arStrings[2];
            // Rejects a string with neither an id nor a well-known name, since no EWS FolderId
            // could be built from it.
            if (id == null && peKnownName == null)
                return null;
            return new SessionFolderID(id, peKnownName, peRootKnownName);
        }

        private FolderId CreateEwsId()
        {
            // The id is preferred over the well-known name; an object that has neither throws when
            // ewsId is read.
            if (!String.IsNullOrEmpty(m_id))
                return new FolderId(m_id);
            if (m_peKnownName.HasValue)
                return new FolderId(m_peKnownName.Value);
            throw new Exception("SessionFolderID is invalid");
        }
    }
}
