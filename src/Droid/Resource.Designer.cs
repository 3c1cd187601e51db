#pragma warning disable 1591

namespace DalneNia.Droid {
	
	
	/// <summary>Class containing all references to resources in the project.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Boolean {
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int config_materialPreferenceIconSpaceReserved = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int default_circle_indicator_centered = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int default_circle_indicator_snap = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int enable_system_alarm_service_default = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int enable_system_foreground_service_default = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int enable_system_job_service_default = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int is_tablet = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int mtrl_btn_textappearance_all_caps = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int workmanager_test_configuration = 2130968586;
			
			static Boolean() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean() {
			}
		}
		
		public partial class Color {
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int calendar_notification_icon = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int icon = 2131230721;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Styleable
		{
			Styleable()
			{
			}
		}

		public class Xml
		{
			public const int image_share_filepaths = 2131886080;

			public const int xamarin_essentials_fileprovider_file_paths = 2131886081;

			/// <summary>
			/// Runs before any member is read, so the ids can be remapped at runtime before first
			/// use.
			/// </summary>
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
		
		public partial class Style
		{
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
