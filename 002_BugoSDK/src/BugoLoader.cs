/*
 * Loads Unity asset bundles and text or image files from StreamingAssets, and builds the paths to
 * them. Bundles are opened from disk and kept in one static dictionary keyed by file path, so a
 * bundle opened once is reused for the rest of the session. To load an asset, LoadAssetByAB opens
 * the bundle, then reads the folder's manifest bundle and opens every bundle it lists as a
 * dependency, and only then loads the asset. Text and icons go through WWW with a URL from
 * GetStreamingAssetFilePath, while bundle loading needs the plain file path from the same method
 * with wwwFlag false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BugoLoader : MonoBehaviour {

    /// <summary>
    /// Maps a bundle's file path (manifest, dependency or requested bundle) to the opened
    /// AssetBundle; entries are never removed or unloaded here.
    /// </summary>
    private static Dictionary<string, AssetBundle> abDic = new Dictionary<string, AssetBundle>();

    private static void loadAllDependencies(string abPath, string abName)
    {
        // The manifest bundle is taken to be named after its own folder: abPath "x/Android" gives
        // key "x/Android/Android".
        string key = abPath + "/" + abPath.Substring(abPath.LastIndexOf('/') + 1);
        // The manifest is loaded and cached once; the dependency pass runs for every bundle.
        if (!abDic.ContainsKey(key))
        {
            abDic[key] = AssetBundle.LoadFromFile(key);
        }
        AssetBundle rootab = abDic[key];
        AssetBundleManifest manifest = rootab.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
        // Dependency names are relative to the manifest's folder, which is why each one is joined
        // onto abPath.
        string[] dependencies = manifest.GetAllDependencies(abName);
        for (int i = 0; i < dependencies.Length; i++)
        {
            string depPath = abPath + "/" + dependencies[i];
            if (!abDic.ContainsKey(depPath))
            {
                AssetBundle depab = AssetBundle.LoadFromFile(depPath);
                abDic[depPath] = depab;
            }
        }
       
    }

    /// <summary>
    /// Returns the cached bundle when the path was opened before, otherwise opens it from disk and
    /// caches it.
    /// </summary>
    private static AssetBundle loadAssetBundle(string path)
    {
        AssetBundle ab = null;
        if(!abDic.TryGetValue(path, out ab))
        {
            ab = AssetBundle.LoadFromFile(path);
            abDic[path] = ab;
        }
        else
        {
            Debug.LogError("cannot load assetbundle");
        }
        return ab;
    }

    private static T LoadAssetByAB<T>(string path, string assetName) where T:UnityEngine.Object
    {
        AssetBundle ab = loadAssetBundle(path);
        // path must contain '/': for "x/icons/btn" this gives folder "x/icons" and bundle name
        // "btn"; with no slash, Substring(0, -1) throws.
        string abDepDir = path.Substring(0, path.LastIndexOf('/'));
        string abName = path.Substring(path.LastIndexOf('/') + 1);
        // Dependencies are opened before LoadAsset so that assets referencing other bundles
        // resolve when loaded.
        loadAllDependencies(abDepDir, abName);
        if (ab != null)
        {
            return ab.LoadAsset<T>(assetName);
        }
        Debug.LogError("cannot find this asset in AB");
        return null;
    }

    public static GameObject LoadShowInstant(string path, string assetName)
    {
        // The path is a file path (not a URL) because it ends in AssetBundle.LoadFromFile.
        GameObject res = LoadAssetByAB<GameObject>(path, assetName);
        return GameObject.Instantiate(res);
    }

    public static string loadFileWWW(string filePath)
    {
        string res;

        WWW sr = new WWW(filePath);     //读取StreamingAssets文件，用WWW这样一解析安卓上就读取成功了
        // Spins on the calling thread until the request finishes, so the method returns the whole
        // text synchronously.
        while (!sr.isDone) { }
            res = sr.text;
        sr.Dispose();
        return res;
    }

    public static EnterIconConfig LoadEnterIconConfigWWW(string filePath)
    {
        // The file must be JSON whose fields match EnterIconConfig.
        return JsonUtility.FromJson<EnterIconConfig>(loadFileWWW(filePath));
    }

   
    /// <summary>
    /// 给SDK按钮贴图的协同程序，路径传入SDK图片的路径，按钮直接放GameObject，不需要Animator相关
    /// </summary>
    /// <param name="path"></param>
    /// <param name="button"></param>
    /// <returns></returns>
    public static IEnumerator LoadSDKButtonIcon(string path,GameObject button,int IconSize=180)
    {
            //获取想要加载资源路径，file表示从本地读取，http表示网络加载
            WWW www = new WWW(path);
            //使用yield关键字暂停一帧，使用StartCoroutine后这个协同序列会分帧循环执行
            yield return www;
            //如果发送请求失败会返回一个error字符串
            if (!string.IsNullOrEmpty(www.error))
            {
                // On error the button's sprite is left unchanged.
                Debug.Log(www.error);
            }
            else if (www.isDone) //请求成功，开始设置图片内容
            {
                //将得到的纹理贴图图片应用到目标图片上
                Texture2D tex = new Texture2D(IconSize, IconSize);
                www.LoadImageIntoTexture(tex);
                // The sprite covers the full IconSize square with its pivot at the bottom-left
                // corner.
                Sprite I = Sprite.Create(tex, new Rect(0, 0, IconSize, IconSize), Vector2.zero);
                button.GetComponent<Image>().sprite = I;
            }
    }

    //路径拼接
    public static string GetStreamingAssetFilePath(string foldPath, string fileName, string fileFormat, bool wwwFlag = true)
    {
        // Example: foldPath "Bugo", fileName "bugoEnterIconConfig", fileFormat "json" gives
        // "<streaming>/Bugo/bugoEnterIconConfig.json"; an empty or null foldPath drops the folder
        // segment.
        string streamingUrl = GetStreamingPath(wwwFlag);
        string res;
        if (!string.IsNullOrEmpty(foldPath))
        {
            res = streamingUrl + "/" + foldPath + "/" + fileName + "." + fileFormat;
        }
        else
        {
            res = streamingUrl + "/" + fileName + "." + fileFormat;
        }
        return res;
    }

    private static string GetStreamingPath(bool wwwFlag = true)
    {
		// The WWW variant is a URL: Android's path already is one, other platforms add "file://".
		string wwwPath = Application.platform == RuntimePlatform.Android ? string.Empty : "file://";
		// wwwFlag false returns the plain file-system path, as needed by AssetBundle.LoadFromFile.
		if (!wwwFlag) {//file
				return Application.streamingAssetsPath;
		}
        string streamingUrl = wwwPath + Application.streamingAssetsPath;
        return streamingUrl;
    }

}
