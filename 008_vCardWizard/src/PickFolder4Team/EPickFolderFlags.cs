using System;

namespace PickFolder4Team
{
    [Flags]
    enum EPickFolderFlags
    {
        //filters 
        pffAllowMails = 0x1,
        pffAllowAppointments = 0x2,
        pffAllowContacts = 0x4,
        pffAllowTasks = 0x8,
        pffAllowJournals = 0x10,
        pffAllowNotes = 0x20,
        pffAllowPosts = 0x40,
        pffAllowDistLists = 0x80,
        pffAllowAll = 0xff, //all store types 
        pffRestrictMails = 0x100,
        pffRestrictAppointments = 0x200,
        pffRestrictContacts = 0x400,
        pffRestrictTasks = 0x800,
        pffRestrictJournals = 0x1000,
        pffRestrictNotes = 0x2000,
        pffRestrictPosts = 0x4000,
        pffRestrictDistLists = 0x8000,
        pffRestrictAll = 0xff00,

        //single/multi select 
        pffMultiSelect = 0x10000,
        pffMultiSelectResetOtherFolders = 0x20000,

        //additional features 
        pffHideDeletedItems = 0x40000,      //hide deleted items 
        pffShowNewButton = 0x80000,       //show 'New' button 
        pffDontAllowDeletedItems = 0x200000,    //don't select deleted items 
        pffDontAllowRootFolders = 0x400000,     //don't allow to select root folder(AKA IPM_SUBTREE) 
        pffShowSyncIssues = 0x800000,       //show 'Sync issues' folder for Exhange accounts 
        pffShowHiddenFolders = 0x1000000,     //show hidden subfolders 
        pffHideIMAPFolders = 0x2000000,     //hide all IMAP folders 
        pffUnwrapIMAPStores = 0x4000000,      //show all IMAP subfolders on default store level instead of creating IMAP stores 
        pffUnwrapEASStores = 0x8000000,     //show all EAS subfolders on default store level instead of creating EAS stores 

        //predefined sets 
        pffDefaultOOM = (pffAllowAll | pffRestrictAll | pffShowNewButton),     //default set suites for Outlook Object Model backend 
        pffDefaultDR_ = (pffRestrictAll | pffDontAllowDeletedItems | pffDontAllowRootFolders),   //default set suites for Redemption backend 
        pffDefaultDR = (pffDefaultDR_ | pffAllowAll) //same as above but we don't expect DR objects so show all folders or client property values 
    };
}
