using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps one PlaySoundClass per clip it started; each clip gets its own AudioSource added to this
/// GameObject and destroyed when the clip completes or fades out.
/// </summary>
public class AudioController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it is null until this component's Awake has run.
	/// </summary>
	public static AudioController instance;

	private List<PlaySoundClass> listPlaySound = new List<PlaySoundClass>();

	public delegate void AudioCallback(AudioSource source);

	/// <summary>
	/// These flags are static, so a deny or allow made through one controller applies to every
	/// controller.
	/// </summary>
	private static bool isCanPlaySfx = true;
	private static bool isCanPlayVoice = true;

	public enum FADE_TYPE
	{
		fadeIn,
		fadeOut
	}

	public List<PlaySoundClass> ListPlaySound
	{
		get { return listPlaySound; }
	}

	public void PlaySoundWithCallback(PlaySoundClass sounToPlay, AudioCallback callback)
	{
		if (sounToPlay.audioSource == null)
			return;

		// Looping clips get no completion callback, so they stay in the list until a fade with
		// OnPlayComplete removes them.
		if (sounToPlay.isLoop)
		{
			sounToPlay.audioSource.Play();
		}
		else
		{
			// PlayOneShot cannot be stopped by volume alone once started; timePlayBegin moves off
			// -1 here, which marks the clip as started for the stack logic.
			sounToPlay.audioSource.PlayOneShot(sounToPlay.audioSource.clip);
			sounToPlay.timePlayBegin = Time.fixedTime;

			// The callback waits for the clip length in real time, so pausing the time scale does
			// not delay it.
			StartCoroutine(DelayedCallback(sounToPlay.audioSource, sounToPlay.audioSource.clip.length, callback));
		}
	}

	private IEnumerator PlaySoundWithDelay(float delay, PlaySoundClass sounToPlay, AudioCallback callback)
	{
		// Real time is used so the delay still runs out while Time.timeScale is zero.
		float endtime = Time.realtimeSinceStartup + delay;

		do
		{
			// The do/while yields at least one frame, even with a delay of zero.
			yield return 0;
		} while (Time.realtimeSinceStartup < endtime);

		PlaySoundWithCallback(sounToPlay, callback);
	}

	private IEnumerator DelayedCallback(AudioSource source, float time, AudioCallback callback)
	{
		float endtime = Time.realtimeSinceStartup + time;

		do
		{
			yield return 0;
		} while (Time.realtimeSinceStartup < endtime);

		if (callback != null)
			callback(source);
	}

	//XOA PLAY SOUND RA KHOI DANH SACH DANG PLAY THEO THU TU.
	private void OnPlayComplete(AudioSource audioSource)
	{
		// Stays none if the source is not found, and PlayNext then finds nothing to start.
		PlaySoundClass.AUDIO_TYPE currentAudioType = PlaySoundClass.AUDIO_TYPE.none;

		// Goes over a copy, so removing entries does not break the loop.
		foreach (PlaySoundClass p in listPlaySound.ToArray())
		{
			if (p.audioSource == null)
			{
				listPlaySound.Remove(p);
				continue;
			}

			if (p.audioSource == audioSource)
			{
				currentAudioType = p.selfAudioType;
				// Destroys only the AudioSource component, not the GameObject that holds this
				// controller.
				Destroy(p.audioSource);
				listPlaySound.Remove(p);
				break;
			}
		}

		// Starts the next stacked clip of the same audio type, so clips queued with isAddToStack
		// play one after another.
		PlayNext(currentAudioType);
	}

	public void SetVolume(VOICE_TYPE voiceType, float volume)
	{
		SetVolume(PlaySoundClass.AUDIO_TYPE.voice, voiceType, SOUND_TYPE.NONE, MUSIC_TYPE.NONE, volume);
	}

	public void SetVolume(SOUND_TYPE soundType, float volume)
	{
		SetVolume(PlaySoundClass.AUDIO_TYPE.sound, VOICE_TYPE.NONE, soundType, MUSIC_TYPE.NONE, volume);
	}

	public void SetVolume(MUSIC_TYPE musicType, float volume)
	{
		SetVolume(PlaySoundClass.AUDIO_TYPE.music, VOICE_TYPE.NONE, SOUND_TYPE.NONE, musicType, volume);
	}

	/// <summary>
	/// ALL in the matching type selects every clip of that audio type; the two unused type
	/// arguments are ignored.
	/// </summary>
	public void SetVolume(PlaySoundClass.AUDIO_TYPE audioType, VOICE_TYPE voiceType, SOUND_TYPE soundType, MUSIC_TYPE musicType, float volume)
	{
		foreach (PlaySoundClass p in listPlaySound)
		{
			//Neu khac loai audio.
            if (p.selfAudioType != audioType)
				continue;

			//Neu la voice thi check cac phan tu khac deu ALL
			if (p.selfAudioType == PlaySoundClass.AUDIO_TYPE.voice && p.selfVoiceType != voiceType && voiceType != VOICE_TYPE.ALL)
				continue;

			if (p.selfAudioType == PlaySoundClass.AUDIO_TYPE.sound && p.selfSoundType != soundType && soundType != SOUND_TYPE.ALL)
				continue;

			if (p.selfAudioType == PlaySoundClass.AUDIO_TYPE.music && p.selfMusicType != musicType && musicType != MUSIC_TYPE.ALL)
				continue;

			if (p.audioSource == null)
				continue;

			p.audioSource.volume = volume;
		}
	}

	/// <summary>
	/// Fades only looping clips, without removing them, so a later fadeIn returns them to their
	/// stored volume.
	/// </summary>
	public void FadeLoopAudio(PlaySoundClass.AUDIO_TYPE audioType, FADE_TYPE fadeType, float time)
	{
		foreach (PlaySoundClass p in listPlaySound)
		{
			if (!p.isLoop)
				continue;

			//Neu khac loai audio.
            if (p.selfAudioType != audioType)
				continue;

			try
			{
				// An earlier fade with the same name is stopped first so two tweens do not drive
				// one AudioSource at once.
				iTween.StopByName(this.gameObject, p.audioPath);
			}
			catch (Exception e)
			{
				Debug.Log("iTween StopByName Error!!! -- " + e.Message);
			}

			if (fadeType == FADE_TYPE.fadeOut)
			{
				iTween.AudioTo(
					this.gameObject,
					iTween.Hash("name", p.audioPath,
								"ignoretimescale", true,
								"audiosource", p.audioSource,
								"time", time,
								"volume", 0,
								"easetype", iTween.EaseType.linear)
				);
			}
			else
			{
				iTween.AudioTo(
					this.gameObject,
					iTween.Hash("name", p.audioPath,
								"ignoretimescale", true,
								"audiosource", p.audioSource,
								"time", time,
								"volume", p.volume,
								"easetype", iTween.EaseType.linear)
				);
			}
		}
	}

	public void FadeAudioByType(VOICE_TYPE voiceType, FADE_TYPE fadeType = FADE_TYPE.fadeOut, float time = -1f, float delay = 0f)
	{
		FadeAudioByType(PlaySoundClass.AUDIO_TYPE.voice, voiceType, SOUND_TYPE.NONE, MUSIC_TYPE.NONE, fadeType, time, delay);
	}

	public void FadeAudioByType(SOUND_TYPE soundType, FADE_TYPE fadeType = FADE_TYPE.fadeOut, float time = -1f, float delay = 0f)
	{
		FadeAudioByType(PlaySoundClass.AUDIO_TYPE.sound, VOICE_TYPE.NONE, soundType, MUSIC_TYPE.NONE, fadeType, time, delay);
	}

	public void FadeAudioByType(MUSIC_TYPE musicType, FADE_TYPE fadeType = FADE_TYPE.fadeOut, float time = -1f, float delay = 0f)
	{
		FadeAudioByType(PlaySoundClass.AUDIO_TYPE.music, VOICE_TYPE.NONE, SOUND_TYPE.NONE, musicType, fadeType, time, delay);
	}

	public void FadeAudioByType(PlaySoundClass.AUDIO_TYPE audioType, VOICE_TYPE voiceType, SOUND_TYPE soundType, MUSIC_TYPE musicType, FADE_TYPE fadeType = FADE_TYPE.fadeOut, float time = -1f, float delay = 0.0f)
	{
		// -1 stands for the camera fade time, so the audio fades in step with the screen, for
		// example 0.6 seconds.
		if (time == -1)
			time = CameraFadeController.timeCameraFade;

		//Truoc khi fade ra, xoa sound add to stack ma van chua play, xoa no di.
		for (int i = listPlaySound.Count - 1; i >= 0; --i)
		{
			//Neu khac loai audio.
            if (listPlaySound[i].selfAudioType != audioType)
				continue;

			//Neu la voice thi check cac phan tu khac deu ALL
			if (listPlaySound[i].selfAudioType == PlaySoundClass.AUDIO_TYPE.voice && listPlaySound[i].selfVoiceType != voiceType && voiceType != VOICE_TYPE.ALL)
				continue;

			if (listPlaySound[i].selfAudioType == PlaySoundClass.AUDIO_TYPE.sound && listPlaySound[i].selfSoundType != soundType && soundType != SOUND_TYPE.ALL)
				continue;

			if (listPlaySound[i].selfAudioType == PlaySoundClass.AUDIO_TYPE.music && listPlaySound[i].selfMusicType != musicType && musicType != MUSIC_TYPE.ALL)
				continue;

			if (listPlaySound[i].audioSource == null)
				continue;

			if (listPlaySound[i].isAddToStack && listPlaySound[i].timePlayBegin == -1)
			{
				listPlaySound[i].audioSource.Stop();
				Destroy(listPlaySound[i].audioSource);
				listPlaySound.RemoveAt(i);
			}
		}
		//Truoc khi fade ra, xoa sound add to stack ma van chua play, xoa no di.

		foreach (PlaySoundClass p in listPlaySound)
		{
			//Neu khac loai audio.
            if (p.selfAudioType != audioType)
				continue;

			//Neu la voice thi check cac phan tu khac deu ALL
			if (p.selfAudioType == PlaySoundClass.AUDIO_TYPE.voice && p.selfVoiceType != voiceType && voiceType != VOICE_TYPE.ALL)
				continue;

			if (p.selfAudioType == PlaySoundClass.AUDIO_TYPE.sound && p.selfSoundType != soundType && soundType != SOUND_TYPE.ALL)
				continue;

			if (p.selfAudioType == PlaySoundClass.AUDIO_TYPE.music && p.selfMusicType != musicType && musicType != MUSIC_TYPE.ALL)
				continue;

			if (p.audioSource == null)
				continue;

			// Marks a clip that fades out, so GetTimeToPlay no longer counts it while its volume
			// falls; a fade in counts it again.
			p.startFadeOut = fadeType == FADE_TYPE.fadeOut;

			try
			{
				iTween.StopByName(this.gameObject, p.audioPath);
			}
			catch (Exception e)
			{
				Debug.Log("iTween StopByName Error!!! -- " + e.Message);
			}

			if (fadeType == FADE_TYPE.fadeOut)
			{
				iTween.AudioTo(
					this.gameObject,
					iTween.Hash("delay", delay,
								"name", p.audioPath,
								"ignoretimescale", delay == 0f ? true : false,
								"audiosource", p.audioSource,
								"time", time,
								"volume", 0f,
								"easetype", iTween.EaseType.linear,
								"oncomplete", "OnPlayComplete",
								"oncompleteparams", p.audioSource)
				);
			}
			else
			{
				iTween.AudioTo(
					this.gameObject,
					iTween.Hash("delay", delay,
								"name", p.audioPath,
								"ignoretimescale", delay == 0f ? true : false,
								"audiosource", p.audioSource,
								"time", time,
								"volume", p.volume,
								"easetype", iTween.EaseType.linear)
				);
			}
		}
	}


	public void FadeOutAll()
	{
		// Cancels a pending delayed call, so calling this directly does not fade a second time
		// later.
		CancelInvoke("FadeOutAll");

		//Truoc khi fade ra, xoa sound add to stack ma van chua play, xoa no di.
		for (int i = listPlaySound.Count - 1; i >= 0; --i)
		{
			if (listPlaySound[i].audioSource == null)
				continue;

			if (listPlaySound[i].isAddToStack && listPlaySound[i].timePlayBegin == -1)
			{
				Destroy(listPlaySound[i].audioSource);
				listPlaySound.RemoveAt(i);
			}
		}
		//Truoc khi fade ra, xoa sound add to stack ma van chua play, xoa no di.

		foreach (PlaySoundClass p in listPlaySound)
		{
			if (p.audioSource == null)
				continue;

			iTween.AudioTo(
				this.gameObject,
				iTween.Hash("ignoretimescale", true,
							"audiosource", p.audioSource,
							"time", CameraFadeController.timeCameraFade,
							"volume", 0f,
							"easetype", iTween.EaseType.linear,
							"oncomplete", "OnPlayComplete",
							"oncompleteparams", p.audioSource)
			);
		}
	}

	/// <summary>
	/// Goes through Invoke by method name, so it calls the overload with no parameters.
	/// </summary>
	public void FadeOutAll(float delay)
	{
		Invoke("FadeOutAll", delay);
	}

	public void PlayMusic(MUSIC_TYPE type)
	{
		string musicPath = "Sounds/Music/" + MusicDefine.GetMusicStrByType(type);
		// A volume of 1 is later replaced by the default volume for that music type.
		Play(musicPath, 1f, 0f, false, PlaySoundClass.AUDIO_TYPE.music, SOUND_TYPE.NONE, VOICE_TYPE.NONE, type, true); //Truyen vao soundType NONE
	}

	public void PlayMusic(MUSIC_TYPE type, float volume)
	{
		string musicPath = "Sounds/Music/" + MusicDefine.GetMusicStrByType(type);
		Play(musicPath, volume, 0f, false, PlaySoundClass.AUDIO_TYPE.music, SOUND_TYPE.NONE, VOICE_TYPE.NONE, type, true); //Truyen vao soundType NONE
	}

	public float PlaySoundEffect(SOUND_TYPE type)
	{
		return PlaySoundEffect(type, 1f, 0f, false, false);
	}

	public float PlaySoundEffect(bool isLoop, SOUND_TYPE type)
	{
		return PlaySoundEffect(type, 1f, 0f, false, isLoop);
	}

	public float PlayVoice(VOICE_TYPE type)
	{
		return PlayVoice(type, 1f, 0f, false);
	}

	public float PlaySoundEffect(SOUND_TYPE type, bool isAddToStack)
	{
		return PlaySoundEffect(type, 1f, 0f, isAddToStack, false);
	}

	public float PlayVoice(VOICE_TYPE type, bool isAddToStack)
	{
		return PlayVoice(type, 1f, 0f, isAddToStack);
	}

	public float PlaySoundEffect(SOUND_TYPE type, bool isAddToStack, float delay)
	{
		return PlaySoundEffect(type, 1f, delay, isAddToStack, false);
	}

	public float PlayVoice(VOICE_TYPE type, bool isAddToStack, float delay)
	{
		return PlayVoice(type, 1f, delay, isAddToStack);
	}

	public float PlaySoundEffect(SOUND_TYPE type, float delay)
	{
		return PlaySoundEffect(type, 1f, delay, false, false);
	}

	public float PlaySoundEffect(SOUND_TYPE type, float delay, float volume)
	{
		return PlaySoundEffect(type, volume, delay, false, false);
	}

	public float PlaySoundEffect(SOUND_TYPE type, float delay, bool isLoop)
	{
		return PlaySoundEffect(type, 1f, delay, false, isLoop);
	}

	public float PlayVoice(VOICE_TYPE type, float delay)
	{
		return PlayVoice(type, 1f, delay, false);
	}

	public float PlaySoundEffect(float volume, SOUND_TYPE type)
	{
		return PlaySoundEffect(type, volume, 0f, false, false);
	}

	public float PlayVoice(float volume, VOICE_TYPE type)
	{
		return PlayVoice(type, volume, 0f, false);
	}

    public float PlaySoundEffect(SOUND_TYPE type, float volume, float delay, bool isAddToStack, bool isLoop)
	{
		// Sound effects are not kept per language, but voice clips are.
		string soundPath = string.Format("Sounds/Effects/{0}", SoundDefines.GetSoundStrByType(type));

		return Play(soundPath, volume, delay, isAddToStack, PlaySoundClass.AUDIO_TYPE.sound, type, VOICE_TYPE.NONE, MUSIC_TYPE.NONE, isLoop);
    }

	public float PlayVoice(VOICE_TYPE type, float volume, float delay, bool isAddToStack)
	{
		string voicePath = string.Format("Sounds/Voice/{0}/{1}", ConfigMain.CurrentLanguage, VoiceDefines.GetVoiceStrByType(type));

		return Play(voicePath, volume, delay, isAddToStack, PlaySoundClass.AUDIO_TYPE.voice, SOUND_TYPE.NONE, type, MUSIC_TYPE.NONE, false); //Truyen vao SOUND_TYPE NONE
	}

	//TRA VE VOICE DANG PLAY HAY KHONG
	public bool IsVoicePlayNow()
	{
		return IsVoicePlayNow(VOICE_TYPE.ALL);
	}

	public bool IsVoicePlayNow(VOICE_TYPE type)
	{
		foreach (PlaySoundClass p in listPlaySound)
		{
			if (p.selfAudioType != PlaySoundClass.AUDIO_TYPE.voice)
				continue;

			if (p.selfVoiceType == type || type == VOICE_TYPE.ALL)
				return true;
		}

		return false;
	}

	public bool IsSoundPlayNow()
	{
		return IsSoundPlayNow(SOUND_TYPE.ALL);
	}

	public PlaySoundClass GetSoundPlayClassNow(SOUND_TYPE type)
	{
		List<PlaySoundClass> listAudio = new List<PlaySoundClass>();

		foreach (PlaySoundClass p in listPlaySound)
		{
			if (p.selfAudioType != PlaySoundClass.AUDIO_TYPE.sound)
				continue;

			if (p.selfSoundType == type || type == SOUND_TYPE.ALL)
				listAudio.Add(p);
		}

		//Lay ThoiGian khoi tao.
		float maxTime = -1f;
		PlaySoundClass finalClass = null;
		foreach (PlaySoundClass a in listAudio)
		{
			if (a.timePlayBegin > maxTime)
			{
				maxTime = a.timePlayBegin;
				finalClass = a;
			}
		}
		//Lay ThoiGian khoi tao.

		return finalClass;
	}

	public bool IsSoundPlayNow(SOUND_TYPE type)
	{
		return (GetSoundPlayClassNow(type) != null);
	}

	public bool IsMusicPlayNow()
	{
		return IsMusicPlayNow(MUSIC_TYPE.ALL);
	}

	public bool IsMusicPlayNow(MUSIC_TYPE type)
	{
		foreach (PlaySoundClass p in listPlaySound)
		{
			if (p.selfAudioType != PlaySoundClass.AUDIO_TYPE.music)
				continue;

			if (p.selfMusicType == type || type == MUSIC_TYPE.ALL)
				return true;
		}

		return false;
	}
	//TRA VE VOICE DANG PLAY HAY KHONG

	//TRA VE THOI GIAN DO DAI AUDIO.
	//Neu TAT VOICE thi tra ve LENGTH = 0

	public float GetVoiceLength(VOICE_TYPE type)
	{
		if (!ConfigMain.IsPlayVoice)
			return 0;

		string voicePath = string.Format("Sounds/Voice/{0}/{1}", ConfigMain.CurrentLanguage, VoiceDefines.GetVoiceStrByType(type));
		AudioClip voiceClip = Resources.Load(voicePath) as AudioClip;

		if (voiceClip == null)
			return 0.0f;

		return voiceClip.length;
	}

	public float GetSoundLength(SOUND_TYPE type)
	{
		if (!ConfigMain.IsPlaySfx)
			return 0;

		string soundPath = string.Format("Sounds/Effects/{0}", SoundDefines.GetSoundStrByType(type));
		AudioClip soundClip = Resources.Load(soundPath) as AudioClip;

		if (soundClip == null)
			return 0.0f;

		return soundClip.length;
	}
	//TRA VE THOI GIAN DO DAI AUDIO.


	//TRA VE THOI GIAN KET THUC
	//TRA VE THOI GIAN CUA SOUND TU LUC BAT DAU PLAY, HOAC TU LUC ADD TOI STACK DEN LUC KET THUC VA TINH NOT THOI GIAN DIEN RA.
	public float GetSoundPlayEnd(SOUND_TYPE type)
	{
		float playEnd = 0f;

		foreach (PlaySoundClass p in listPlaySound)
		{
			if (p.selfAudioType != PlaySoundClass.AUDIO_TYPE.sound)
				continue;

			if (p.selfSoundType != type)
				continue;

			// Start time is the real start, or the time added plus delay if not started; for
			// example begin 10, clip 3, now 12 gives 1 second left. Only the last matching clip
			// counts.
			playEnd = (p.timePlayBegin != -1 ? p.timePlayBegin : p.timeAdded + p.delay) + p.audioSource.clip.length - Time.fixedTime;

			playEnd = playEnd < 0f ? 0f : playEnd;
		}

		return playEnd;
	}

	public float GetVoicesPlayEnd()
	{
		return GetTimeToPlay(null);
	}
	//TRA VE THOI GIAN KET THUC.

	private void DenyVoice()
	{
		isCanPlayVoice = false;
	}

	private void AllowVoice()
	{
		isCanPlayVoice = true;
	}

	private void DenySfx()
	{
		isCanPlaySfx = false;
	}

	private void AllowSfx()
	{
		isCanPlaySfx = true;
	}

	//Private => Su dung delay
	public void SetVoiceAllow(bool flag, float delay = 0f)
	{
		if (flag)
		{
			// A delay of exactly zero applies at once and cancels a pending call of the same name;
			// any other delay just schedules it.
			if (delay == 0f)
			{
				CancelInvoke("AllowVoice");
				AllowVoice();
			}
			else
			{
				Invoke("AllowVoice", delay);
			}
		}
		else
		{
			if (delay == 0f)
			{
				CancelInvoke("DenyVoice");
				DenyVoice();
			}
			else
			{
				Invoke("DenyVoice", delay);
			}
		}
	}

	public void SetSxfAllow(bool flag, float delay = 0f)
	{
		if (flag)
		{
			if (delay == 0f)
			{
				CancelInvoke("AllowSfx");
				AllowSfx();
			}
			else
			{
				Invoke("AllowSfx", delay);
			}
		}
		else
		{
			if (delay == 0f)
			{
				CancelInvoke("DenySfx");
				DenySfx();
			}
			else
			{
				Invoke("DenySfx", delay);
			}
		}
	}
	//Private => Su dung delay

	private void PlayNext(PlaySoundClass.AUDIO_TYPE audioType)
	{
		// Only the first stacked clip of the type that has not started is looked at; if it still
		// has to wait, nothing else starts.
		foreach (PlaySoundClass p in listPlaySound)
		{
			if (p.selfAudioType == audioType)
			{
				if (p.isAddToStack && p.timePlayBegin == -1)
				{
					if (GetTimeToPlay(p) != 0f)
					{
						return;
					}

					StartCoroutine(PlaySoundWithDelay(p.delay, p, OnPlayComplete));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns how long a stacked clip must still wait: the longest time left among unstacked clips
	/// of its type, plus the time left of every stacked clip ahead of it in the list. Unstacked
	/// clips always get 0.
	/// </summary>
	private float GetTimeToPlay(PlaySoundClass sound)
	{
		float totalDelay = 0f;

		// A null argument measures the voices: the longest unstacked voice plus every stacked one.
		if (sound != null && !sound.isAddToStack)
		{
			return totalDelay;
		}
		//TINH GET TIME CHO KHONG ADD TO STACK.
		float maxDelay = 0f;

		foreach (PlaySoundClass p in listPlaySound)
		{
			//Neu bat dau fade roi thi khong tinh nua.
			if (p.startFadeOut)
				continue;

			//Khac loai audio.
            if (p.selfAudioType != (sound != null ? sound.selfAudioType : PlaySoundClass.AUDIO_TYPE.voice))
				continue;

			if (p.isAddToStack)
				continue;

			float p_timePlayBegin = p.timePlayBegin;
			float p_delay = 0f;
			if (p_timePlayBegin == -1)
			{
				// A clip that has not started is counted as if it started now, so its whole length
				// is added.
				p_timePlayBegin = Time.fixedTime;
			}
			p_delay = p_timePlayBegin + p.audioSource.clip.length - Time.fixedTime;

			//USE FOR MAX
			if (maxDelay < p_delay)
			{
				maxDelay = p_delay;
			}
			//USE FOR MAX
		}

		totalDelay += maxDelay;
		//END GETTIME FOR NOT ADD TO STACK
		//USE FOR SUM
		foreach (PlaySoundClass p in listPlaySound)
		{
			//Neu bat dau fade roi thi khong tinh nua.
			if (p.startFadeOut)
				continue;

			if (!p.isAddToStack)
				continue;

			//SOUND LONG AU
			//Neu ADD TO STACK va add toi thang nay thi dung lai (KHI EXCUTE PLAY THUC TU SOUND TO MATCH . MP3)
			//NHUNG voi nhung sound dung PlayOneShot thi ko the dung lai ngay lap tuc, phai auto play het
			if (p == sound)
			{
				// Only clips ahead of this one in the list add to its wait, which gives first-in,
				// first-out order.
				break;
			}
			//SOUND LONG AU

			float p_timePlayBegin = p.timePlayBegin;
			float p_delay = 0f;
			if (p_timePlayBegin == -1)
			{
				p_timePlayBegin = Time.fixedTime;
			}
			p_delay = p_timePlayBegin + p.audioSource.clip.length - Time.fixedTime;

			totalDelay += p_delay;
		}
		//END USE FOR SUM

		return totalDelay;
	}

	//TRA VE THOI GIAN PHAT AUDIO O AUDIO SOURCE.
	private float Play(string resourceStr, float volume, float delay, bool isAddToStack, PlaySoundClass.AUDIO_TYPE audioType, SOUND_TYPE soundType, VOICE_TYPE voiceType, MUSIC_TYPE musicType, bool isLoop)
	{
		//Check LOAI AUDIO va CHE DO CA NHAN AM THANH.
		if (!ConfigMain.IsPlayVoice || !isCanPlayVoice)
		{
			if (audioType == PlaySoundClass.AUDIO_TYPE.voice)
			{
				return 0f;
			}
		}

		// Each kind returns 0 early when its setting is off, before any clip is loaded or any
		// source is added.
		if (!ConfigMain.IsPlayMusic && audioType == PlaySoundClass.AUDIO_TYPE.music)
		{
			return 0f;
		}

		if (!ConfigMain.IsPlaySfx || !isCanPlaySfx)
		{
			if (audioType == PlaySoundClass.AUDIO_TYPE.sound)
			{
				return 0f;
			}
		}
		//Check LOAI AUDIO va CHE DO CA NHAN AM THANH.

		//LOAD AUDIO
		AudioClip clip = Resources.Load(resourceStr) as AudioClip;
		//LOAD AUDIO

		if (clip == null)
		{
			Debug.LogError(resourceStr);
			return 0.0f;
		}

		//Check Volume fix
		if (audioType == PlaySoundClass.AUDIO_TYPE.sound)
		{
			// A volume of exactly 1 means use the default for that type; any other value is used
			// as given.
			volume = volume == 1f ? SoundDefines.GetVolume(soundType) : volume;
		}
		else if (audioType == PlaySoundClass.AUDIO_TYPE.music)
		{
			volume = volume == 1f ? MusicDefine.GetVolume(musicType) : volume;
		}
		else if (audioType == PlaySoundClass.AUDIO_TYPE.voice)
		{
			volume = volume == 1f ? VoiceDefines.GetVolume() : volume;
		}
		//Check Volume fix

		PlaySoundClass playSoundClass = new PlaySoundClass ();
		playSoundClass.audioPath = resourceStr;
		playSoundClass.audioSource = this.gameObject.AddComponent<AudioSource>();
		//AUDIO SOURCE OVER ALL CT
		playSoundClass.audioSource.volume = volume;
		//AUDIO SOURCE OVER ALL CT
		playSoundClass.audioSource.clip = clip;
		playSoundClass.delay = delay;
		playSoundClass.volume = volume;
		playSoundClass.isLoop = isLoop;
		playSoundClass.isAddToStack = isAddToStack;
		playSoundClass.selfAudioType = audioType;
		playSoundClass.timeAdded = Time.fixedTime;

		playSoundClass.selfSoundType = soundType;
		playSoundClass.selfVoiceType = voiceType;
		playSoundClass.selfMusicType = musicType;

		//AUDIO SOURCE
		playSoundClass.audioSource.playOnAwake = false;
		playSoundClass.audioSource.loop = playSoundClass.isLoop;
		//AUDIO SOURCE

		if (audioType == PlaySoundClass.AUDIO_TYPE.music)
		{
			// Music is set to play on awake as well, which is separate from the coroutine below.
			playSoundClass.audioSource.playOnAwake = true;
		}
		else if (audioType == PlaySoundClass.AUDIO_TYPE.voice)
		{
			//Neu khong add to stack thi phai stop tat tat ca cac voice cu di.
			if (!playSoundClass.isAddToStack)
			{
				// An unstacked voice fades out every voice already in the list before it is added,
				// so only one voice speaks at a time.
				FadeAudioByType(PlaySoundClass.AUDIO_TYPE.voice, VOICE_TYPE.ALL, SOUND_TYPE.NONE, MUSIC_TYPE.NONE, FADE_TYPE.fadeOut, -1, 0f);
			}
			//Neu khong add to stack thi phai stop tat tat ca cac voice cu di.
		}

		listPlaySound.Add(playSoundClass);

		// This runs after the Add, so the new clip is part of the wait it computes.
		float totalDelay = GetTimeToPlay(playSoundClass);

		//Sound chua play va bat dau add to stack
		if (totalDelay != 0)
		{
			// A stacked clip that must wait is not started here; PlayNext starts it later. The
			// return gives its wait plus length plus delay.
			return (totalDelay + playSoundClass.audioSource.clip.length + playSoundClass.delay);
		}

		StartCoroutine(PlaySoundWithDelay(delay, playSoundClass, OnPlayComplete));

		return clip.length;
	}
	//TRA VE THOI GIAN PHAT AUDIO O AUDIO SOURCE.

	void Awake() {
		instance = this.GetComponent<AudioController>();
	}
}
