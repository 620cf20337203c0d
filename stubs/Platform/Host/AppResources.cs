// Stand-in for Android: the resource system, reading the app's layout and menu XML and its manifest from its assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
	/// <summary>
	/// Maps resource ids to names through each registered assembly's Resource class and reads
	/// the embedded resources named like their path under the project ("Resources/layout/X.xml",
	/// "Properties/AndroidManifest.xml").
	/// </summary>
	public static class AppResources
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly List<Assembly> Assemblies = new List<Assembly>();
		static readonly Dictionary<string, Dictionary<int, Tuple<Assembly, string>>> ByKind = new Dictionary<string, Dictionary<int, Tuple<Assembly, string>>>();
		static readonly Dictionary<string, int> ExtraIds = new Dictionary<string, int>();
		static readonly Dictionary<int, string> ExtraNames = new Dictionary<int, string>();
		static int NextExtraId = 0x00100001;
		static XElement Manifest;

		/// <summary>
		/// Framework ids that layouts use beyond the public constants.
		/// </summary>
		static readonly Dictionary<string, int> FrameworkIds = new Dictionary<string, int>
		{
			{ "empty", 16908292 },
			{ "list", Android.Resource.Id.List },
			{ "tabcontent", 16908305 },
			{ "tabhost", 16908306 },
			{ "tabs", 16908307 },
			{ "text1", Android.Resource.Id.Text1 },
			{ "text2", Android.Resource.Id.Text2 },
			{ "home", Android.Resource.Id.Home }
		};

		/// <summary>
		/// Adds an assembly whose Resource class and embedded resources the app uses; the app's
		/// own is registered at boot.
		/// </summary>
		public static void Register(Assembly assembly)
		{
			lock (Assemblies)
			{
				if (Assemblies.Contains(assembly))
					return;
				Assemblies.Add(assembly);
				ByKind.Clear();
			}
		}

		static Dictionary<int, Tuple<Assembly, string>> Kind(string kind)
		{
			lock (Assemblies)
			{
				if (ByKind.TryGetValue(kind, out var map))
					return map;
				map = new Dictionary<int, Tuple<Assembly, string>>();
				foreach (var assembly in Assemblies)
				{
					foreach (var resource in assembly.GetTypes().Where(t => t.Name == "Resource" && !t.IsNested))
					{
						var nested = resource.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
						if (nested == null)
							continue;
						foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
						{
							var value = (int)field.GetValue(null);
							if (!map.ContainsKey(value))
								map[value] = Tuple.Create(assembly, field.Name);
						}
					}
				}
				ByKind[kind] = map;
				return map;
			}
		}

		/// <summary>
		/// The name of an id (app, framework or made by a layout), or null.
		/// </summary>
		public static string IdName(int id)
		{
			if (Kind("Id").TryGetValue(id, out var entry))
				return entry.Item2;
			foreach (var f in FrameworkIds)
				if (f.Value == id)
					return f.Key;
			lock (ExtraIds)
				return ExtraNames.TryGetValue(id, out var name) ? name : null;
		}

		/// <summary>
		/// The name of a drawable or mipmap, or null.
		/// </summary>
		public static string DrawableName(int id)
		{
			if (Kind("Drawable").TryGetValue(id, out var entry) || Kind("Mipmap").TryGetValue(id, out entry))
				return entry.Item2;
			return null;
		}

		/// <summary>
		/// The value of a framework id; a name without a public constant gets an id of its own.
		/// </summary>
		public static int FrameworkId(string name)
		{
			return FrameworkIds.TryGetValue(name, out var id) ? id : ExtraId("android:" + name, name);
		}

		static int ExtraId(string key, string name)
		{
			lock (ExtraIds)
			{
				if (!ExtraIds.TryGetValue(key, out var id))
				{
					ExtraIds[key] = id = NextExtraId++;
					ExtraNames[id] = name;
				}
				return id;
			}
		}

		/// <summary>
		/// The id of the name, from the Resource class of the layout's assembly first.
		/// </summary>
		static int AppId(Assembly assembly, string name)
		{
			var ids = Kind("Id").Where(e => e.Value.Item2 == name).ToList();
			var found = ids.FirstOrDefault(e => e.Value.Item1 == assembly);
			if (found.Value == null)
				found = ids.FirstOrDefault();
			return found.Value != null ? found.Key : ExtraId(name, name);
		}

		static XElement Load(string kind, int id, out Assembly assembly)
		{
			if (!Kind(kind).TryGetValue(id, out var entry))
				throw new InvalidOperationException(string.Format("Resource ID #0x{0:x} is not a {1} resource.", id, kind.ToLowerInvariant()));
			assembly = entry.Item1;
			var path = "Resources/" + kind.ToLowerInvariant() + "/" + entry.Item2 + ".xml";
			using (var stream = assembly.GetManifestResourceStream(path))
			{
				if (stream == null)
					throw new InvalidOperationException("Resource not found: " + path);
				return XDocument.Load(stream).Root;
			}
		}

		#region Manifest

		static XElement ManifestRoot
		{
			get
			{
				if (Manifest != null)
					return Manifest;
				foreach (var assembly in Assemblies.ToArray())
				{
					using (var stream = assembly.GetManifestResourceStream("Properties/AndroidManifest.xml"))
					{
						if (stream != null)
							return Manifest = XDocument.Load(stream).Root;
					}
				}
				throw new InvalidOperationException("The app has no embedded Properties/AndroidManifest.xml.");
			}
		}

		public static string PackageName => (string)ManifestRoot.Attribute("package");

		public static string VersionName => (string)ManifestRoot.Attribute(AndroidNs + "versionName");

		public static int VersionCode => (int?)ManifestRoot.Attribute(AndroidNs + "versionCode") ?? 0;

		/// <summary>
		/// The application's label from the manifest, or null.
		/// </summary>
		public static string ApplicationLabel => (string)ManifestRoot.Element("application")?.Attribute(AndroidNs + "label");

		#endregion

		#region Menus

		/// <summary>
		/// Adds the items of a menu resource, in order.
		/// </summary>
		internal static void InflateMenu(int menuRes, Menu menu)
		{
			// Items inside nested menus are added flat to this one menu, and each item's group is
			// ignored, whereas Android's MenuInflater builds a submenu for each nested menu and
			// keeps the groupId.
			foreach (var item in Load("Menu", menuRes, out var assembly).Descendants("item"))
			{
				var added = (MenuItem)menu.Add(0, ParseId(assembly, (string)item.Attribute(AndroidNs + "id")), (int?)item.Attribute(AndroidNs + "orderInCategory") ?? 0, (string)item.Attribute(AndroidNs + "title"));
				added.Visible = (string)item.Attribute(AndroidNs + "visible") != "false";
			}
		}

		#endregion

		#region Layouts

		static int ParseId(Assembly assembly, string value)
		{
			if (string.IsNullOrEmpty(value))
				return 0;
			if (value.StartsWith("@android:id/"))
				return FrameworkId(value.Substring("@android:id/".Length));
			var slash = value.IndexOf('/');
			return AppId(assembly, slash >= 0 ? value.Substring(slash + 1) : value);
		}

		/// <summary>
		/// Builds the views of a layout resource; with a root they are also added to it.
		/// </summary>
		public static View Inflate(Context context, int layoutId, ViewGroup root)
		{
			// Given a root, this returns the built view, while Android's
			// LayoutInflater.Inflate(int, ViewGroup) returns the root after attaching the view to
			// it.
			var element = Load("Layout", layoutId, out var assembly);
			if (element.Name.LocalName == "merge")
			{
				// A merge layout with a null root fails here with a NullReferenceException, where
				// Android throws an InflateException.
				foreach (var child in element.Elements())
					root.AddView(Build(context, assembly, child));
				return root;
			}
			var view = Build(context, assembly, element);
			root?.AddView(view);
			return view;
		}

		static View Build(Context context, Assembly assembly, XElement element)
		{
			if (element.Name.LocalName == "include")
			{
				var layout = (string)element.Attribute("layout");
				var id = Kind("Layout").First(e => "@layout/" + e.Value.Item2 == layout).Key;
				var included = Inflate(context, id, null);
				var includeId = (string)element.Attribute(AndroidNs + "id");
				if (includeId != null)
					included.Id = ParseId(assembly, includeId);
				return included;
			}
			var view = Create(context, element);
			view.Id = ParseId(assembly, (string)element.Attribute(AndroidNs + "id"));
			Apply(view, element);
			if (view is ViewGroup group)
			{
				// A requestFocus element is skipped, whereas Android gives focus to its parent
				// view.
				foreach (var child in element.Elements().Where(e => e.Name.LocalName != "requestFocus"))
					group.AddView(Build(context, assembly, child));
			}
			return view;
		}

		static View Create(Context context, XElement element)
		{
			switch (element.Name.LocalName)
			{
				case "TextView":
					return new TextView(context);
				case "EditText":
				// An AutoCompleteTextView comes out as a plain EditText, unlike Android, which
				// creates an AutoCompleteTextView.
				case "AutoCompleteTextView":
					return new EditText(context);
				case "Button":
					return new Button(context);
				case "ImageButton":
					return new ImageButton(context);
				case "ImageView":
					return new ImageView(context);
				case "CheckBox":
					return new CheckBox(context);
				case "LinearLayout":
					return new LinearLayout(context);
				case "FrameLayout":
					return new FrameLayout(context);
				case "ListView":
					return new ListView(context);
				case "TabHost":
					return new TabHost(context);
				case "CalendarView":
					return new CalendarView(context);
				case "SurfaceView":
					return new SurfaceView(context);
				case "SeekBar":
					return new SeekBar(context);
				case "ProgressBar":
					return new ProgressBar(context);
				default:
					// An unlisted tag becomes a plain view or view group here; Android instead
					// loads the class the tag names and throws InflateException when it cannot.
					return element.HasElements ? new PlainViewGroup(context) : new View(context);
			}
		}

		static void Apply(View view, XElement element)
		{
			// Only the attributes read below are applied, and layout parameters, padding and the
			// rest are ignored, unlike Android, which applies every attribute the view supports.
			string Attr(string name) => (string)element.Attribute(AndroidNs + name);
			switch (Attr("visibility"))
			{
				case "gone":
					view.Visibility = ViewStates.Gone;
					break;
				case "invisible":
					view.Visibility = ViewStates.Invisible;
					break;
			}
			if (Attr("enabled") == "false")
				view.Enabled = false;
			if (Attr("contentDescription") != null)
				view.ContentDescription = Attr("contentDescription");
			if (view is TextView text)
			{
				if (Attr("text") != null)
					text.Text = Attr("text");
				text.Hint = Attr("hint");
				var inputType = Attr("inputType") ?? "";
				if (inputType.Contains("Password") || Attr("password") == "true")
					text.InputType |= Android.Text.InputTypes.TextVariationPassword;
			}
			if (view is CompoundButton check && Attr("checked") == "true")
				check.Checked = true;
			if (view is LinearLayout linear && Attr("orientation") == "vertical")
				linear.Orientation = Orientation.Vertical;
			if (view is ImageView image && Attr("src") is string src)
			{
				var slash = src.IndexOf('/');
				var name = slash >= 0 ? src.Substring(slash + 1) : src;
				var found = Kind("Drawable").Concat(Kind("Mipmap")).FirstOrDefault(e => e.Value.Item2.Equals(name, StringComparison.OrdinalIgnoreCase));
				image.ImageResource = found.Key;
			}
		}

		#endregion
	}
}
