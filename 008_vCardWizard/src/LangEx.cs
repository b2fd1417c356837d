/*
 * Exposes each localized interface text as a named string property, so calling code uses
 * compile-time names instead of raw key strings. Every property goes through the indexer inherited
 * from Lang with a fixed "LID_" key that matches the property name with its "TEXT_" prefix
 * swapped. Nothing is cached in this class, so each read does a fresh lookup. The two directory
 * messages are methods because they pass a directory string to the indexer along with the key. The
 * constructor only forwards the Log to the base class.
 */
using JaldaRel.IO;
namespace vCardWizard
{
// ===================================================================================================================
class LangEx : Lang
{
/// <summary>
/// The quoted key is the only link to the text entry. Renaming a property leaves the returned text
/// unchanged, but editing the key string changes which text is returned.
/// </summary>
public string TEXT_VI_COMMENTS               => this["LID_VI_COMMENTS"              ];
public string TEXT_VI_FILE_DESCRIPTION       => this["LID_VI_FILE_DESCRIPTION"      ];
public string TEXT_VI_LEGAL_COPYRIGHT        => this["LID_VI_LEGAL_COPYRIGHT"       ];
public string TEXT_APP_TITLE                 => this["LID_APP_TITLE"                ];
public string TEXT_OTHER_INSTANCE_RUNNING    => this["LID_OTHER_INSTANCE_RUNNING"   ];
/// <summary>
/// The message box texts share the LID_MSGBOX_ prefix. The three SELECT_ entries below differ only
/// in the file kind named in the key.
/// </summary>
public string TEXT_MSGBOX_OUTLOOK_ERROR      => this["LID_MSGBOX_OUTLOOK_ERROR"     ];
public string TEXT_MSGBOX_SELECT_VCARD_FILES => this["LID_MSGBOX_SELECT_VCARD_FILES"];
public string TEXT_MSGBOX_SELECT_CSV_FILES   => this["LID_MSGBOX_SELECT_CSV_FILES"  ];
public string TEXT_MSGBOX_SELECT_XLS_FILES   => this["LID_MSGBOX_SELECT_XLS_FILES"  ];
public string TEXT_MSGBOX_VCARD_FILE_BAD     => this["LID_MSGBOX_VCARD_FILE_BAD"    ];
public string TEXT_MSGBOX_ON_CANCEL_PROGRESS => this["LID_MSGBOX_ON_CANCEL_PROGRESS"];
public string TEXT_PROGRESS_RUNNING               => this["LID_PROGRESS_RUNNING"              ];
public string TEXT_PROGRESS_CANCELLING            => this["LID_PROGRESS_CANCELLING"           ];
public string TEXT_PROGRESS_FINISHED_SOME_SKIPPED => this["LID_PROGRESS_FINISHED_SOME_SKIPPED"];
public string TEXT_PROGRESS_FINISHED_SOME_ERRORS  => this["LID_PROGRESS_FINISHED_SOME_ERRORS" ];
public string TEXT_PROGRESS_FINISHED_SUCCESS      => this["LID_PROGRESS_FINISHED_SUCCESS"     ];
public string TEXT_PROGRESS_FINISHED_NO_CONTACTS  => this["LID_PROGRESS_FINISHED_NO_CONTACTS" ];
public string TEXT_PROGRESS_FINISHED_FAILURE      => this["LID_PROGRESS_FINISHED_FAILURE"     ];
/// <summary>
/// The three LID_DR_ keys form one group read side by side. Adding a fourth needs a new property
/// here and a matching entry under its key.
/// </summary>
public string TEXT_DR_SKIP_DUPLICATES        => this["LID_DR_SKIP_DUPLICATES"       ];
public string TEXT_DR_KEEP_NEWEST            => this["LID_DR_KEEP_NEWEST"           ];
public string TEXT_DR_TRANSFER_ALL           => this["LID_DR_TRANSFER_ALL"          ];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_SERVICE_OUTLOOK             => this["LID_SERVICE_OUTLOOK"            ];
/// <summary>
/// Each service block follows the same key pattern: the base name, then _SRC_SEL and _DST_SEL, each
/// with a _MNU variant. Nothing here chooses between source and destination, so the caller must
/// pick the matching property.
/// </summary>
public string TEXT_SERVICE_OUTLOOK_FAILED      => this["LID_SERVICE_OUTLOOK_FAILED"     ];
public string TEXT_SERVICE_OUTLOOK_SRC_SEL     => this["LID_SERVICE_OUTLOOK_SRC_SEL"    ];
public string TEXT_SERVICE_OUTLOOK_SRC_SEL_MNU => this["LID_SERVICE_OUTLOOK_SRC_SEL_MNU"];
public string TEXT_SERVICE_OUTLOOK_DST_SEL     => this["LID_SERVICE_OUTLOOK_DST_SEL"    ];
public string TEXT_SERVICE_OUTLOOK_DST_SEL_MNU => this["LID_SERVICE_OUTLOOK_DST_SEL_MNU"];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_SERVICE_VCF             => this["LID_SERVICE_VCF"            ];
public string TEXT_SERVICE_VCF_SRC_SEL     => this["LID_SERVICE_VCF_SRC_SEL"    ];
/// <summary>
/// _SRC_TT appears only on the source side of the VCF, CSV and XLS blocks and never on a
/// destination side.
/// </summary>
public string TEXT_SERVICE_VCF_SRC_TT      => this["LID_SERVICE_VCF_SRC_TT"     ];
public string TEXT_SERVICE_VCF_SRC_SEL_MNU => this["LID_SERVICE_VCF_SRC_SEL_MNU"];
public string TEXT_SERVICE_VCF_DST_SEL     => this["LID_SERVICE_VCF_DST_SEL"    ];
public string TEXT_SERVICE_VCF_DST_SEL_MNU => this["LID_SERVICE_VCF_DST_SEL_MNU"];
public string TEXT_SERVICE_FILES_SRC_ACTION => this["LID_SERVICE_FILES_SRC_ACTION"];
public string TEXT_SERVICE_FILES_SRC_TT     => this["LID_SERVICE_FILES_SRC_TT"    ];
public string TEXT_SERVICE_FILES_DST_ACTION => this["LID_SERVICE_FILES_DST_ACTION"];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_SERVICE_CSV                       => this["LID_SERVICE_CSV"                      ];
public string TEXT_SERVICE_CSV_SHORT                 => this["LID_SERVICE_CSV_SHORT"                ];
/// <summary>
/// Only CSV has two short forms, SHORT and SHORT4SOURCE. They are read under separate keys, so
/// either text can change without touching the other.
/// </summary>
public string TEXT_SERVICE_CSV_SHORT4SOURCE          => this["LID_SERVICE_CSV_SHORT4SOURCE"         ];
public string TEXT_SERVICE_CSV_SRC_SEL               => this["LID_SERVICE_CSV_SRC_SEL"              ];
public string TEXT_SERVICE_CSV_SRC_TT                => this["LID_SERVICE_CSV_SRC_TT"               ];
public string TEXT_SERVICE_CSV_SRC_SEL_MNU           => this["LID_SERVICE_CSV_SRC_SEL_MNU"          ];
public string TEXT_SERVICE_CSV_DST_SEL               => this["LID_SERVICE_CSV_DST_SEL"              ];
public string TEXT_SERVICE_CSV_DST_SEL_MNU           => this["LID_SERVICE_CSV_DST_SEL_MNU"          ];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_SERVICE_CSVREMAP                      => this["LID_SERVICE_CSVREMAP"                     ];
/// <summary>
/// The CSVREMAP group has its own key prefix, separate from the CSV block above. It holds one
/// tooltip and two message box texts.
/// </summary>
public string TEXT_SERVICE_CSVREMAP_ICON_TT              => this["LID_SERVICE_CSVREMAP_ICON_TT"             ];
public string TEXT_SERVICE_CSVREMAP_MSGBOX_MULTI_CSV     => this["LID_SERVICE_CSVREMAP_MSGBOX_MULTI_CSV"    ];
public string TEXT_SERVICE_CSVREMAP_MSGBOX_OTHER_SERVICE => this["LID_SERVICE_CSVREMAP_MSGBOX_OTHER_SERVICE"];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_SERVICE_CLOUD             => this["LID_SERVICE_CLOUD"            ];
/// <summary>
/// The Cloud and Google blocks carry only a name and login texts, with no _SRC_SEL or _DST_SEL
/// keys, unlike the Exchange and Microsoft365 blocks.
/// </summary>
public string TEXT_SERVICE_CLOUD_LOGIN       => this["LID_SERVICE_CLOUD_LOGIN"      ];
public string TEXT_SERVICE_CLOUD_LOGIN_MNU   => this["LID_SERVICE_CLOUD_LOGIN_MNU"  ];
// ---------------------------
public string TEXT_SERVICE_GOOGLE            => this["LID_SERVICE_GOOGLE"           ];
public string TEXT_SERVICE_GOOGLE_LOGIN      => this["LID_SERVICE_GOOGLE_LOGIN"     ];
public string TEXT_SERVICE_GOOGLE_LOGIN_MNU  => this["LID_SERVICE_GOOGLE_LOGIN_MNU" ];
// ---------------------------
public string TEXT_SERVICE_EXCHANGE             => this["LID_SERVICE_EXCHANGE"            ];
public string TEXT_SERVICE_EXCHANGE_LOGIN       => this["LID_SERVICE_EXCHANGE_LOGIN"      ];
public string TEXT_SERVICE_EXCHANGE_LOGIN_MNU   => this["LID_SERVICE_EXCHANGE_LOGIN_MNU"  ];
public string TEXT_SERVICE_EXCHANGE_SRC_SEL     => this["LID_SERVICE_EXCHANGE_SRC_SEL"    ];
public string TEXT_SERVICE_EXCHANGE_SRC_SEL_MNU => this["LID_SERVICE_EXCHANGE_SRC_SEL_MNU"];
public string TEXT_SERVICE_EXCHANGE_DST_SEL     => this["LID_SERVICE_EXCHANGE_DST_SEL"    ];
public string TEXT_SERVICE_EXCHANGE_DST_SEL_MNU => this["LID_SERVICE_EXCHANGE_DST_SEL_MNU"];
// ---------------------------
public string TEXT_SERVICE_MICROSOFT365             => this["LID_SERVICE_MICROSOFT365"            ];
public string TEXT_SERVICE_MICROSOFT365_LOGIN       => this["LID_SERVICE_MICROSOFT365_LOGIN"      ];
/// <summary>
/// _LOGGED exists only for Microsoft365; no other service block here has such a key.
/// </summary>
public string TEXT_SERVICE_MICROSOFT365_LOGGED      => this["LID_SERVICE_MICROSOFT365_LOGGED"     ];
public string TEXT_SERVICE_MICROSOFT365_LOGIN_MNU   => this["LID_SERVICE_MICROSOFT365_LOGIN_MNU"  ];
public string TEXT_SERVICE_MICROSOFT365_SRC_SEL     => this["LID_SERVICE_MICROSOFT365_SRC_SEL"    ];
public string TEXT_SERVICE_MICROSOFT365_SRC_SEL_MNU => this["LID_SERVICE_MICROSOFT365_SRC_SEL_MNU"];
public string TEXT_SERVICE_MICROSOFT365_DST_SEL     => this["LID_SERVICE_MICROSOFT365_DST_SEL"    ];
public string TEXT_SERVICE_MICROSOFT365_DST_SEL_MNU => this["LID_SERVICE_MICROSOFT365_DST_SEL_MNU"];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_SERVICE_XLS             => this["LID_SERVICE_XLS"            ];
public string TEXT_SERVICE_XLS_SHORT       => this["LID_SERVICE_XLS_SHORT"      ];
public string TEXT_SERVICE_XLS_SRC_SEL     => this["LID_SERVICE_XLS_SRC_SEL"    ];
public string TEXT_SERVICE_XLS_SRC_TT      => this["LID_SERVICE_XLS_SRC_TT"     ];
public string TEXT_SERVICE_XLS_SRC_SEL_MNU => this["LID_SERVICE_XLS_SRC_SEL_MNU"];
public string TEXT_SERVICE_XLS_DST_SEL     => this["LID_SERVICE_XLS_DST_SEL"    ];
public string TEXT_SERVICE_XLS_DST_SEL_MNU => this["LID_SERVICE_XLS_DST_SEL_MNU"];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_ENCODING_UFT8         => this["LID_ENCODING_UFT8"        ];
/// <summary>
/// Encoding texts come in two sets. The plain ENCODING_ keys cover UFT8 and system. The
/// CSV_ENCODING_ keys add UFT16LE and UFT16BE.
/// </summary>
public string TEXT_ENCODING_SYSTEM       => this["LID_ENCODING_SYSTEM"      ];
public string TEXT_CSV_ENCODING_SYSTEM   => this["LID_CSV_ENCODING_SYSTEM"  ];
public string TEXT_CSV_ENCODING_UFT8     => this["LID_CSV_ENCODING_UFT8"    ];
public string TEXT_CSV_ENCODING_UFT16LE  => this["LID_CSV_ENCODING_UFT16LE" ];
public string TEXT_CSV_ENCODING_UFT16BE  => this["LID_CSV_ENCODING_UFT16BE" ];
/// <summary>
/// Returned exactly as the indexer gives it; this class applies no escaping or other processing.
/// </summary>
public string TEXT_FREEMODE_SENDMAIL_HTML => this["LID_FREEMODE_SENDMAIL_HTML"];
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_MSGBOX_NO_READ_ACCESS_TO_DIR   (string sDir) { return this["LID_MSGBOX_NO_READ_ACCESS_TO_DIR" , sDir]; }
/// <summary>
/// Unlike the properties, these two methods pass sDir to the indexer as a second argument after the
/// key. The read-access method just above works the same way.
/// </summary>
public string TEXT_MSGBOX_NO_WRITE_ACCESS_TO_DIR  (string sDir) { return this["LID_MSGBOX_NO_WRITE_ACCESS_TO_DIR", sDir]; }
// -------------------------------------------------------------------------------------------------------------------
public string TEXT_CSV_PROFILE_TO_OUTLOOK        => this["LID_CSV_PROFILE_TO_OUTLOOK"       ];
/// <summary>
/// The CSV profile group is a set of separate keys, including CUSTOM, SELF and NEW. Any ordering of
/// them in a display list comes from the caller, not from this class.
/// </summary>
public string TEXT_CSV_PROFILE_TO_OUTLOOK_L      => this["LID_CSV_PROFILE_TO_OUTLOOK_L"     ];
public string TEXT_CSV_PROFILE_TO_OUTLOOK_365    => this["LID_CSV_PROFILE_TO_OUTLOOK_365"   ];
public string TEXT_CSV_PROFILE_TO_NOKIA          => this["LID_CSV_PROFILE_TO_NOKIA"         ];
public string TEXT_CSV_PROFILE_TO_GOOGLE         => this["LID_CSV_PROFILE_TO_GOOGLE"        ];
public string TEXT_CSV_PROFILE_TO_CUSTOM         => this["LID_CSV_PROFILE_TO_CUSTOM"        ];
public string TEXT_CSV_PROFILE_TO_SELF           => this["LID_CSV_PROFILE_TO_SELF"          ];
public string TEXT_CSV_PROFILE_TO_NEW            => this["LID_CSV_PROFILE_TO_NEW"           ];
// -------------------------------------------------------------------------------------------------------------------
public LangEx(Log log) : base(log) { }
// ==================================================================================================================
} // end of class LangEx
// ===================================================================================================================
} // end of namespace vCardWizard
// ===================================================================================================================
