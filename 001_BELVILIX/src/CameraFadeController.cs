/*
 * Runs a full-screen colour fade through iTween using one shared overlay object, which
 * CameraFadeObj creates on first use and then reuses. CameraFadeIn tweens the overlay to full
 * cover (amount 1) and CameraFadeOut sets it to full cover at once, then tweens it to clear
 * (amount 0); both take timeCameraFade seconds. Overloads with a target and method name have
 * iTween call that method on the target when the tween ends.
 */
using UnityEngine;

public class CameraFadeController : MonoBehaviour
{
	/// <summary>
	/// AudioController also uses this as its fade length when a fade time of -1 is passed and in
	/// FadeOutAll, so changing it changes audio fades too.
	/// </summary>
	public static float timeCameraFade = 0.6f;
	private static GameObject cameraFadeObj = null;

	public static Color fadeTextureColor = Color.black;

	public static GameObject CameraFadeObj
	{
		get
		{
			if (cameraFadeObj == null)
			{
				cameraFadeObj = iTween.CameraFadeAdd(fadeTextureColor);
			}

			return cameraFadeObj;
		}
	}

    public static void CameraFadeIn(float delay, GameObject oncompletetarget, string oncomplete)
	{
		if (cameraFadeObj == null)
		{
			cameraFadeObj = CameraFadeObj;
		}
		// The callback keys go into the hash only when both a target and a non-empty method name
		// are given.
		if (oncompletetarget == null || oncomplete == string.Empty)
		{
			iTween.CameraFadeTo(
				iTween.Hash("name", "CameraFade",
							"amount", 1f,
							"time", timeCameraFade,
							"delay", delay,
							"easetype", iTween.EaseType.linear)
			);
		}
		else
		{
			iTween.CameraFadeTo(
				iTween.Hash("name", "CameraFade",
							"amount", 1f,
							"time", timeCameraFade,
							"delay", delay,
							"easetype", iTween.EaseType.linear,
							"oncompletetarget", oncompletetarget,
							"oncomplete", oncomplete)
			);
		}
	}

	public static void CameraFadeIn()
	{
		CameraFadeIn(0f, null, string.Empty);
	}

	public static void CameraFadeIn(float delay)
	{
		CameraFadeIn(delay, null, string.Empty);
	}

	public static void CameraFadeIn(GameObject oncompletetarget, string oncomplete, Color fadeColor)
	{
		// A new colour replaces the texture of an overlay that already exists; if none exists yet,
		// CameraFadeObj later builds it with the stored colour.
		if (fadeTextureColor != fadeColor)
		{
			fadeTextureColor = fadeColor;
			if (cameraFadeObj != null)
			{
				cameraFadeObj.GetComponent<GUITexture>().texture = iTween.CameraTexture(fadeColor);
			}
		}
		CameraFadeIn(oncompletetarget, oncomplete);
	}

	public static void CameraFadeIn(GameObject oncompletetarget, string oncomplete)
	{
		CameraFadeIn(0f, oncompletetarget, oncomplete);

        // Only this overload, and the colour overload that calls it, also fades all audio out; the
        // delay-only and no-argument fade-ins leave audio playing.
        AudioController.instance.FadeOutAll();
	}

	public static void CameraFadeOut(float delay, GameObject oncompletetarget, string oncomplete, Color fadeColor)
	{
		if (fadeTextureColor != fadeColor)
		{
			fadeTextureColor = fadeColor;
			if (cameraFadeObj != null)
			{
				cameraFadeObj.GetComponent<GUITexture>().texture = iTween.CameraTexture(fadeColor);
			}
		}
		CameraFadeOut(delay, oncompletetarget, oncomplete);
	}

    public static void CameraFadeOut(float delay, GameObject oncompletetarget, string oncomplete)
    {
        cameraFadeObj = CameraFadeObj;
        // Alpha 1 over zero time, so the fade-out always starts from full cover even if no fade-in
        // ran before it.
        iTween.FadeUpdate(cameraFadeObj, 1f, 0f);
        if (oncompletetarget == null || oncomplete == string.Empty)
        {
            iTween.CameraFadeTo(
                    iTween.Hash("name", "CameraFade",
                                "amount", 0f,
                                "time", timeCameraFade,
                                "delay", delay,
                                "easetype", iTween.EaseType.linear)
            );
        }
        else
        {
            iTween.CameraFadeTo(
                    iTween.Hash("name", "CameraFade",
                                "amount", 0f,
                                "time", timeCameraFade,
                                "delay", delay,
                                "easetype", iTween.EaseType.linear,
                                "oncompletetarget", oncompletetarget,
                                "oncomplete", oncomplete)
            );
        }
    }

    public static void CameraFadeOut()
	{
		CameraFadeOut(0f, null, string.Empty);
	}

	public static void CameraFadeOut(float delay)
	{
		CameraFadeOut(delay, null, string.Empty);
	}

    public static void CameraFadeOut(GameObject oncompletetarget, string oncomplete)
	{
		CameraFadeOut(0f, oncompletetarget, oncomplete);
	}
}
