#pragma warning disable 1591

namespace Norrozo.Norvevia.Messenger.Droid {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource {
        
        public partial class Layout {
            
            public const int Tabbar = 2130903040;
            
            public const int Toolbar = 2130903041;
        }
        
        public partial class String {
            
            public const int app_name = 2131034112;
            
            public const int action_settings_channel = 2131034113;
            
            public const int action_settings_channel_netalert = 2131034114;
            
            public const int action_settings_channel_informative = 2131034115;
            
            public const int action_settings_channel_placeholder = 2131034116;
        }
        
        public partial class Style {
            
            public const int MainTheme = 2131099648;
            
            public const int SplashTheme = 2131099649;
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
        public partial class Xml {
            
            public const int SettingsRoot = 2131165184;
            
            public const int xamarin_essentials_fileprovider_file_paths = 2131165185;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
