/*
 * Parses the XML language files in languageFiles into Language objects when BeginInit runs, then
 * looks up text and image paths for the language named after the system language. Instance comes
 * from a static field assigned in BeginInit, so it is null before that call. GetText returns
 * "Undefined" and GetImagePath returns null when nothing matches.
 */
using UnityEngine;
using System.Xml.Linq;


using System.Collections.Generic;

using System;

namespace Assets
{
    /// <summary>
    /// Its own Instance comes from the static field set in BeginInit.
    /// </summary>
    public class LocalizationManager : Singleton<LocalizationManager>, IManager
    {

		/// <summary>
		/// Priority 0 and not required, so GameManager calls BeginInit early among optional
		/// managers without waiting for Initialized.
		/// </summary>
		public int Priority
		{
			get { return 0; }
		}
		public bool Initialized
		{
			get;
			private set;
		}
        public bool Required
        {
            get { return false; }
        }

        static LocalizationManager instance = null;

		string currentLanguage = "Unknown";

		[SerializeField]
		public List<TextAsset> languageFiles = new List<TextAsset>();
		public List<Language> languages = new List<Language>();

		public void BeginInit()
		{
			// SystemLanguage names such as "English" are compared with each file's LANG attribute
			// using exact, case-sensitive string equality. An "Unknown" system language falls back
			// to "Russian".
			currentLanguage = Application.systemLanguage.ToString();
			Debug.Log(currentLanguage);
			if(currentLanguage=="Unknown"){
				currentLanguage="Russian";
			}
			instance = this;
			// Keeps this manager, and the parsed languages, alive across scene loads.
			DontDestroyOnLoad(this);
			foreach (TextAsset l in languageFiles)
			{
				// The expected file has a root Language element with ID and LANG attributes. Each
				// direct child named image needs url and name attributes, and every other child
				// needs a key attribute, with its text taken as the value. A missing attribute or
				// a non-numeric ID throws, stopping the loading of the remaining files.
				XDocument doc = XDocument.Parse(l.text);
				Language language = new Language();
				language.languageID = Int32.Parse(doc.Element("Language").Attribute("ID").Value);
				language.languageString = doc.Element("Language").Attribute("LANG").Value;
				foreach (XElement item in doc.Element("Language").Elements())
				{
					if (item.Name.LocalName == "image")
					{
						ImageObject image = new ImageObject();
						image.url = item.Attribute("url").Value;
						image.name = item.Attribute("name").Value;
						language.imageList.Add(image);
					}
					else{

						TextKeyValue textKeyValue = new TextKeyValue();
						textKeyValue.key = item.Attribute("key").Value;
						textKeyValue.value = item.Value;
						language.textKeyValueList.Add(textKeyValue);
					}
				} 

				languages.Add(language);
			}
		}

		public static LocalizationManager Instance
		{
			get
			{
				return instance;
			}
		}
		/// <summary>
		/// Keys are searched in file order, so when a key or language appears more than once, the
		/// earliest match wins.
		/// </summary>
		public string GetText (string key){

			foreach (Language l in languages) 
			{
				if(l.languageString == currentLanguage)
				{
					foreach (TextKeyValue t in l.textKeyValueList) 
					{
						if(t.key == key)
						{
							return t.value;
						}
					}
				}
			}
			return "Undefined";
		}
		public string GetImagePath(string name)
		{
			foreach (Language l in languages)
			{
				if (l.languageString == currentLanguage)
				{
					foreach (ImageObject t in l.imageList)
					{
						if (t.name == name)
						{
							return t.url;
						}
					}
				}
			}
			return null;
		}
    }

	/// <summary>
	/// One parsed language file: its LANG string, its numeric ID, and its text and image entries in
	/// document order.
	/// </summary>
	[Serializable]
	public class Language{

		public string languageString;
		public int languageID;

		public List<TextKeyValue> textKeyValueList = new List<TextKeyValue> ();
		public List<ImageObject> imageList = new List<ImageObject>();

	}


	[Serializable]
	public class TextKeyValue{

		public string key;
		public string value;
	}

	public class ImageObject{

		public string url;
		public string name;
	}
}
