namespace SoltaVia.Properties {
    using System.Reflection;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        static System.Resources.ResourceManager resourceMan;

        static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SoltaVia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static System.Drawing.Bitmap button_cancel {
            get {
                object obj = ResourceManager.GetObject("button_cancel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_confirm {
            get {
                object obj = ResourceManager.GetObject("button_confirm", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_confirm_disabled {
            get {
                object obj = ResourceManager.GetObject("button_confirm_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_identify {
            get {
                object obj = ResourceManager.GetObject("button_identify", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_register {
            get {
                object obj = ResourceManager.GetObject("button_register", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_remove {
            get {
                object obj = ResourceManager.GetObject("button_remove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_take3 {
            get {
                object obj = ResourceManager.GetObject("button_take3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap button_verify3 {
            get {
                object obj = ResourceManager.GetObject("button_verify3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap capture_cancel {
            get {
                object obj = ResourceManager.GetObject("capture_cancel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap capture_change {
            get {
                object obj = ResourceManager.GetObject("capture_change", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap left_hand {
            get {
                object obj = ResourceManager.GetObject("left_hand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap right_hand {
            get {
                object obj = ResourceManager.GetObject("right_hand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap dratavex_logo {
            get {
                object obj = ResourceManager.GetObject("dratavex_logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string VR_DUPLICATE_FINGERS {
            get {
                return ResourceManager.GetString("VR_DUPLICATE_FINGERS", resourceCulture);
            }
        }

        public static string VR_INVALID_LICENSE {
            get {
                return ResourceManager.GetString("VR_INVALID_LICENSE", resourceCulture);
            }
        }

        public static string VR_LINDEX {
            get {
                return ResourceManager.GetString("VR_LINDEX", resourceCulture);
            }
        }

        public static string VR_LMIDDLE {
            get {
                return ResourceManager.GetString("VR_LMIDDLE", resourceCulture);
            }
        }

        public static string VR_LMININAL {
            get {
                return ResourceManager.GetString("VR_LMININAL", resourceCulture);
            }
        }

        public static string VR_LRING {
            get {
                return ResourceManager.GetString("VR_LRING", resourceCulture);
            }
        }

        public static string VR_LTHUMB {
            get {
                return ResourceManager.GetString("VR_LTHUMB", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap VR_NO_PHOTO {
            get {
                object obj = ResourceManager.GetObject("VR_NO_PHOTO", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string VR_NOTLICENSED {
            get {
                return ResourceManager.GetString("VR_NOTLICENSED", resourceCulture);
            }
        }

        public static string VR_NULL_DOC {
            get {
                return ResourceManager.GetString("VR_NULL_DOC", resourceCulture);
            }
        }

        public static string VR_NULL_FINGERS {
            get {
                return ResourceManager.GetString("VR_NULL_FINGERS", resourceCulture);
            }
        }

        public static string VR_PLACE_FINGER {
            get {
                return ResourceManager.GetString("VR_PLACE_FINGER", resourceCulture);
            }
        }

        public static string VR_RINDEX {
            get {
                return ResourceManager.GetString("VR_RINDEX", resourceCulture);
            }
        }

        public static string VR_RMIDDLE {
            get {
                return ResourceManager.GetString("VR_RMIDDLE", resourceCulture);
            }
        }

        public static string VR_RMINIMAL {
            get {
                return ResourceManager.GetString("VR_RMINIMAL", resourceCulture);
            }
        }

        public static string VR_RRING {
            get {
                return ResourceManager.GetString("VR_RRING", resourceCulture);
            }
        }

        public static string VR_RTHUMB {
            get {
                return ResourceManager.GetString("VR_RTHUMB", resourceCulture);
            }
        }
    }
}
