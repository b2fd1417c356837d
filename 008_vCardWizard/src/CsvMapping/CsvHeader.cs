/*
 * Describes one CSV column header by its numeric code. The constructor first sets the display name
 * to the inner name. For grouped codes it replaces that name with one built by CsvTools from the
 * group and property codes, marks the plain property as hidden, and copies the known type names.
 * The group properties decode Code again on every read, and ToString returns Name so lists show
 * it.
 */
using CardConverter4Team;
using System;
using System.Collections.Generic;

namespace vCardWizard.CsvMapping
{
    internal class CsvHeader
    {
        public int        Code            { get; private set; }
        public string     InnerName       { get; private set; }
        public string     Name            { get; private set; }
        public bool       IsGrouped       { get { return CsvTools.IsGroupedHeader( this.Code ); } }
        public ECsvHeaderGroup GroupCode       { get { return   CsvTools.GetGroupCode(this.Code); } }
        public ECsvHeaderGroupProp GroupPropCode   { get { return   CsvTools.GetGroupPropCode( this.Code); } }
        public string     GroupName       { get { return CsvTools.GroupCode2Name( CsvTools.GetGroupCode(this.Code)); } }
        public string     GroupPropName   { get { return CsvTools.GroupPropCode2Name( CsvTools.GetGroupPropCode(this.Code) ); } }
        public bool       IsHidden        { get; private set; }
        public List<String>       GroupKnownTypes { get; private set; }
        public int        GroupKnownTypesCount { get { return GroupKnownTypes == null ? 0 : GroupKnownTypes.Count; } }
     
        public CsvHeader( int code, string innerName, string[] groupKnownTypes = null )
        {
            Code = code;
            InnerName = innerName;
            Name = innerName;
            IsHidden = false;
            GroupKnownTypes = new List<string>();

            if ( IsGrouped )
            {
                Name = CsvTools.BuildHeaderDisplayName( GroupCode, GroupPropCode );
                IsHidden = GroupPropCode == ECsvHeaderGroupProp.Plain; // 0=Plain
                // For a non-grouped code, groupKnownTypes is ignored and GroupKnownTypes stays
                // empty; a null array also leaves it empty.
                if ( groupKnownTypes != null )
                    for ( int i = 0; i < groupKnownTypes.Length; i++ )
                        GroupKnownTypes.Add( groupKnownTypes[ i ] );
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
