/*
 * Holds the fixed data of one scene entry: a name, a background image, the scene to load and two
 * text ids, one for each language, which LangId chooses between.
 */
using UnityEngine;


public class GameSceneController  {

    string name;
    string imgBg;
    string sceneName;
    string buttonImgName;
    int langId;
    int langRuId;
    int langEnId;

    public GameSceneController(string _name, string _imgBg, string _sceneName, int _langRuId , int _langEnId )
    {
        this.name = _name;
        this.imgBg = _imgBg;
        this.sceneName = _sceneName;
        this.langRuId = _langRuId;
        this.langEnId = _langEnId;
    }

    public string ImgBg
    {
        get
        {
            return this.imgBg;
        }
    }

    public int LangId
    {
        get
        {
            // Chooses the text id by the current language; en gets langEnId, while ru and every
            // other language get the Russian id.
            switch (ConfigMain.CurrentEnumLanguage)
            {               
                case GAMES_LANGUAGES.ru:
                    return this.langRuId;
                case GAMES_LANGUAGES.en:
                    return this.langEnId;
                default:
                    return this.langRuId;
            }     
        }   
    }

    public string Name
    {
        get
        {
            return this.name;
        }
    }

    public string SceneName
    {
        get
        {
            return this.sceneName;
        }
    }
}
