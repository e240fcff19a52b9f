[assembly: global::Android.Runtime.ResourceDesignerAttribute("Core.android.Resource", IsApplication=true)]

namespace Core.android
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int ic_back = 2130837504;
			public const int ic_cancel = 2130837505;
			public const int ic_marker = 2130837506;
			public const int icon_no_wheelchair = 2130837507;
			public const int icon_wheelchair = 2130837508;
		}

		public partial class Layout
		{
			public const int comment_item = 2130903040;
			public const int comment_list = 2130903041;
			public const int Help = 2130903042;
			public const int login = 2130903043;
			public const int main = 2130903044;
			public const int place_item = 2130903045;
			public const int PlaceAddMap = 2130903046;
			public const int PlaceDetails = 2130903047;
			public const int PlaceForm = 2130903048;
			public const int PlaceList = 2130903049;
			public const int PlaceSearch = 2130903050;
			public const int ProgressBar = 2130903051;
			public const int register = 2130903052;
			public const int start = 2130903053;
			public const int UserForm = 2130903054;
			public const int UserProfile = 2130903055;
			public const int waiting = 2130903056;
		}

		public partial class String
		{
			public const int server_url = 2130968576;
		}

		public partial class Id
		{
			public const int accessible = 2131034112;
			public const int BtnAdd = 2131034113;
			public const int BtnBack = 2131034114;
			public const int BtnComments = 2131034115;
			public const int BtnContinue = 2131034116;
			public const int BtnEdit = 2131034117;
			public const int BtnExit = 2131034118;
			public const int BtnHelp = 2131034119;
			public const int BtnLogin = 2131034120;
			public const int BtnLogout = 2131034121;
			public const int BtnPicture = 2131034122;
			public const int BtnPlaces = 2131034123;
			public const int BtnProfile = 2131034124;
			public const int BtnRegister = 2131034125;
			public const int BtnSave = 2131034126;
			public const int BtnSearch = 2131034127;
			public const int choose_photo = 2131034128;
			public const int comment_content = 2131034129;
			public const int comment_list = 2131034130;
			public const int comment_picture = 2131034131;
			public const int comment_publish = 2131034132;
			public const int content = 2131034133;
			public const int coordinate_name = 2131034134;
			public const int coordinate_type = 2131034135;
			public const int country_edit = 2131034136;
			public const int email = 2131034137;
			public const int has_door = 2131034138;
			public const int has_elevator = 2131034139;
			public const int has_parking = 2131034140;
			public const int has_ramp = 2131034141;
			public const int has_toilet = 2131034142;
			public const int ImagePicture = 2131034143;
			public const int List = 2131034144;
			public const int login_search = 2131034145;
			public const int map = 2131034146;
			public const int need_door = 2131034147;
			public const int need_elevator = 2131034148;
			public const int need_parking = 2131034149;
			public const int need_ramp = 2131034150;
			public const int need_toilet = 2131034151;
			public const int password = 2131034152;
			public const int place_description = 2131034153;
			public const int place_name = 2131034154;
			public const int ProgressBar = 2131034155;
			public const int register_save = 2131034156;
			public const int retype_password_edit = 2131034157;
			public const int toggle_comments = 2131034158;
			public const int TxtAccessibleCount = 2131034159;
			public const int TxtAccessibleLabel = 2131034160;
			public const int TxtContent = 2131034161;
			public const int TxtContinue = 2131034162;
			public const int TxtHas = 2131034163;
			public const int TxtNeed = 2131034164;
			public const int TxtNoAccessibleCount = 2131034165;
			public const int TxtNoAccessibleLabel = 2131034166;
			public const int user_form_country = 2131034167;
			public const int user_form_email = 2131034168;
			public const int user_form_picture = 2131034169;
			public const int user_form_username = 2131034170;
			public const int username_edit = 2131034171;
		}
	}
}
