#pragma warning disable 1591

namespace AldeTro {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f070000
			public const int BlueHorse512 = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int camera = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int cancel_48 = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int document = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int horsesketch = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int ic_action_accept = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int ic_action_event = 2131165190;
			
			// aapt resource value: 0x7f070062
			public const int ic_dialog = 2131165282;
			
			// aapt resource value: 0x7f07014f
			public const int ic_note_photo = 2131165519;
			
			// aapt resource value: 0x7f070155
			public const int ic_red_flag = 2131165525;
			
			// aapt resource value: 0x7f070157
			public const int ic_status = 2131165527;
			
			// aapt resource value: 0x7f070158
			public const int Icon = 2131165528;
			
			// aapt resource value: 0x7f070159
			public const int icon_gallery_almost_white = 2131165529;
			
			// aapt resource value: 0x7f07015a
			public const int IconBluetooth = 2131165530;
			
			// aapt resource value: 0x7f07015b
			public const int IconBluetoothSignalled = 2131165531;
			
			// aapt resource value: 0x7f07015c
			public const int IconCalendarPencil = 2131165532;
			
			// aapt resource value: 0x7f07015d
			public const int IconCamera = 2131165533;
			
			// aapt resource value: 0x7f07015e
			public const int IconDoc = 2131165534;
			
			// aapt resource value: 0x7f07015f
			public const int IconDownload = 2131165535;
			
			// aapt resource value: 0x7f070160
			public const int IconGeo = 2131165536;
			
			// aapt resource value: 0x7f070161
			public const int IconHorse = 2131165537;
			
			// aapt resource value: 0x7f070162
			public const int IconMagnifyingGlass = 2131165538;
			
			// aapt resource value: 0x7f070163
			public const int IconMic = 2131165539;
			
			// aapt resource value: 0x7f070164
			public const int IconNews = 2131165540;
			
			// aapt resource value: 0x7f070165
			public const int IconPerson = 2131165541;
			
			// aapt resource value: 0x7f070166
			public const int IconUsers = 2131165542;
			
			// aapt resource value: 0x7f070167
			public const int my_alert = 2131165543;
			
			// aapt resource value: 0x7f070168
			public const int my_photo_blue = 2131165544;
			
			// aapt resource value: 0x7f070169
			public const int Redflag = 2131165545;
			
			// aapt resource value: 0x7f07016a
			public const int success_48 = 2131165546;
			
			// aapt resource value: 0x7f07016b
			public const int tick = 2131165547;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f080000
			public const int Accept = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int AddItem = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int AddShare = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int CellImage = 2131230723;
			
			// aapt resource value: 0x7f080007
			public const int CellOption = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int DecrementValueButton = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int FieldsDetailsPrizeMoney = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int FieldsDetailsTitle = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int IncrementValueButton = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int Input = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int Publish = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int QueryTextBox = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int RecordButton = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int Refresh = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int RefreshMenuItem = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int SaveButton = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int SaveShares = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int SearchImageButton = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int StopButton = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int VideoView = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int action_next = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int action_play = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int action_previous = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int action_publish = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int action_save = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int action_send = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int action_show = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int add_item = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int btnChange = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int btnPlay = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int btnRecord = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int btnStop = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int buttonnext = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int buttonprevious = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int calendar = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int changeDate = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int editor = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int entries = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int filter = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int incrementButton = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int incrementButton2 = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int item_discardnote = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int login = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int login_panel = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int m_edit_btn = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int m_note_add_btn = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int menu_ad_hoc_reports = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int menu_add_horse = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int menu_documents_but_no_payment = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int menu_lameness = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int menu_microchip_search = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int menu_new = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int menu_procedures = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int menu_reports = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int menu_save = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int menu_viewby = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int menu_voice_note = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int menu_write_note = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int menuitem_change_password = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int menuitem_logoff = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int optionsMenu_save = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int ownership = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int password = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int personEditSaveMenuButton = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int proceduresCountText = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int proceduresHeader = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int query = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int results = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int search = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int searchbutton = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int sms_interested = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int sort = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int take_photo = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int take_video = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int textViewHorse = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int textViewHorseDetail = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int textViewHorseSireDam = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int todoMenu_DeselectAll = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int todoMenu_Save = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int todoMenu_SelectAll = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int totalCountText = 2131230803;
			
