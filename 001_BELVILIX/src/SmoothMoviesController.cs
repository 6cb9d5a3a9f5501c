/*
 * Static helpers around the SmoothMoves BoneAnimation: finding bones by name in mBoneSource,
 * finding the atlas a bone draws from, swapping bone textures by atlas GUID, editing trigger-frame
 * depths and playing clips. Bone lookups share the index returned by GetBoneSourceID, which
 * GetBone, GetBoneAtlas and UpdateBoneDepth all build on. The public ChangeImages and
 * ChangeAnimationImages overloads lead to two private overloads that call ReplaceBoneTexture or
 * ReplaceAnimationBoneTexture. Overloads taking names turn them into GUIDs first and return
 * quietly when an atlas or name is missing. PlayAnimation sets the start frame and a signed speed
 * before playing and returns the clip's duration at that speed.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

public class SmoothMoviesController : MonoBehaviour 
{	
    /// <summary>
    /// Sets the depth of every DEPTH trigger entry for the named bone, in all clips or just the
    /// listed ones; depth is clamped to 0..32, so -5 becomes 0 and 40 becomes 32.
    /// </summary>
    public static void UpdateBoneDepth(BoneAnimation boneAnimation, string boneName, int depth, List<string> animationClipsToUpdate = null)
    {
        int boneSourceIndex = -1;
        bool mutuallyExclusiveClipsMatch;
        int triggerFrameIndex;
        List<int> triggerFrameAnimationClipIndicies = null;

        depth = Mathf.Clamp(depth, 0, 32);

        // Clip names are turned into indices once, so each trigger frame is then matched by its
        // clipIndex.
        if (animationClipsToUpdate != null)
        {
            triggerFrameAnimationClipIndicies = new List<int>();

            foreach (string animationClip in animationClipsToUpdate)
            {
                triggerFrameAnimationClipIndicies.Add(boneAnimation.GetAnimationClipIndex(animationClip));
            }
        }

        // The first bone with a matching name wins; later bones with the same name are not
        // touched.
        for (int i = 0; i < boneAnimation.mBoneSource.Length; i++)
        {
            if (boneAnimation.mBoneSource[i].boneName == boneName)
            {
                boneSourceIndex = i;
                break;
            }
        }

        // An unknown bone logs an error and changes nothing.
        if (boneSourceIndex == -1)
        {
            Debug.LogError("Could not find bone [" + boneName + "]");
            return;
        }

        foreach (TriggerFrame triggerFrame in boneAnimation.triggerFrames)
        {
            mutuallyExclusiveClipsMatch = true;
            // With no clip list every trigger frame matches.
            if (triggerFrameAnimationClipIndicies != null)
            {
                if (!triggerFrameAnimationClipIndicies.Contains(triggerFrame.clipIndex))
                {
                    mutuallyExclusiveClipsMatch = false;
                }
            }

            if (mutuallyExclusiveClipsMatch)
            {
                for (triggerFrameIndex = 0; triggerFrameIndex < triggerFrame.triggerFrameBones.Count; triggerFrameIndex++)
                {
                    // Only entries for this bone that carry a DEPTH event get the new value; other
                    // entries keep theirs.
                    if (triggerFrame.triggerFrameBones[triggerFrameIndex].boneNodeIndex == boneSourceIndex
                        && triggerFrame.triggerFrameBones[triggerFrameIndex].triggerEventTypes.Contains(TriggerFrameBone.TRIGGER_EVENT_TYPE.DEPTH))
                    {
                        triggerFrame.triggerFrameBones[triggerFrameIndex].depth = depth;
                    }
                }
            }
        }
    }

	// Смена текстуры
	public static void ChangeImages (BoneAnimation anim, string bone, string guidFrom, string guidTo, bool useGuid) 
	{
		// guidFrom and guidTo are passed on as GUIDs without lookup, both resolved in the bone's
		// current atlas; useGuid is not read.
		TextureAtlas currentAtlas = GetBoneAtlas(anim, bone);
		if (currentAtlas == null) return;
		
		ChangeImages(anim, bone, currentAtlas, currentAtlas, guidFrom, guidTo);
	}
	
	// Смена текстуры
	public static void ChangeImages (BoneAnimation anim, TextureAtlas atlasFrom, TextureAtlas atlasTo, string bone, string from, string to) 
	{
		// Names become GUIDs, each in its own atlas; if either lookup yields string.Empty, nothing
		// is replaced.
		string guidFrom = atlasFrom.GetTextureGUIDFromName(from);
		string guidTo = atlasTo.GetTextureGUIDFromName(to);
		
		if (guidFrom == string.Empty || guidTo == string.Empty) 
			return;
		
		ChangeImages(anim, bone, atlasFrom, atlasTo, guidFrom, guidTo);
	}
	
	// Смена текстуры
	public static void ChangeImages (BoneAnimation anim, TextureAtlas atlasTo, string bone, string from, string to) 
	{
		// The source atlas is whichever one the bone currently draws from; the target atlas is the
		// one given.
		TextureAtlas atlasFrom = GetBoneAtlas(anim, bone);
		
		if (atlasFrom == null) return;
		ChangeImages(anim, atlasFrom, atlasTo, bone, from, to);
	}
	
	// Смена текстуры
	public static void ChangeImages (BoneAnimation anim, string bone, string from, string to) 
	{
		// Source and target are the same atlas, so this swaps one image for another inside the
		// bone's own atlas.
		TextureAtlas currentAtlas = GetBoneAtlas(anim, bone);
		
		if (currentAtlas == null) return;
		ChangeImages(anim, currentAtlas, currentAtlas, bone, from, to);
	}


	private static void ChangeImages (BoneAnimation anim, string bone, TextureAtlas atlasFrom, TextureAtlas atlasTo, string guidFrom, string guidTo) 
	{
		// The replacement itself is done by BoneAnimation, for the bone across the whole
		// animation.
		anim.ReplaceBoneTexture(bone, atlasFrom, guidFrom, atlasTo, guidTo);
	}
	
	public static void ChangeAnimationImages (BoneAnimation anim, string animationName, string bone, string guidFrom, string guidTo, bool useGuid) 
	{
		// Same pattern as ChangeImages, but the swap is limited to the clip named animationName.
		TextureAtlas currentAtlas = GetBoneAtlas(anim, bone);
		if (currentAtlas == null) return;
		
		ChangeAnimationImages(anim, animationName, bone, currentAtlas, currentAtlas, guidFrom, guidTo);
	}
	
	public static void ChangeAnimationImages (BoneAnimation anim, string animationName, TextureAtlas atlasFrom, TextureAtlas atlasTo, string bone, string from, string to) 
	{
		string guidFrom = atlasFrom.GetTextureGUIDFromName(from);
		string guidTo = atlasTo.GetTextureGUIDFromName(to);
		
		if (guidFrom == string.Empty || guidTo == string.Empty) 
			return;
		
		ChangeAnimationImages(anim, animationName, bone, atlasFrom, atlasTo, guidFrom, guidTo);
	}
	
	public static void ChangeAnimationImages (BoneAnimation anim, string animationName, TextureAtlas atlasTo, string bone, string from, string to) 
	{
		TextureAtlas atlasFrom = SmoothMoviesController.GetBoneAtlas(anim, bone);
		
		if (atlasFrom == null) return;
		ChangeAnimationImages(anim, animationName, atlasFrom, atlasTo, bone, from, to);
	}
	
	public static void ChangeAnimationImages (BoneAnimation anim, string animationName, string bone, string from, string to) 
	{
		TextureAtlas currentAtlas = SmoothMoviesController.GetBoneAtlas(anim, bone);
		
		if (currentAtlas == null) return;
		ChangeAnimationImages(anim, animationName, currentAtlas, currentAtlas, bone, from, to);
	}

	private static void ChangeAnimationImages (BoneAnimation anim, string animationName, string bone, TextureAtlas atlasFrom, TextureAtlas atlasTo, string guidFrom, string guidTo) 
	{
		// Ends every ChangeAnimationImages path; BoneAnimation replaces the texture only inside
		// that clip.
		anim.ReplaceAnimationBoneTexture(animationName, bone, atlasFrom, guidFrom, atlasTo, guidTo);
	}
				
	// Возвращает время анимции clipName с учетом speed
	public static float GetAnimationTime (BoneAnimation anim, string clipName)
	{
		// Uses the clip's current speed; after a backward PlayAnimation that speed is negative,
		// which the Abs in the overload cancels.
		return GetAnimationTime (anim, clipName, anim[clipName].speed);
	}
	
	// Возвращает время анимции clipName с учетом speed
	public static float GetAnimationTime (BoneAnimation anim, string clipName, float speed)
	{
		
		int index = anim.GetAnimationClipIndex(clipName);
		
		// An unknown clip returns -1 before fps is read.
		if (index < 0) return -1;

		float fps = anim.mAnimationClips[index].fps;
		float frameCount = GetAnimationFrame (anim, clipName);
		
		// Duration is frames / fps / speed, made positive: 30 frames at 15 fps and speed 2 gives 1
		// second, and speed -2 gives the same.
		return Mathf.Abs(frameCount / fps / speed);
	}
	
	// Возвращает количество кадров в clipName
	public static int GetAnimationFrame (BoneAnimation anim, string clipName)
	{
		float lenght = anim.mAnimation[clipName].length;
		
		// Convert.ToInt16 rounds to the nearest integer with halves going to even, so 12.5 gives
		// 12 and 13.5 gives 14; values outside the Int16 range throw OverflowException.
		return System.Convert.ToInt16(lenght);
	}
	
    public static AnimationClipSM GetAnimationClip(BoneAnimation anim, string name)
    {
        // Searches animationData rather than the clip table used by anim[clipName], returning null
        // if either level is missing or no clip name matches.
        if (anim.animationData == null)
        {
            return null;
        }

        if (anim.animationData.animationClips == null)
        {
            return null;
        }

        foreach (AnimationClipSM c in anim.animationData.animationClips)
        {
            if (c.animationName == name)
            {
                return c;
            }
        }
        return null;
    }
	
	// Проверка анимации на существование
	public static bool CheckAnimationClip (BoneAnimation anim, string clipName)
	{
		return GetAnimationClip(anim, clipName) != null;		
	}

    // Воспоизведение анимации с учетом speedKoef
    public static float PlayAnimation(BoneAnimation anim, float speedKoef, string clipName)
    {
        // Speed comes before the clip name in this overload; the clip always plays forward.
        return PlayAnimation(anim, clipName, speedKoef, false);
    }
    
    // Воспроизведение анимации
	public static float PlayAnimation (BoneAnimation anim, string clipName, float speed, bool isPlayBack)
	{
		// A clip missing from animationData plays nothing and returns -1.
		if (!CheckAnimationClip(anim, clipName)) return -1;
		
		// Backward play starts at totalFrames with a negated speed so it runs toward frame 0;
		// forward play starts at 0.
		anim[clipName].frame = (isPlayBack) ? anim[clipName].totalFrames : 0;
		
		// Example: speed 1.5 with isPlayBack sets -1.5.
		SetAnimationSpeed(anim, clipName, (isPlayBack ? -1 : 1) * speed);
		
		anim.Play(clipName);
		
		// The returned time reads back the speed just set, so it is the duration at that speed.
		return GetAnimationTime(anim, clipName);
	}
	
	public static float PlayAnimation (BoneAnimation anim, string clipName, bool isPlayBack)
	{
		return PlayAnimation (anim, clipName, 1, isPlayBack);
	}
	
	public static float PlayAnimation (BoneAnimation anim, string clipName)
	{
		return PlayAnimation (anim, clipName, 1, false);
	}
	
	// Возвращает скорость проигрывания анимации
	public static float GetAnimationSpeed(BoneAnimation anim, string clipName)
	{
		return anim[clipName].speed;
	}
	
	// Устанавливает скорость проигрывания анимации
	public static void SetAnimationSpeed(BoneAnimation anim, string clipName, float speed)
	{
		// float.MinValue works as a sentinel that leaves the current speed unchanged.
		if (speed != float.MinValue)
			anim[clipName].speed = speed;
	}
	
    public static int GetBoneSourceID(BoneAnimation anim, string boneName)
    {
        // Linear search by boneName; -1 when no bone matches.
        for (int i = 0; i < anim.mBoneSource.Length; ++i)
        {
            if (anim.mBoneSource[i].boneName == boneName)
                return i;
        }
        return -1;
    }
	
	// Скрывает/отображает кость
	public static bool SetBoneVisible(BoneAnimation anim, string boneName, bool isVisible)
	{
		AnimationBone bone = GetBone(anim, boneName);
		// Returns false when no bone has that name; otherwise toggles the bone's active flag.
		if (bone == null) return false;
		
		bone.active = isVisible;
		return true;
	}
	
	// Возвращает кость по имени
	public static AnimationBone GetBone(BoneAnimation anim, string boneName)
	{
		int boneNum = GetBoneSourceID(anim, boneName);
		if (boneNum == -1) return null;
		
		return anim.mBoneSource[boneNum];
	}
	// Возвращает текстуру по имени кости
	public static string GetBoneTexture(BoneAnimation anim, string boneName)
	{
		AnimationBone bone = GetBone(anim, boneName);
		TextureAtlas textureAtlas = GetBoneAtlas(anim, boneName);
		if (textureAtlas == null) 
			return null;
		
		if (bone == null)
			return null;
		
		if (anim.animationData == null)
			return null;
		
		// The texture is taken from the bone's first keyframe in clip 0.
		int textureIndex = anim.animationData.GetAnimationClipBoneFromBoneDataIndex(0, bone.boneDataIndex).keyframes[0].textureIndex;
		
		// Reverse lookup: each atlas name is turned into a GUID and then an index until one equals
		// textureIndex; null if none does.
		foreach (string name in textureAtlas.textureNames)
			if (textureAtlas.GetTextureIndex(textureAtlas.GetTextureGUIDFromName(name)) == textureIndex)
				return name;
		
		return null;
	}
	
    public static TextureAtlas GetBoneAtlas(BoneAnimation anim, string boneName)
    {
        // Resolves bone, then its material index, then that material's main texture name, then the
        // atlas in textureAtlases with the same name.
        int boneIndex = GetBoneSourceID(anim, boneName);
        if (boneIndex == -1) 
			return null;
		
		AnimationBone bone = GetBone(anim, boneName);
		if (bone == null) return null;
		
		if (anim.mMaterialSource == null)
			return null;
		
		int materialIndex = bone.materialIndex;
		
		// A negative material index means no material, so there is no atlas.
		if (materialIndex < 0)
			return null;

		if (anim.mMaterialSource[materialIndex] == null)
			return null;
		
		// The atlas is matched only by name, so the atlas asset and the material's texture must
		// share a name.
		string atlasName = anim.mMaterialSource[materialIndex].mainTexture.name;
		
		for (int i = 0; i < anim.textureAtlases.Length; ++i) 
		{
			if (anim.textureAtlases[i].name == atlasName)
				return anim.textureAtlases[i];
		}
		
		return null;
    }
}
