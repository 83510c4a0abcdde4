#pragma warning disable 1591

namespace go_nfc_bt.Droid {
	
	
	/// <summary>Resource designer</summary>
	public partial class Resource {
		
		public partial class Layout {
			
			public const int Tabbar = 2131427328;
			
			public const int Toolbar = 2131427329;
			
			private Layout() {
			}
		}
		
		public partial class Mipmap {
			
			private Mipmap() {
			}
		}
		
		public class String {
			
			public const int abc_action_bar_home_description = 2131558400;
			
			public const int abc_action_bar_up_description = 2131558401;
			
			public const int abc_action_menu_overflow_description = 2131558402;
			
			public const int abc_action_mode_done = 2131558403;
			
			public const int abc_activitychooserview_choose_application = 2131558405;
			
			public const int abc_activity_chooser_view_see_all = 2131558404;
			
			public const int abc_capital_off = 2131558406;
			
			public const int abc_capital_on = 2131558407;
			
			public const int abc_menu_alt_shortcut_label = 2131558408;
			
			public const int abc_menu_ctrl_shortcut_label = 2131558409;
			
			public const int abc_menu_delete_shortcut_label = 2131558410;
			
			public const int abc_menu_enter_shortcut_label = 2131558411;
			
			public const int abc_menu_function_shortcut_label = 2131558412;
			
			public const int abc_menu_meta_shortcut_label = 2131558413;
			
			public const int abc_menu_shift_shortcut_label = 2131558414;
			
			public const int abc_menu_space_shortcut_label = 2131558415;
			
			public const int abc_menu_sym_shortcut_label = 2131558416;
			
			public const int abc_prepend_shortcut_label = 2131558417;
			
			public const int abc_searchview_description_clear = 2131558419;
			
			public const int abc_searchview_description_query = 2131558420;
			
			public const int abc_searchview_description_search = 2131558421;
			
			public const int abc_searchview_description_submit = 2131558422;
			
			public const int abc_searchview_description_voice = 2131558423;
			
			public const int abc_search_hint = 2131558418;
			
			public const int abc_shareactionprovider_share_with = 2131558424;
			
			public const int abc_shareactionprovider_share_with_application = 2131558425;
			
			public const int abc_toolbar_collapse_description = 2131558426;
			
			public const int appbar_scrolling_view_behavior = 2131558427;
			
			public const int bottom_sheet_behavior = 2131558428;
			
			public const int character_counter_content_description = 2131558429;
			
			public const int character_counter_pattern = 2131558430;
			
			public const int common_google_play_services_enable_button = 2131558432;
			
			public const int common_google_play_services_enable_text = 2131558433;
			
			public const int common_google_play_services_enable_title = 2131558434;
			
			public const int common_google_play_services_install_button = 2131558435;
			
			public const int common_google_play_services_install_text = 2131558436;
			
			public const int common_google_play_services_install_title = 2131558437;
			
			public const int common_google_play_services_notification_channel_name = 2131558438;
			
			public const int common_google_play_services_notification_ticker = 2131558439;
			
			public const int common_google_play_services_unknown_issue = 2131558440;
			
			public const int common_google_play_services_unsupported_text = 2131558441;
			
			public const int common_google_play_services_update_button = 2131558442;
			
			public const int common_google_play_services_update_text = 2131558443;
			
			public const int common_google_play_services_update_title = 2131558444;
			
			public const int common_google_play_services_updating_text = 2131558445;
			
			public const int common_google_play_services_wear_update_text = 2131558446;
			
			public const int common_open_on_phone = 2131558447;
			
			public const int common_signin_button_text = 2131558448;
			
			public const int common_signin_button_text_long = 2131558449;
			
			public const int com_crashlytics_android_build_id = 2131558431;
			
			public const int fab_transformation_scrim_behavior = 2131558450;
			
			public const int fab_transformation_sheet_behavior = 2131558451;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131558452;
			
			public const int library_name = 2131558453;
			
			public const int mtrl_chip_close_icon_content_description = 2131558454;
			
			public const int overflow_tab_title = 2131558455;
			
			public const int password_toggle_content_description = 2131558456;
			
			public const int path_password_eye = 2131558457;
			
			public const int path_password_eye_mask_strike_through = 2131558458;
			
			public const int path_password_eye_mask_visible = 2131558459;
			
			public const int path_password_strike_through = 2131558460;
			
			public const int q = 2131558461;
			
			public const int quarter = 2131558462;
			
			public const int search_menu_title = 2131558463;
			
			public const int sfchart_close_label = 2131558467;
			
			public const int sfchart_decrease_label = 2131558468;
			
			public const int sfchart_high_label = 2131558469;
			
			public const int sfchart_increase_label = 2131558470;
			
			public const int sfchart_low_label = 2131558471;
			
			public const int sfchart_maximum_label = 2131558472;
			
			public const int sfchart_Median_label = 2131558464;
			
			public const int sfchart_minimum_label = 2131558473;
			
			public const int sfchart_open_label = 2131558474;
			
			public const int sfchart_others_label = 2131558475;
			
			public const int sfchart_Q1_label = 2131558465;
			
			public const int sfchart_Q3_label = 2131558466;
			
			public const int sfchart_total_label = 2131558476;
			
			public const int status_bar_notification_info_overflow = 2131558477;
			
			public const int w = 2131558478;
			
			public const int week = 2131558479;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
