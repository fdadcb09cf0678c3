// Replacement for the phone platform's settings store, which .NET lacks: only the members that Game1 calls.
// Save writes the values to a file in the user's isolated storage; ApplicationSettings reads it back when
// first used, so they survive a restart.
using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
	public class IsolatedStorageSettings
	{
		const string FileName = "settings.txt";
		static IsolatedStorageSettings applicationSettings;
		Dictionary<string, object> values = new Dictionary<string, object>();

		public static IsolatedStorageSettings ApplicationSettings
		{
			get
			{
				if (applicationSettings == null)
				{
					applicationSettings = new IsolatedStorageSettings();
					using (var store = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (store.FileExists(FileName))
						{
							using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
							{
								string line;
								while ((line = reader.ReadLine()) != null)
								{
									int tab = line.IndexOf('\t');
									applicationSettings.values[line.Substring(0, tab)] = line.Substring(tab + 1);
								}
							}
						}
					}
				}
				return applicationSettings;
			}
		}

		public object this[string key]
		{
			get { return values[key]; }
			set { values[key] = value; }
		}

		public bool Contains(string key)
		{
			return values.ContainsKey(key);
		}

		public void Add(string key, object value)
		{
			values.Add(key, value);
		}

		public void Save()
		{
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create)))
			{
				foreach (var pair in values)
				{
					writer.WriteLine(pair.Key + "\t" + pair.Value);
				}
			}
		}
	}
}