			// aapt resource value: 0x7f080054
			public const int totalHeader = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int treatments_filterBtn = 2131230805;
			
			// aapt resource value: 0x7f080056
			public const int treatments_optionsBtn = 2131230806;
			
			// aapt resource value: 0x7f080057
			public const int txtNewPassword = 2131230807;
			
			// aapt resource value: 0x7f080058
			public const int txtNewPassword2 = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int txtOldPassword = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int txttimer = 2131230810;
			
			// aapt resource value: 0x7f08005b
			public const int unApprovedHeader = 2131230811;
			
			// aapt resource value: 0x7f08005c
			public const int unapprovedCountText = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int username = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int view = 2131230814;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0b0000
			public const int AdapterList = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int AddHorseList = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int AldeTroList = 2131427330;
			
			// aapt resource value: 0x7f0b0032
			public const int cell_icon_text = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int cell_option = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int cell_text = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int cell_text_icon = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int cell_title = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int cell_waiting = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int ChangePassword = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int CustomListView = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int DiaryScreen = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int FieldsDetailsLayout = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int HorseList = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int ListActivity = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int ListScreenFromSection = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int ListTemplate = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int ListViewActivity = 2131427392;
			
			// aapt resource value: 0x7f0b0041
			public const int ListViewLayout = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int ListViewWrapLayout = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int Login = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int m_person_tab_layout = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int MyLayoutWithListViewHeader18Px = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public const int name_list = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public const int NumericValueEntry = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public const int PeopleAndFirmsSearchLayout = 2131427400;
			
			// aapt resource value: 0x7f0b0049
			public const int PersonEditView = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public const int ProceduresActivity = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public const int RecordVoiceNotes = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int ScrollMenu = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int SimpleListActivity = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public const int static_listview = 2131427406;
			
			// aapt resource value: 0x7f0b004f
			public const int Tabs = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public const int TakeVideoScreen = 2131427408;
			
			// aapt resource value: 0x7f0b0051
			public const int TemplateList = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public const int UpcomingProceduresList = 2131427410;
			
			// aapt resource value: 0x7f0b0053
			public const int WeightsEditorDialog = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public const int WeightsTodoActivity = 2131427412;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Menu
		{
			
			// aapt resource value: 0x7f0c0000
			public const int Activity_MainMenu = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int add_manual_run_result = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int AddNewRecord = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int DiaryDayScreenMenu = 2131492867;
			
			// aapt resource value: 0x7f0c0004
			public const int DiaryScreenMenu = 2131492868;
			
			// aapt resource value: 0x7f0c0005
			public const int HorseImageUploadMenu = 2131492869;
			
			// aapt resource value: 0x7f0c0006
			public const int HorseMenu = 2131492870;
			
			// aapt resource value: 0x7f0c0007
			public const int HorsesMenu = 2131492871;
			
			// aapt resource value: 0x7f0c0008
			public const int MediaMenu = 2131492872;
			
			// aapt resource value: 0x7f0c0009
			public const int menu_person_activity = 2131492873;
			
			// aapt resource value: 0x7f0c000a
			public const int menu_saveitem = 2131492874;
			
			// aapt resource value: 0x7f0c000b
			public const int note = 2131492875;
			
			// aapt resource value: 0x7f0c000c
			public const int ok = 2131492876;
			
			// aapt resource value: 0x7f0c000d
			public const int optionsMenu_save = 2131492877;
			
			// aapt resource value: 0x7f0c000e
			public const int PeopleActivity = 2131492878;
			
			// aapt resource value: 0x7f0c000f
			public const int PersonEdit = 2131492879;
			
			// aapt resource value: 0x7f0c0010
			public const int ProcedureAddMenu = 2131492880;
			
			// aapt resource value: 0x7f0c0011
			public const int Publish = 2131492881;
			
			// aapt resource value: 0x7f0c0012
			public const int Refresh = 2131492882;
			
			// aapt resource value: 0x7f0c0013
			public const int refresh = 2131492883;
			
			// aapt resource value: 0x7f0c0014
			public const int save = 2131492884;
			
			// aapt resource value: 0x7f0c0015
			public const int shares = 2131492885;
			
			// aapt resource value: 0x7f0c0016
			public const int SMSInterestedPartiesMenu = 2131492886;
			
			// aapt resource value: 0x7f0c0017
			public const int TakeVideoMenu = 2131492887;
			
			// aapt resource value: 0x7f0c0018
			public const int todo_menu = 2131492888;
			
			// aapt resource value: 0x7f0c0019
			public const int treatments = 2131492889;
			
			// aapt resource value: 0x7f0c001a
			public const int WorkOptionsMenu = 2131492890;
			
			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0d0000
			public const int delete = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int photo_3 = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int tick = 2131558402;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}
		
