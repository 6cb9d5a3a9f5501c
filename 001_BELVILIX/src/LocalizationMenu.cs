/*
 * Sets a Text to the entry for the device language, falling back to the default language's entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LocalizationStruct{
	public string str;
	public SystemLanguage lang; 
}


public class LocalizationMenu : MonoBehaviour {
	
	public SystemLanguage defaultLanguage = SystemLanguage.English;
	public List<LocalizationStruct> list_LocalizationStruct;

	public Text uiText;

	/// <summary>
	/// A match on the requested language ends the search. A default-language match is kept, but a
	/// later match can replace it. With no match at all the result is an empty string.
	/// </summary>
	string GetNeedText(SystemLanguage lang){
		
		string resStr = string.Empty; 
		
		foreach(LocalizationStruct item in list_LocalizationStruct){

			if (item.lang == defaultLanguage) {
				resStr = item.str;		
			}

			if (item.lang == lang) {
				resStr = item.str;
				break;
			}
		}

		// Turns literal backslash-n sequences entered in the inspector into line breaks.
		resStr = resStr.Replace ("\\n", "\n");

		return resStr;	
	}

	// Use this for initialization
	void Start () {
		uiText.text = GetNeedText (Application.systemLanguage);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
