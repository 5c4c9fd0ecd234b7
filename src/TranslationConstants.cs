/*
 * Gives fixed names to numeric string identifiers for user-facing text, grouped roughly by the
 * feature they label. The class holds only these constants and has no behavior. Because they are
 * const, each value is copied into calling code at compile time, so a changed value takes effect
 * only in code rebuilt against it. Every value is distinct, so no two names share an identifier.
 */
using System;

namespace OutlookAddIn
{
    /// <summary>
    /// The values are strings rather than integers, so they compare and concatenate as text; "215"
    /// and "0215" would be different identifiers.
    /// </summary>
    public class TranslationConstants
    {
        public const String OPEN_IN_NEW_TAB = "215";

        public const String DOC_WARNING = "221";
        public const String STYLES_WARNING = "222";
        public const String LINKS_WARNING = "223";

        public const String PREFERENCES_WITH_SHORTCUT = "224";
        public const String UP = "225";
        public const String DOWN = "226";

        public const String SHOW_SAVE_AS_PDF = "232";
        public const String SHOW_PRINTERS_BUTTONS = "233";

        public const String SAVE_AS_PDF = "301";
        public const String SETTINGS = "303";

        public const String ERROR = "500";
        public const String INFORMATION = "501";
        public const String PRINTER_NOT_AVAILABLE = "503";

        public const String NO_STYLES = "509";

        public const String BOOKMARKS_TAB_HEADER = "513";
        public const String LINKS_TAB_HEADER = "514";

        public const String SETTINGS_WINDOW_TITLE = "515";
        public const String HEADING = "516";
        public const String LEVEL_NR = "517";
        public const String NAME = "518";
        public const String TYPE = "519";
        public const String HEADING_LEVEL = "520";
        public const String STANDARD = "521";
        public const String CUSTOM = "522";

        public const String FINISHED = "530";
        public const String ADD = "538";

        public const String PRINTER_TIP = "541";
        public const String SETTINGS_TIP = "542";

        public const String DOCUMENT_TAB_HEADER = "553";
        public const String PRINTERS_TAB_HEADER = "554";

        public const String PRINTERS_GROUP = "555";
        public const String SAVE_AS_PDF_TIP = "556";
        public const String PRINTERS_COMBO_TIP = "557";
        public const String PREFERENCES = "558";
        public const String PREFERENCES_TIP = "559";
        public const String PRINTERS_LAUNCHER = "560";

        public const String LINKS_GROUP = "561";
        public const String CONVERT_LINKS = "562";
        public const String CONVERT_LINKS_TIP = "563";
        public const String WEB_LINKS = "564";
        public const String WEB_LINKS_TIP = "565";
        public const String CROSS_REF_LINKS = "566";
        public const String CROSS_REF_LINKS_TIP = "567";
        public const String CROSS_DOC_LINKS = "568";
        public const String CROSS_DOC_LINKS_TIP = "569";
        public const String LINKS_LAUNCHER = "570";

        public const String STYLES_GROUP = "571";
        public const String CONVERT_BOOKMARKS = "576";
        public const String CONVERT_BOOKMARKS_TIP = "577";
        public const String CONVERT_STYLES = "578";
        public const String CONVERT_STYLES_TIP = "579";
        public const String CONFIG_STYLES = "580";
        public const String CONFIG_STYLES_TIP = "581";
        public const String STYLES_LAUNCHER = "582";

        public const String DOC_GROUP = "583";
        public const String ADD_DOC_INFO = "586";
        public const String ADD_DOC_INFO_TIP = "587";
        public const String DOC_LAUNCHER = "592";

        public const String ADDIN_OPTIONS = "593";
        
        public const String CANCEL = "901";

        public const String ADD_DOC_INFO_SHORTCUT = "1102";

        public const String CONVERT_BOOKMARKS_TO_PDF_BOOKMARKS = "2101";
        public const String CONVERT_STYLES_TO_PDF_BOOKMARKS = "2102";

        public const String SELECT_ALL = "2104";
        public const String CLEAR_ALL = "2106";

        public const String CONVERT_LINKS_SHORTCUT = "3101";
        public const String CROSS_DOC_LINKS_SHORTCUT = "3102";

        public const String CHANGE_FILE_EXTENSION = "3104";
        public const String CROSS_REF_LINKS_SHORTCUT = "3105";
        public const String WEB_LINKS_SHORTCUT = "3107";


        public const String SAVE_AS_PDF_PROGRESS = "4100";

        public const String SELECTED_EMAILS = "4103";
        public const String SELECTED_TEXT = "4104";
        public const String ADD_EMAIL_HEADER = "4105";
        public const String EMBED_ATTACHMENTS = "4106";
        public const String SELECTION_TIP = "4107";
        public const String ADD_EMAIL_HEADER_TIP = "4108";
        public const String EMBED_ATTACHMENTS_TIP = "4109";
        public const String PRINTERS_WARNING = "4110";
        public const String HELP = "4111";


        /// <summary>
        /// This run continues the 41xx block without gaps up to 4125.
        /// </summary>
        public const String PREPARING_DATA = "4112";
        public const String COLLECTING_STYLES = "4113";
        public const String COLLECTING_BOOKMARKS = "4114";
        /// <summary>
        /// COLECTING_LINKS keeps this spelling, and references to it must use it exactly as
        /// written.
        /// </summary>
        public const String COLECTING_LINKS = "4115";
        public const String COLLECTING_CROSS_REF = "4116";
        public const String COLLECTING_ATTACHMENTS = "4117";
        public const String OK = "4118";
        public const String ADD_EMAIL_HEADER_SHORTCUT = "4119";
        public const String EMBED_ATTACHMENTS_SHORTCUT = "4120";

        public const String NO_TEXT_SELECTION_ERROR = "4121";
        public const String NO_EMAIL_SELECTION_ERROR = "4122";
        public const String WORD_ERROR = "4123";
        public const String PRINTING_DATA = "4124";
        public const String SAVE_DOCS = "4125";
    }
}