		public partial class Styleable
		{
			
			public static int[] ActionBar;
			
			public static int[] ActionBarLayout;
			
			public static int[] ActionMenuItemView;
			
			public static int[] ActionMenuView;
			
			public static int[] ActionMode;
			
			public static int[] ActivityChooserView;
			
			public static int[] AlertDialog;
			
			public static int[] AnimatedStateListDrawableCompat;
			
			public static int[] AnimatedStateListDrawableItem;
			
			public static int[] AnimatedStateListDrawableTransition;
			
			public static int[] AppBarLayout;
			
			public static int[] AppBarLayoutStates;
			
			public static int[] AppBarLayout_Layout;
			
			public static int[] AppCompatImageView;
			
			public static int[] AppCompatSeekBar;
			
			public static int[] AppCompatTextHelper;
			
			public static int[] AppCompatTextView;
			
			public static int[] AppCompatTheme;
			
			public static int[] BottomAppBar;
			
			public static int[] BottomNavigationView;
			
			public static int[] BottomSheetBehavior_Layout;
			
			public static int[] ButtonBarLayout;
			
			public static int[] CardView;
			
			public static int[] Chip;
			
			public static int[] ChipGroup;
			
			public static int[] CollapsingToolbarLayout;
			
			public static int[] CollapsingToolbarLayout_Layout;
			
			public static int[] ColorStateListItem;
			
			public static int[] CompoundButton;
			
			public static int[] CoordinatorLayout;
			
			public static int[] CoordinatorLayout_Layout;
			
			public static int[] DesignTheme;
			
			public static int[] DrawerArrowToggle;
			
			public static int[] FloatingActionButton;
			
			public static int[] FloatingActionButton_Behavior_Layout;
			
			public static int[] FlowLayout;
			
			public static int[] FontFamily;
			
			public static int[] FontFamilyFont;
			
			public static int[] ForegroundLinearLayout;
			
			public static int[] GradientColor;
			
			public static int[] GradientColorItem;
			
			public static int[] ItemsViewRendererTheme;
			
			public static int[] LinearLayoutCompat;
			
			public static int[] LinearLayoutCompat_Layout;
			
			public static int[] ListPopupWindow;
			
			public static int[] MaterialButton;
			
			public static int[] MaterialCardView;
			
			public static int[] MaterialComponentsTheme;
			
			public static int[] MediaRouteButton;
			
			public static int[] MenuGroup;
			
			public static int[] MenuItem;
			
			public static int[] MenuView;
			
			public static int[] NavigationView;
			
			public static int[] PopupWindow;
			
			public static int[] PopupWindowBackgroundState;
			
			public static int[] RecycleListView;
			
			public static int[] RecyclerView;
			
			public static int[] ScrimInsetsFrameLayout;
			
			public static int[] ScrollingViewBehavior_Layout;
			
			public static int[] ScrollViewRendererTheme;
			
			public static int[] SearchView;
			
			public static int[] SegmentedControlOption;
			
			public static int[] Snackbar;
			
			public static int[] SnackbarLayout;
			
			public static int[] Spinner;
			
			public static int[] StateListDrawable;
			
			public static int[] StateListDrawableItem;
			
			public static int[] SwitchCompat;
			
			public static int[] TabItem;
			
			public static int[] TabLayout;
			
			public static int[] TextAppearance;
			
			public static int[] TextInputLayout;
			
			public static int[] ThemeEnforcement;
			
			public static int[] Toolbar;
			
			public static int[] View;
			
			public static int[] ViewBackgroundHelper;
			
			public static int[] ViewStubCompat;
		}
	}
}
#pragma warning restore 1591
