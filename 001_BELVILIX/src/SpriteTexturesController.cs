/*
 * Keeps a static cache of textures decoded from image bytes stored as TextAsset resources, keyed
 * by resource path, and rewires scene renderers and SmoothMoves BoneAnimation materials to use
 * them. LoadTexture(string) is the only method that decodes and adds cache entries. Other
 * overloads choose a path, trying an "@2x" file when the orientation-chosen screen side exceeds
 * 768, and replace only placeholder textures of at most 32 pixels in at least one dimension.
 * ChangeTextures and ChangeMaterials swap the loaded textures in, while removeTexture and
 * removeAllTextures destroy cached textures with their materials. On resuming after a pause,
 * WP8UpdateAllTexturesAndMaterials reloads every cached texture and reassigns it across the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

/// <summary>
/// One cache entry: the resource path it was loaded from, the decoded texture and the material
/// ChangeTextures attached to it.
/// </summary>
public class TexturesContainer
{
	public Texture2D texture;
	public Material material;
	public string name;
}

public class SpriteTexturesController : MonoBehaviour
{
    /// <summary>
    /// Entries whose name contains any of these substrings survive removeAllTextures; with the
    /// array empty every entry is removed.
    /// </summary>
    private static string[] ExceptionUnloadingTextures = { };
	/// <summary>
	/// Static, so one cache serves every instance and every scene until entries are removed.
	/// </summary>
	private static List<TexturesContainer> texturesContainer = new List<TexturesContainer>();

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public static List<TexturesContainer> TexturesContainer
	{
		get{ return texturesContainer;}
	}

	public static void GetLoadTextureCount()
	{
		int sizeMemory = 0;
		
		Debug.Log(texturesContainer.Count);
		foreach (TexturesContainer obj in texturesContainer)
		{
			// Estimate at 4 bytes per pixel divided by 1024 twice with integer division, so
			// 1024x512 gives 2 and anything under 262,144 pixels gives 0.
			int kb = obj.texture.width * obj.texture.height * 4 / 1024 / 1024;
			Debug.Log(obj.name + " = " + kb+"Mb");
			sizeMemory += kb;
		}
		Debug.Log("size = " + sizeMemory + "Mb");
	}

	public static void removeTexture(Texture2D texture)
	{
		// Only the first entry holding this texture is removed, with its material and texture
		// destroyed; a texture not in the cache is left alone.
		for (int i = 0; i < texturesContainer.Count; i++) 
		{
			if (texturesContainer[i].texture == texture)
			{
				Destroy(texturesContainer[i].material);
				Destroy(texturesContainer[i].texture);
				texturesContainer[i].texture = null;
				texturesContainer.RemoveAt(i);
				break;
			}
		}
	}	

	public static void removeAllTextures()
	{
		// Runs backward so RemoveAt does not shift entries still to be visited.
		for (int i = texturesContainer.Count - 1; i >= 0; i--) 
		{
			bool isRemove = true;
			foreach (string exception in ExceptionUnloadingTextures)
			{
				if (texturesContainer[i].name.Contains(exception))
				{
					isRemove = false;
					break;
				}
			}

			if (isRemove)
			{
				Destroy(texturesContainer[i].material);
				Destroy(texturesContainer[i].texture);
				texturesContainer[i].texture = null;
				texturesContainer.RemoveAt(i);
			}
		}
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

	}

	private static void updateAllTextures()
	{
		// Snapshots the paths, empties the cache and decodes each path again. LoadTexture also
		// appends its own entries, which the Clear below drops; the new list holds the same
		// textures without materials.
		List<TexturesContainer> tmpTexturesContainer = new List<TexturesContainer>();
		List<TexturesContainer> tmpTextures = new List<TexturesContainer>(texturesContainer);
		
		removeAllTextures();
		
		foreach (TexturesContainer texture in tmpTextures)
		{
			TexturesContainer obj = new TexturesContainer();
			obj.name = texture.name;
			obj.texture = LoadTexture(texture.name);
			tmpTexturesContainer.Add(obj);
			texture.texture = null;
		}
		
		texturesContainer.Clear();
		texturesContainer = tmpTexturesContainer;
	}

	private static bool isPause = false;
	public static void WP8UpdateAllTexturesAndMaterials(bool _isPause)
	{
		// Reloads only when going from paused to not paused; false to true just records the state,
		// and a repeated value is ignored.
		if (isPause == _isPause) return;
		if (isPause == false)
		{
			isPause = _isPause;
			return;
		}
		
		isPause = _isPause;

		// Textures go first because updateAllTextures rebuilds the cache that the material pass
		// then reads through LoadTexture.
		UpdateLoadedTextureInScene();
		UpdateLoadedMaterialsInScene();
	}
	
	public static void UpdateLoadedTextureInScene()
	{		
		updateAllTextures();
		List<GameObject> gameobjects = FindObjectsInScene();
		
		foreach (GameObject gameobject in gameobjects)
		{
			if (gameobject == null) continue;
			if (gameobject.GetComponent<Renderer>() == null) continue;
			if (gameobject.GetComponent<Renderer>().material == null) continue;
			if (gameobject.GetComponent<Renderer>().material.mainTexture == null) continue;
			
			string textureName = gameobject.GetComponent<Renderer>().material.mainTexture.name;
			
			FilterMode curMode = gameobject.GetComponent<Renderer>().material.mainTexture.filterMode;
			
			// Only cached entries are reused here, nothing is decoded; a texture named "foo@2x"
			// maps back to "Images/Atlas/foo@2x", its cache key.
			Texture2D tmpTexture = GetLoadedTexture("Images/Atlas/" +textureName);
			
			if (tmpTexture == null) continue;
			
			// меняем текстуру
			gameobject.GetComponent<Renderer>().material.mainTexture = tmpTexture;
			// Name and filter mode are copied from the old texture so later passes find it by the
			// same name and it samples the same way.
			gameobject.GetComponent<Renderer>().material.mainTexture.name = textureName;
			gameobject.GetComponent<Renderer>().material.mainTexture.filterMode = curMode;
		}
	}
	
	public static void UpdateLoadedMaterialsInScene()
	{	
		// находим все boneAnimation
		List<GameObject> gameobjects = FindObjectsInScene();
		
		foreach (GameObject gameobject in gameobjects)
		{
			BoneAnimation currentBA = gameobject.GetComponent<BoneAnimation>();
			
			if (currentBA == null) continue;
			if (currentBA.mMaterials == null) continue;
			
			// меняем материал
			for (int i = 0; i < currentBA.mMaterials.Length; i++)
			{
				if (currentBA.mMaterials[i] == null) continue;
				
				// Resolved as ChangeMaterials loaded it, so the base name it keeps finds the "@2x"
				// file on a large screen; the new texture keeps that name too.
				Texture2D tmpTexture = LoadTexture(currentBA.mMaterials[i].mainTexture.name, "Images/Atlas");
				
				if (tmpTexture == null) continue;

				// Keeps the base name, without "@2x", so the next reload resolves the same way.
				tmpTexture.name = currentBA.mMaterials[i].mainTexture.name;
				currentBA.mMaterials[i].mainTexture = tmpTexture;
			}
		}
	}
	
	public static List<GameObject> FindObjectsInScene(bool includeInactive = true) 
	{
		// FindObjectsOfType returns only active objects; when includeInactive is set, each
		// object's children, inactive ones included, are appended, and the loop also walks the
		// appended ones because Count grows.
		GameObject[] gameObjects = (FindObjectsOfType(typeof(GameObject)) as GameObject[]);
		List<GameObject> rootObjects = new List<GameObject>(gameObjects);
		
		if(!includeInactive) return rootObjects;

		for (int i = 0; i < rootObjects.Count; i++)
		{
			Transform[] children = rootObjects[i].GetComponentsInChildren<Transform>(true);
			foreach (Transform child in children)
			{			
				if (child.gameObject == rootObjects[i]) continue;
				if(!rootObjects.Contains(child.gameObject)) rootObjects.Add(child.gameObject);
			}
		}
		
		return rootObjects;
	}

	private static string GetTextureNameFromPath(string texturePath)
	{
		// Returns the text after the last "/", so "Images/Atlas/hero@2x" gives "hero@2x"; a path
		// with no slash is returned whole.
		int pos = 0;
		int last_pos = -1;
		do
		{
			last_pos = texturePath.IndexOf("/", pos);
			if (last_pos != -1)
			{
				pos = last_pos + 1; // преход на следующий элемент
			} 
		} while (last_pos != -1);
		return texturePath.Substring(pos);
	}
	
	public static Texture2D LoadTexture(string atlasName)
	{
		// A cache hit returns the shared instance; the key is the full path, "@2x" included.
		Texture2D tmpTexture = GetLoadedTexture(atlasName);
        if (tmpTexture != null) return tmpTexture;
		
		// Image bytes are read from a TextAsset resource at that path, not from a Texture2D asset.
		TextAsset mapData = Resources.Load(atlasName, typeof(TextAsset)) as TextAsset;
		
		if (mapData == null) 
		{
			Debug.Log(atlasName + " Load Error text");
			return null;
		}
		
		tmpTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
		
		if (tmpTexture == null)
		{
			Debug.Log("Create Error texture");
			return null;
		}
		
		// LoadImage resizes the 4x4 placeholder to the decoded image; Apply(true) builds mipmaps.
		tmpTexture.LoadImage(mapData.bytes);
		tmpTexture.Apply(true);
		// The texture is named after the last path segment while the cache key stays the full
		// path.
		tmpTexture.name = GetTextureNameFromPath(atlasName);
		
		TexturesContainer obj = new TexturesContainer();
		obj.name = atlasName;
		obj.texture = tmpTexture;
		texturesContainer.Add(obj);
		
		return obj.texture;
	}

	public static void LoadAllTexturesInScene()
	{
		GameObject[] gameobjects = (FindObjectsOfType(typeof(GameObject)) as GameObject[]);
		foreach (GameObject gameobject in gameobjects)
		{
			LoadTexture(gameobject);
		}
	}

	public static Texture2D LoadTexture(string imageName, string imagePath)
	{
		// An empty name returns null without a lookup.
		if (imageName == string.Empty) return null;

		string path = imagePath+"/"+imageName;
		Texture2D tmpTexture = null;

        // Example: landscape 2048x1536 uses 1536, so "@2x" is tried first and the base path only
        // if that fails; 1024x768 uses 768 and loads just the base path.
        int currentSize = Screen.orientation == ScreenOrientation.Portrait ||
                          Screen.orientation == ScreenOrientation.PortraitUpsideDown ? Screen.width : Screen.height;

        if (currentSize > 768)
        {
            tmpTexture = LoadTexture(path+"@2x");
        }

        if (currentSize <= 768 || tmpTexture == null)
        {
            tmpTexture = LoadTexture(path);
        }
		
		return tmpTexture;
	}
	
	// загружает текстуру в обьект
	public static Texture2D LoadTexture(GameObject curObject, string imagePath)
	{
		if (curObject == null) return null;
		if (curObject.GetComponent<Renderer>() == null) return null;
		if (curObject.GetComponent<Renderer>().sharedMaterial == null) return null;
		if (curObject.GetComponent<Renderer>().sharedMaterial.mainTexture == null) return null;
		// Textures larger than 32 in both dimensions are treated as already final and left alone.
		if (curObject.GetComponent<Renderer>().sharedMaterial.mainTexture.width > 32 && curObject.GetComponent<Renderer>().sharedMaterial.mainTexture.height > 32) return null;
		
		return LoadTexture(curObject.GetComponent<Renderer>().sharedMaterial.mainTexture.name, imagePath);
	}
	
	public static Texture2D LoadTexture(GameObject curObject)
	{
		return LoadTexture(curObject, "Images/Atlas");
	}
	
	
 	
	private static Texture2D GetLoadedTexture(string name)
	{
		// Linear search by full path; the first match wins.
		if (texturesContainer.Count == 0) return null;

		foreach (TexturesContainer obj in texturesContainer)
		{
			if (obj.name == name)
			{
				return obj.texture;
			}
		}

		return null;
	}
	
	public static void ChangeAllMaterialsInScene()
	{
		// находим все boneAnimation
		List<GameObject> gameobjects = FindObjectsInScene();
		
		foreach (GameObject gameobject in gameobjects)
		{
			ChangeMaterials(gameobject);
		}
	}
	
	public static void ChangeAllTexturesInScene()
	{
		List<GameObject> gameobjects = FindObjectsInScene();
		
		foreach (GameObject gameobject in gameobjects)
		{
			ChangeTextures(gameobject);
		}
	}
	
	public static void ChangeTexturesAllChild(GameObject parent)
	{
		Transform[] childs = parent.GetComponentsInChildren<Transform>();
		
		foreach (Transform child in childs)
		{
			ChangeTextures(child.gameObject);
		}
	}
	
	public static void ChangeMaterialsAllChild(GameObject parent)
	{
		// находим все boneAnimation
		BoneAnimation[] childs = parent.GetComponentsInChildren<BoneAnimation>();
		
		foreach (BoneAnimation child in childs)
		{
			ChangeMaterials(child.gameObject);
		}
		
	}

	// меняет все текстурки в обьекте
	public static void ChangeTextures(GameObject obj)
	{
		// Null unless the renderer holds a small placeholder texture that resolved to a file.
		Texture2D tmpTexture = LoadTexture(obj);
		if (tmpTexture == null) return;
					
		// A material already recorded for this texture is shared; otherwise this renderer's
		// material gets the texture and is recorded for later objects.
		Material tmpMaterial = GetMaterialByTexture(tmpTexture);
		if (tmpMaterial != null)
		{
			obj.GetComponent<Renderer>().material = tmpMaterial;
		} 
		else
		{
			// The placeholder's filter mode is kept on the loaded texture.
			tmpTexture.filterMode = obj.GetComponent<Renderer>().material.mainTexture.filterMode;
			obj.GetComponent<Renderer>().material.mainTexture = tmpTexture;
			SetMaterialByTexture(tmpTexture, obj.GetComponent<Renderer>().material);
		}
	}

	// меняет все текстурки в обьекте
	public void ChangeTextures()
	{
		ChangeTextures(this.gameObject);
	}

	// меняет все материалы в обьекте
	public static bool ChangeMaterials(BoneAnimation ba)
	{
		// Returns false only when there is no materials array, and true even if nothing was
		// replaced.
		if (ba.mMaterials == null) return false;
		
		List<Material> replacedMaterial = new List<Material>();
		
		// меняем материал
		for(int i = 0; i < ba.mMaterials.Length; i++)
		{
			if (ba.mMaterials[i] == null) continue;
			if (ba.mMaterials[i].mainTexture.width > 32 && ba.mMaterials[i].mainTexture.height > 32) continue;
			if (replacedMaterial.Contains(ba.mMaterials[i])) continue;
				
				Texture2D tmpTexture =  LoadTexture(ba.mMaterials[i].mainTexture.name, "Images/Atlas");
		 		if (tmpTexture==null) continue;
												
				// Each replacement is a new material whose texture keeps the base name, so
				// UpdateLoadedMaterialsInScene can resolve it again.
				Material tmpMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
							tmpMaterial.mainTexture = tmpTexture;
				tmpMaterial.mainTexture.name = ba.mMaterials[i].mainTexture.name;
				tmpMaterial.name = ba.mMaterials[i].name;
				
				ba.SwapMaterial(ba.mMaterials[i], tmpMaterial);
				replacedMaterial.Add(ba.mMaterials[i]);
		}
		
		return true;
	}
	
	// меняет все материалы в обьекте
	public static bool ChangeMaterials(GameObject obj)
	{
		BoneAnimation ba = obj.GetComponent<BoneAnimation>();
        
		if (ba == null) return false;
        return ChangeMaterials(ba);
	}

	private static void SetMaterialByTexture(Texture2D texture, Material material)
	{
		// Attaches the material to the first entry holding this texture.
		for (int i = 0; i < texturesContainer.Count; i++) 
		{
			if (texturesContainer[i].texture == texture)
			{
				texturesContainer[i].material = material;
				break;
			}
		}
	}

	private static Material GetMaterialByTexture(Texture2D texture)
	{
		foreach (TexturesContainer obj in texturesContainer)
		{
			if (obj.texture == texture)
			{
				return obj.material;
			}
		}
		
		return null;
	}

	private void Start()
	{
		// Swaps this object's own placeholder texture when the component starts.
		this.ChangeTextures();
	}

	private void Update()
	{
	}
}
