using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

[AddComponentMenu("Localization")]
public class Localization : MonoBehaviour 
{
	public enum CaseVariant 
	{
		Normal,
		Lower,
		Upper
	}
	[HideInInspector]
	public string prefix = string.Empty;
	[HideInInspector]
	public string phrase = string.Empty;
	[HideInInspector]
	public string postfix = string.Empty;
	[HideInInspector]
	public CaseVariant caseVariant;
	[HideInInspector]
	public Text text;

	public static string currentLang;
	public static List<string> langs = new List<string>();
	public static Dictionary<string, string> dictionary = new Dictionary<string, string>();
	public static List<Localization> fields = new List<Localization>();
	public static System.Action OnLangChangedEvent;


	void Start()
	{
		OnLangChanged();
		if(text)
		{
			Register(this);
		}
	}

	public void SetPhrase(string phrase)
	{
		this.phrase = phrase;
		OnLangChanged();
	}

	public void SetPhrase(string phrase, CaseVariant caseVariant)
	{
		this.phrase = phrase;
		this.caseVariant = caseVariant;
		OnLangChanged();
	}

	public void OnLangChanged()
	{
		text = GetComponent<Text>();
		if (text)
		{
			text.text = FormatCase(string.Format("{0}{1}{2}", (Get(prefix, CaseVariant.Normal)), Get(phrase, CaseVariant.Normal), Get(postfix, CaseVariant.Normal)), caseVariant);
			if (!Application.isPlaying && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
				gameObject.SetActive(true);
			}
		}
	}

	public static string FormatCase(string text, CaseVariant variant)
	{
		if (variant == CaseVariant.Lower) {
			text = text.ToLower();
		} else if (variant == CaseVariant.Upper) {
			text = text.ToUpper();
		}
		return text;
	}

	public static string Get(string phrase, CaseVariant variant = CaseVariant.Normal)
	{
		if (string.IsNullOrEmpty(phrase))
		{
			return string.Empty;
		}
		phrase = phrase.ToLower();
		string val;
		if (dictionary.TryGetValue(phrase, out val))
		{
			return FormatCase(val, variant);
		}
		return FormatCase(phrase, variant);
	}

	public static void Register(Localization field)
	{
		fields.Add(field);
	}

	public static void ClearEmptyFields()
	{
		fields.RemoveAll(field => !field);
	}

	public static void SetLang(string lang)
	{
		PlayerPrefs.SetString("lang", lang);
		PlayerPrefs.Save();
		if (currentLang != lang) {
			currentLang = lang;
			Load();
		}
	}

	[ContextMenu("Reload")]
	void Reload()
	{
		Load();
	}

	static bool loading = false;
	public static void Load()
	{
		if(loading)
		{
			return;
		}
		loading = true;
		BundlesManager.Load("langs", delegate(LocalizationsObject file) {
			Load(file);
		});
	}

	public static void Load(LocalizationsObject file)
	{
		if (!file)
		{
			loading = false;
			return;
		}
		dictionary.Clear();
		langs.Clear();
		if (string.IsNullOrEmpty(currentLang))
		{
			currentLang = PlayerPrefs.GetString("lang", string.Empty);
		}
		if (string.IsNullOrEmpty(currentLang))
		{
			currentLang = Application.systemLanguage == SystemLanguage.Russian ? "ru" : GameSettings.DefaultLang;
		}

		int currentLangId = 0;
		for (int i = 1; i < file.list.Count; i++)
		{
			langs.Add(file.list[i].key);
			if (currentLang == file.list[i].key)
			{
				currentLangId = i;
			}
		}
		for (int i = 1; i < file.list[0].list.Count; i++)
		{
			AddPhrase(file.list[0].list[i], file.list[currentLangId].list[i]);
		}

		if (Application.isPlaying)
		{
			foreach (Localization field in fields)
			{
				if (field)
				{
					field.OnLangChanged();
				}
			}
		}
		else
		{
			Canvas[] canvases = FindObjectsOfType<Canvas>();
			foreach (Canvas c in canvases)
			{
				Localization[] items = c.GetComponentsInChildren<Localization>(true);
				foreach (Localization item in items)
				{
					item.OnLangChanged();
				}
			}
		}

		if(OnLangChangedEvent != null)
		{
			OnLangChangedEvent();
		}
		loading = false;
	}

	public static void Load(TextAsset file)
	{
		if (!file)
		{
			return;
		}
		string[] lines = file.text.Split('\n');
		string[] keysRow = lines[0].Split(',');
		if (string.IsNullOrEmpty(currentLang))
		{
			currentLang = PlayerPrefs.GetString("lang", string.Empty);
		}
		if (string.IsNullOrEmpty(currentLang) && Application.isPlaying)
		{
			currentLang = Application.systemLanguage == SystemLanguage.Russian ? "ru" : GameSettings.DefaultLang;
		}

		langs.Clear();
		int currentLangId = 0;
		for (int i = 1; i < keysRow.Length; i++)
		{
			langs.Add(keysRow[i]);
			if (currentLang == keysRow[i])
			{
				currentLangId = i;
			}
		}
		if (currentLangId == 0)
		{
			currentLang = langs[0];
			currentLangId = 1;
		}

		dictionary = new Dictionary<string, string>();
		for (int i = 1; i < lines.Length; i++)
		{
			string[] row = lines[i].Split(',');
			string key = row[0];
			int id = 1;
			string text = string.Empty;
			bool check = false;
			for (int j = 1; j < row.Length; j++)
			{
				if(!check)
				{
					if(IsStart(row[j]))
					{
						text = row[j].Substring(1);
						check = true;
					}
					else
					{
						if (id == currentLangId)
						{
							AddPhrase(key, row[j]);
						}
						id++;
					}
				}
				else if(check)
				{
					text = string.Format("{0},{1}", text, row[j]);
					if(IsEnd(row[j]))
					{
						text = text.Substring(0, text.Length - 1).Replace("\"\"", "\"");
						check = false;
						if (id == currentLangId)
						{
							AddPhrase(key, text);
						}
						id++;
					}
				}

			}
		}

		if (Application.isPlaying)
		{
			foreach (Localization field in fields)
			{
				if (field)
				{
					field.OnLangChanged();
				}
			}
		}
		else
		{
			Canvas[] canvases = FindObjectsOfType<Canvas>();
			foreach (Canvas c in canvases)
			{
				Localization[] items = c.GetComponentsInChildren<Localization>(true);
				foreach (Localization item in items)
				{
					item.OnLangChanged();
				}
			}
		}


	}

	static bool IsStart(string text)
	{
		int count = 0;
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] == '"')
			{
				count++;
			}
			else
			{
				break;
			}
		}
		return count % 2 != 0;
	}

	static bool IsEnd(string text)
	{
		int count = 0;
		for (int i = text.Length - 1; i >= 0; i--)
		{
			if (text[i] == '"')
			{
				count++;
			}
			else
			{
				break;
			}
		}
		return count % 2 != 0;
	}

	public static void AddPhrase(string key, string val)
	{
		if (!dictionary.ContainsKey(key))
		{
			dictionary.Add(key, val);
		}
		else
		{
			dictionary[key] = val;
		}
	}
}
