/*
 * Exposes the assembly's embedded localized strings and two cursor bitmaps as static properties,
 * each fetching its value by key from one lazily created ResourceManager. Every getter passes the
 * shared Culture value to that manager, so setting Culture once changes which satellite resources
 * all later reads return. The class caches no values itself; each property read asks the manager
 * again, so a Culture change takes effect on the very next read.
 */
namespace Autodesk.AutoCAD.MacroRecorderUi {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class LocalResources {
        
        /// <summary>
        /// Stays null until the first read of ResourceManager creates it; after that every property
        /// getter in this class shares the same instance.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until Culture is set; while null, ResourceManager looks up the current thread's UI
        /// culture and falls back to the neutral resources when that culture lacks an entry.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is empty because every member is static and holds no per-instance state.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Only the first read builds the manager; later reads skip this block and return
                // the stored one.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded .resources name in the assembly that
                    // defines LocalResources; if it does not, the first lookup throws
                    // MissingManifestResourceException rather than returning null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Autodesk.AutoCAD.MacroRecorderUi.LocalResources", typeof(LocalResources).Assembly);
                    resourceMan = temp;
                }
                // Later reads return this same instance, so whichever culture each lookup asks
                // for, it goes through one shared resource cache.
                return resourceMan;
            }
        }
        
        /// <summary>
        /// A change to Culture affects only later reads; strings that callers have already fetched
        /// keep the language they were read in.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Returning null here is the normal state and means the thread's current UI
                // culture decides the language.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each string property passes a literal key to GetString; if no searched culture holds
        /// that key, GetString returns null instead of throwing, so callers receive null text.
        /// </summary>
        internal static string ACTBASEPOINT_REQUIRE_SELECTED_NODE {
            get {
                return ResourceManager.GetString("ACTBASEPOINT_REQUIRE_SELECTED_NODE", resourceCulture);
            }
        }
        
        internal static string ACTMACRO_INPLAYBACK {
            get {
                return ResourceManager.GetString("ACTMACRO_INPLAYBACK", resourceCulture);
            }
        }
        
        internal static string ACTMACRO_INRECORDING {
            get {
                return ResourceManager.GetString("ACTMACRO_INRECORDING", resourceCulture);
            }
        }
        
        internal static string ACTMESSAGE_INVALIDNAME {
            get {
                return ResourceManager.GetString("ACTMESSAGE_INVALIDNAME", resourceCulture);
            }
        }
        
        internal static string ACTRECORD_DISABLED {
            get {
                return ResourceManager.GetString("ACTRECORD_DISABLED", resourceCulture);
            }
        }
        
        internal static string ACTRECORD_NOTPERMITTED {
            get {
                return ResourceManager.GetString("ACTRECORD_NOTPERMITTED", resourceCulture);
            }
        }
        
        internal static string ACTRECORD_NOTPERMITTED_PLAYBACK {
            get {
                return ResourceManager.GetString("ACTRECORD_NOTPERMITTED_PLAYBACK", resourceCulture);
            }
        }
        
        internal static string ACTSTOP_OPTION {
            get {
                return ResourceManager.GetString("ACTSTOP_OPTION", resourceCulture);
            }
        }
        
        internal static string ACTSTOP_OPTION_DESCRIPTION {
            get {
                return ResourceManager.GetString("ACTSTOP_OPTION_DESCRIPTION", resourceCulture);
            }
        }
        
        /// <summary>
        /// S1, S2 and S3 are three independent keys looked up separately; nothing in this class
        /// ties their count or order together.
        /// </summary>
        internal static string ACTSTOP_SETTING_S1 {
            get {
                return ResourceManager.GetString("ACTSTOP_SETTING_S1", resourceCulture);
            }
        }
        
        internal static string ACTSTOP_SETTING_S2 {
            get {
                return ResourceManager.GetString("ACTSTOP_SETTING_S2", resourceCulture);
            }
        }
        
        internal static string ACTSTOP_SETTING_S3 {
            get {
                return ResourceManager.GetString("ACTSTOP_SETTING_S3", resourceCulture);
            }
        }
        
        internal static string ACTSTOP_SPECIFYNAME {
            get {
                return ResourceManager.GetString("ACTSTOP_SPECIFYNAME", resourceCulture);
            }
        }
        
        internal static string ACTUSERINPUT_INVALID_SUBPROMPT {
            get {
                return ResourceManager.GetString("ACTUSERINPUT_INVALID_SUBPROMPT", resourceCulture);
            }
        }
        
        internal static string ACTUSERINPUT_PAUSEATPLAYBACK {
            get {
                return ResourceManager.GetString("ACTUSERINPUT_PAUSEATPLAYBACK", resourceCulture);
            }
        }
        
        internal static string ACTUSERMESSAGE_INSERTMESSAGEOPT {
            get {
                return ResourceManager.GetString("ACTUSERMESSAGE_INSERTMESSAGEOPT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key string, not the property name, decides the lookup, so renaming the property
        /// alone keeps working, but editing the literal must match the resource file.
        /// </summary>
        internal static string COMMAND_NOTPERMITTED {
            get {
                return ResourceManager.GetString("COMMAND_NOTPERMITTED", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every _NODE_LABEL property follows the same pattern: one key, the shared culture and a
        /// fresh lookup on each read.
        /// </summary>
        internal static string IPE_NODE_LABEL {
            get {
                return ResourceManager.GetString("IPE_NODE_LABEL", resourceCulture);
            }
        }
        
        internal static string LAYOUT_EVENT_NODE_DESCRIPTION {
            get {
                return ResourceManager.GetString("LAYOUT_EVENT_NODE_DESCRIPTION", resourceCulture);
            }
        }
        
        internal static string LAYOUT_EVENT_NODE_LABEL {
            get {
                return ResourceManager.GetString("LAYOUT_EVENT_NODE_LABEL", resourceCulture);
            }
        }
        
        internal static string MANAGE_ACTION_MACROS {
            get {
                return ResourceManager.GetString("MANAGE_ACTION_MACROS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PlayingbackCursorIcon {
            get {
                // GetObject returns whatever object is stored under this key, which may be null
                // when the key is absent.
                object obj = ResourceManager.GetObject("PlayingbackCursorIcon", resourceCulture);
                // The cast throws InvalidCastException if the stored resource is not a Bitmap; a
                // null from a missing key passes through the cast and is returned as null.
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PROPERTY_PALETTE_NODE_LABEL {
            get {
                return ResourceManager.GetString("PROPERTY_PALETTE_NODE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap RecordingCursorIcon {
            get {
                object obj = ResourceManager.GetObject("RecordingCursorIcon", resourceCulture);
                // Uses the same lookup and cast rules as PlayingbackCursorIcon, under its own key.
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string RIBBONBUTTON_DISPLAYNAME_PLAY {
            get {
                return ResourceManager.GetString("RIBBONBUTTON_DISPLAYNAME_PLAY", resourceCulture);
            }
        }
        
        internal static string RIBBONBUTTON_DISPLAYNAME_PREFERENCE {
            get {
                return ResourceManager.GetString("RIBBONBUTTON_DISPLAYNAME_PREFERENCE", resourceCulture);
            }
        }
        
        internal static string RIBBONBUTTON_DISPLAYNAME_RECORD {
            get {
                return ResourceManager.GetString("RIBBONBUTTON_DISPLAYNAME_RECORD", resourceCulture);
            }
        }
        
        internal static string RIBBONBUTTON_DISPLAYNAME_STOP {
            get {
                return ResourceManager.GetString("RIBBONBUTTON_DISPLAYNAME_STOP", resourceCulture);
            }
        }
        
        internal static string SELECT_OBJECTS_NODE_LABEL {
            get {
                return ResourceManager.GetString("SELECT_OBJECTS_NODE_LABEL", resourceCulture);
            }
        }
        
        internal static string SYSVAR_NODE_LABEL {
            get {
                return ResourceManager.GetString("SYSVAR_NODE_LABEL", resourceCulture);
            }
        }
        
        internal static string TOOL_COMBOBOX_CONTENT {
            get {
                return ResourceManager.GetString("TOOL_COMBOBOX_CONTENT", resourceCulture);
            }
        }
        
        internal static string TOOL_PALETTE_NODE_LABEL {
            get {
                return ResourceManager.GetString("TOOL_PALETTE_NODE_LABEL", resourceCulture);
            }
        }
        
        internal static string UCS_NODE_LABEL {
            get {
                return ResourceManager.GetString("UCS_NODE_LABEL", resourceCulture);
            }
        }
        
        internal static string USER_MESSAGE_NODE_LABEL {
            get {
                return ResourceManager.GetString("USER_MESSAGE_NODE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Fetched like the other strings; any placeholders it contains are filled by callers, not
        /// by this getter.
        /// </summary>
        internal static string VALUE_FOR {
            get {
                return ResourceManager.GetString("VALUE_FOR", resourceCulture);
            }
        }
        
        internal static string VIEW_NODE_LABEL {
            get {
                return ResourceManager.GetString("VIEW_NODE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last key; a new resource needs its own property here with a matching literal
        /// key, or it can only be reached through ResourceManager directly.
        /// </summary>
        internal static string VIEWPORTCHANGE_NODE_LABEL {
            get {
                return ResourceManager.GetString("VIEWPORTCHANGE_NODE_LABEL", resourceCulture);
            }
        }
    }
}
