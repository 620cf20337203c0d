/*
 * Implements ISettingsReaderWriter on an Android SharedPreferences file opened in private mode
 * under the given name. Missing keys read as false, 0 or null. Each set opens an editor, writes
 * one value, commits it and then disposes the editor.
 */
using System;
using Android.App;
using Android.Content;

namespace AldeTro.Settings
{
    public class AndroidSettingsReaderWriter : ISettingsReaderWriter, IDisposable
    {
        public string FileName { get; }

        readonly ISharedPreferences Preferences;

        public AndroidSettingsReaderWriter(string fileName)
        {
            FileName = fileName;
            // Uses Application.Context, so the preferences are tied to the application rather than
            // to any activity, and instances created with the same name use the same file.
            Preferences = Application.Context.GetSharedPreferences(FileName, FileCreationMode.Private);
        }

        public bool GetBoolean(string name) => Preferences.GetBoolean(name, false);
        public int GetInt(string name) => Preferences.GetInt(name, 0);
        public string GetString(string name) => Preferences.GetString(name, null);

        public void SetBoolean(string name, bool value)
        {
            using (var edit = Preferences.Edit())
            {
                edit.PutBoolean(name, value);
                // Commit writes synchronously before returning, so a get made right after a set
                // sees the new value.
                edit.Commit();
            }
        }

        public void SetInt(string name, int value)
        {
            using (var edit = Preferences.Edit())
            {
                edit.PutInt(name, value);
                edit.Commit();
            }
        }

        public void SetString(string name, string value)
        {
            using (var edit = Preferences.Edit())
            {
                edit.PutString(name, value);
                edit.Commit();
            }
        }

        public void Dispose()
        {
            Preferences.Dispose();
        }
    }
}
