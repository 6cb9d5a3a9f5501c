/*
 * Shows an image from Resources on this object's renderer, sizes the transform to the image's
 * pixel size and owns the one texture it shows. UpdateImage builds a path, optionally with a
 * language suffix and an English fallback, and loads it through
 * SpriteTexturesController.LoadTexture. SetImagesByBytes decodes raw bytes instead. Both paths
 * apply the same scale and shader, then release the previously held texture, and OnDestroy
 * releases the last one. UsesTexture and Start load only when nothing is held yet.
 */
using UnityEngine;

public class PlaneTextureController : MonoBehaviour
{
	public string pngName;
	/// <summary>
	/// Texture currently shown and owned here; null until a load succeeds, and the one released
	/// when replaced or destroyed.
	/// </summary>
	Texture2D usesTexture = null;
	public bool IsUseLangPrefix = true;
	public Vector2 localScale = Vector2.one;

	protected string strShader = "Particles/Alpha Blended";

	/// <summary>
	/// Reading this may load an image, which changes the transform and material as a side effect;
	/// it stays null if no file was found.
	/// </summary>
	public Texture2D UsesTexture {
		get {
			if (usesTexture == null)
			{
				UpdateImage();
			}
			
			return usesTexture;
		}
	}

	/// <summary>
	/// Обновляет картинку.
	/// </summary>
	public virtual void UpdateImage()
	{
		// Example: pngName "logo", prefix on and CurrentLanguage "ru" tries "Images/logo-ru", then
		// "Images/logo-en".
		string path = "Images/"+pngName;

		string language = string.Empty;
		if (IsUseLangPrefix)
		{
			language = string.Format("{0}-{1}", path, ConfigMain.CurrentLanguage);
		}
		else
		{
			language = path;
		}
		
		Texture2D tmpTexture = SpriteTexturesController.LoadTexture(language);
		if (tmpTexture == null && IsUseLangPrefix)
		{	
			language = string.Format("{0}-{1}", path, "en");
			tmpTexture = SpriteTexturesController.LoadTexture(language);
		}

		// When nothing is found, the previous image and scale stay as they were.
		if (tmpTexture == null)
			return;
		
		// LoadTexture returns the cached instance for a path already loaded, so reloading the same
		// path would otherwise destroy the texture still in use.
		if (tmpTexture == usesTexture)
			return;
		
		// One pixel maps to 0.1 units times localScale, with height on Z and X negated; a 256x128
		// image with localScale (1,1) gives (-25.6, 1, 12.8).
		gameObject.transform.localScale = new Vector3(-0.1f * tmpTexture.width  * localScale.x, 1, 0.1f * tmpTexture.height * localScale.y);
		gameObject.GetComponent<Renderer>().material.shader = Shader.Find(strShader);
		gameObject.GetComponent<Renderer>().material.mainTexture = tmpTexture;
		
		// removeTexture drops the cache entry if this texture came from the cache; Destroy also
		// covers a texture made by SetImagesByBytes, which is not added to the cache.
		if (usesTexture != null) 
		{
			SpriteTexturesController.removeTexture(usesTexture);
			Destroy(usesTexture);
		}
		
		usesTexture = tmpTexture;
	}
	
	void OnDestroy() 
	{
		if (usesTexture != null) 
		{
			SpriteTexturesController.removeTexture(usesTexture);
			Destroy(usesTexture);
		}
	}
	
	protected void Start()
	{
		if (usesTexture == null)
		{			
			UpdateImage();
		}
	}

	public void SetImagesByBytes(byte[] bytes)
	{
		// The 4x4 size is a placeholder that LoadImage replaces with the decoded size; Apply(true,
		// false) builds mipmaps and keeps the texture readable.
		Texture2D tmpTexture = new Texture2D(4,4, TextureFormat.ARGB32, false);
		tmpTexture.LoadImage(bytes);
		tmpTexture.Apply(true, false);
		
		gameObject.transform.localScale = new Vector3(-0.1f * tmpTexture.width  * localScale.x, 1, 0.1f * tmpTexture.height * localScale.y);
		gameObject.GetComponent<Renderer>().material.shader = Shader.Find(strShader);
		gameObject.GetComponent<Renderer>().material.mainTexture = tmpTexture;

		// Kept like a loaded image, so Start does not replace it and the old one is released.
		if (usesTexture != null) 
		{
			SpriteTexturesController.removeTexture(usesTexture);
			Destroy(usesTexture);
		}
		usesTexture = tmpTexture;
	}
}
