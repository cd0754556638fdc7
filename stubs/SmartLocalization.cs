// A replacement for SmartLocalization (its LanguageManager), written from its callers in src/:
// only the members they use. A language's texts are a TextAsset in Resources, "lang/<code>"
// (src/Resources/lang/en.txt, es.txt), one "key=value" per line; blank lines and lines starting
// with '#' are skipped.
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
	public class LanguageManager
	{
		static LanguageManager instance;

		public static LanguageManager Instance {
			get {
				if (instance == null) instance = new LanguageManager();
				return instance;
			}
		}

		Dictionary<string, string> texts = new Dictionary<string, string>();

		/// The English name of the system's language, e.g. SystemLanguage.Spanish gives "Spanish".
		public string GetSystemLanguageEnglishName() {
			return Application.systemLanguage.ToString();
		}

		/// Loads the texts of the language with this code; a language without a file leaves the
		/// current texts as they are.
		public void ChangeLanguage(string code) {
			TextAsset asset = Resources.Load<TextAsset>("lang/" + code);
			if (asset == null) return;
			Dictionary<string, string> loaded = new Dictionary<string, string>();
			string[] lines = asset.text.Split('\n');
			foreach (string raw in lines) {
				string line = raw.TrimEnd('\r').TrimStart('\uFEFF');
				if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
				int eq = line.IndexOf('=');
				if (eq <= 0) continue;
				loaded[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
			}
			texts = loaded;
		}

		/// The text of this key in the loaded language; null for an unknown key.
		public string GetTextValue(string key) {
			string value;
			if (key != null && texts.TryGetValue(key, out value)) return value;
			return null;
		}
	}
}
