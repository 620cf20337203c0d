// Stand-in for Android: the shared preferences store, one XML file per name under shared_prefs in the data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace AndroidHost
{
	/// <summary>
	/// Settings of one name, read from and committed to shared_prefs/NAME.xml as Android lays it out.
	/// </summary>
	sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferencesFile> Instances = new Dictionary<string, SharedPreferencesFile>();

		readonly string Path;
		readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		readonly object Gate = new object();

		SharedPreferencesFile(string path)
		{
			Path = path;
			if (!File.Exists(path))
				return;
			foreach (var e in XDocument.Load(path).Root.Elements())
			{
				var key = (string)e.Attribute("name");
				// Only string, int and boolean entries are read; long, float and string-set
				// entries, which Android keeps, are dropped here.
				switch (e.Name.LocalName)
				{
					case "string":
						Values[key] = e.Value;
						break;
					case "int":
						Values[key] = int.Parse((string)e.Attribute("value"));
						break;
					case "boolean":
						Values[key] = bool.Parse((string)e.Attribute("value"));
						break;
				}
			}
		}

		/// <summary>
		/// The store of that name; one object per name and data folder.
		/// </summary>
		internal static SharedPreferencesFile Open(string name)
		{
			var path = System.IO.Path.Combine(DeviceStorage.DataDirectory, "shared_prefs", name + ".xml");
			lock (Instances)
			{
				if (!Instances.TryGetValue(path, out var prefs))
					Instances[path] = prefs = new SharedPreferencesFile(path);
				return prefs;
			}
		}

		T Get<T>(string key, T defValue)
		{
			lock (Gate)
				return Values.TryGetValue(key, out var v) && v is T t ? t : defValue;
		}

		public string GetString(string key, string defValue) => Get(key, defValue);

		public int GetInt(string key, int defValue) => Get(key, defValue);

		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Write(Dictionary<string, object> changes)
		{
			lock (Gate)
			{
				foreach (var c in changes)
				{
					if (c.Value == null)
						Values.Remove(c.Key);
					else
						Values[c.Key] = c.Value;
				}
				var root = new XElement("map", Values.OrderBy(v => v.Key).Select(v =>
					v.Value is string s ? new XElement("string", new XAttribute("name", v.Key), s)
					: new XElement(v.Value is int ? "int" : "boolean", new XAttribute("name", v.Key), new XAttribute("value", v.Value.ToString().ToLowerInvariant()))));
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
				new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(Path);
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferencesFile Owner;
			readonly Dictionary<string, object> Changes = new Dictionary<string, object>();

			public Editor(SharedPreferencesFile owner)
			{
				Owner = owner;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				Changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutInt(string key, int value)
			{
				Changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value)
			{
				Changes[key] = value;
				return this;
			}

			public bool Commit()
			{
				Owner.Write(Changes);
				Changes.Clear();
				return true;
			}
		}
	}
}
