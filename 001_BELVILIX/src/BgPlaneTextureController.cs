/*
 * Picks a random name from pngNameArr before the base class redraws the image.
 */
using UnityEngine;
using System;

public class BgPlaneTextureController : PlaneTextureController
{
	public string[] pngNameArr;

    public override void UpdateImage()
	{
		pngName = pngNameArr[UnityEngine.Random.Range(0, pngNameArr.Length)];

		base.UpdateImage();
	}
}
