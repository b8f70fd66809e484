namespace TORDALOR.UI.WinForms {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UIImages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal UIImages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("TORDALOR.UI.WinForms.UIImages", typeof(UIImages).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static global::System.Drawing.Bitmap AcceptedImage {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("AcceptedImage")));
            }
        }
        
        public static global::System.Drawing.Bitmap ClearImage {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ClearImage")));
            }
        }
        
        public static global::System.Drawing.Bitmap EmptyIcon {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("EmptyIcon")));
            }
        }
        
        public static global::System.Drawing.Bitmap ErrorImage {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ErrorImage")));
            }
        }
        
        public static global::System.Drawing.Bitmap filter_02 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("filter_02")));
            }
        }
        
        public static global::System.Drawing.Bitmap PrivateKey {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("PrivateKey")));
            }
        }
        
        public static global::System.Drawing.Bitmap SelectImage {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("SelectImage")));
            }
        }
        
        public static global::System.Drawing.Bitmap ViewImage {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ViewImage")));
            }
        }
    }
}
