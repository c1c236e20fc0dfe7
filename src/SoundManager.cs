/*
 * Plays background music and three kinds of sound effects through four AudioSources on one
 * persistent instance. Music volume sits in slot 0 and effect volume in slot 1 of a shared volume
 * array. LoadSettingVol refreshes that array from stored preferences before each play, and on
 * every frame when no fade is running. Clips are found by formatting their id into a resource
 * path. PlayBGM and StopBGM set up fades, and Update carries them out frame by frame, stopping the
 * music when a fade-out reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using System;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Sound ids for characters 1 to 8: the first five run from 13 to 17 and the last three from 37
    /// to 39.
    /// </summary>
    private enum NpcSound
    {
        Npc001 = 13,
        Npc002,
        Npc003,
        Npc004,
        Npc005,
        Npc006 = 37,
        Npc007,
        Npc008,
    };

    private const string EXTENSION = ".mp3";

    // Music ids (Sounds/MusicNNN) and event sound ids (Sounds/SoundNNN) named by their use.
    public class BGM { public const int Victory = 3, Fail = 4; }
    public class Event { public const int GameButton = 1; }
    public class SOUND_TYPE { public const int LABYRINTH_GATE_CLOSE = 3, BTN_CLICK = 1; }

    #region 공용 audio front
    public AudioSource audioPlayerBGM;
    public AudioSource audioPlayerTimer;
    public AudioSource audioPlayerEvent;
    public AudioSource audioPlayerAniEvent;
    #endregion

    static SoundManager _instance = null;
    public static SoundManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Volume change per second while a music fade runs; a positive value fades in and a negative
    /// value fades out.
    /// </summary>
    private float _inScondChangeVol = 0;
    /// <summary>
    /// Set while a fade is in progress; Update then ramps the music instead of re-reading settings.
    /// </summary>
    private bool _needChangeVol = false;
    /// <summary>
    /// Index 0 is the music volume; index 1 is the volume shared by the timer, event and animation
    /// event sources.
    /// </summary>
    private float[] _settingVol = new float[2];

    private void LoadSettingVol()
    {
        if (PlayerPrefManager.instance != null)
        {
            _settingVol = PlayerPrefManager.instance.GetVolume();

            LitJson.JsonData setting = PlayerPrefManager.instance.GetSetting();

            // A missing Music key counts as full volume and a value of False mutes; any other
            // value keeps the level from GetVolume.
            if (!setting.Keys.Contains("Music"))
            {
                _settingVol[0] = 1;
            }
            else
            {
                if (setting["Music"].ToString() == "False")
                {
                    _settingVol[0] = 0;
                }

            }

            if (!setting.Keys.Contains("Sound"))
            {
                _settingVol[1] = 1;
            }
            else
            {
                if (setting["Sound"].ToString() == "False")
                {
                    _settingVol[1] = 0;
                }

            }
        }
        else
        {
            // Defaults used when no preference store exists.
            _settingVol[0] = 0.6f;
            _settingVol[1] = 1f;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject); 
        }
        else if (_instance != this)
        {
            // A second copy removes its own object; either way, the surviving instance is
            // initialized again below.
            Destroy(this.gameObject); 
        }

        // init
        _instance.Initialize();
    }

    void Update()
    {
        if (_needChangeVol)
        {
            // Each frame moves the volume by the per-second rate times the frame time; with a rate
            // of 0.3 and a 0.02 s frame, it rises by 0.006.
            audioPlayerBGM.volume += _inScondChangeVol * Time.deltaTime;

            if (audioPlayerBGM.volume >= _settingVol[0])
            {
                audioPlayerBGM.volume = _settingVol[0];
                _needChangeVol = false;
            }
            else if (audioPlayerBGM.volume == 0)
            {
                // A fade-out ends only when the volume lands exactly on zero, and the clip is then
                // stopped.
                _needChangeVol = false;
                StopBGM();
            }
        }
        else
        {
            // Without a fade, settings are reread every frame and pushed to all four sources only
            // when either level changed, so a settings change takes effect at once.
            float[] befeVol = new float[2];
            befeVol[0] = _settingVol[0];
            befeVol[1] = _settingVol[1];

            LoadSettingVol();

            if (befeVol[0] != _settingVol[0] || befeVol[1] != _settingVol[1])
            {
                audioPlayerBGM.volume = _settingVol[0];
                audioPlayerTimer.volume = _settingVol[1];
                audioPlayerEvent.volume = _settingVol[1];
                audioPlayerAniEvent.volume = _settingVol[1];
            }
        }
    }

    public void Initialize()
    {
        _inScondChangeVol = 0;
        _needChangeVol = false;
        LoadSettingVol();
    }

    public void PlayBGM(int musicID, bool loop = true, float time = 0)
    {
        // Ids are padded to three digits, so 3 loads Sounds/Music003; music comes from Resources
        // while effects go through AssetsManager.
        string name = string.Format("Music{0:000}", musicID);
        AudioClip clip = Resources.Load<AudioClip>("Sounds/" + name);
        if (null == clip)
        {
            UnityEngine.Debug.Log("No find the music :" + musicID);
            return;
        }
        
        LoadSettingVol();

        if (time != 0)
        {
            // The rate makes the fade-in last time seconds: a music setting of 0.6 over 2 seconds
            // gives 0.3 per second.
            _inScondChangeVol = _settingVol[0] / time;
            audioPlayerBGM.volume = 0;
            _needChangeVol = true;
        }
        else
        {
            audioPlayerBGM.volume = _settingVol[0];
        }
        
        audioPlayerBGM.clip = clip;
        audioPlayerBGM.loop = loop;
        audioPlayerBGM.Play();
    }

    public void StopBGM(float time = 0)
    {
        if (time != 0)
        {
            // The fade-out rate is based on the current volume, so 0.6 over 3 seconds drops by 0.2
            // per second; once it reaches zero, Update calls StopBGM again with no time.
            _inScondChangeVol = -(audioPlayerBGM.volume / time);
            _needChangeVol = true;
        }
        else
        {
            _needChangeVol = false;
        }

        if (!_needChangeVol)
        {
            audioPlayerBGM.Stop();
        }
    }

    IEnumerator timer(int t)
    {
        yield return new WaitForSeconds(t);
    }

    /// <summary>
    /// 반복 재생 시간이 있는 음원 용
    /// 0 = 끝까지
    /// </summary>
    /// <param name="soundID">The sound id.</param>
    /// <param name="time">The time.</param>
    /// <param name="repeatRate">The repeat rate.</param> 
    public void PlayTimerSound(int soundID, float time, float repeatRate)
    {
        string name = string.Format("Sound{0:000}", soundID);
        AudioClip clip = AssetsManager.instance.GetAsset<AudioClip>( "Sounds/" + name );
        if (null == clip)
        {
            UnityEngine.Debug.Log("No find the music :" + soundID);
            return;
        }

        LoadSettingVol();

        audioPlayerTimer.volume = _settingVol[1];
        audioPlayerTimer.clip = clip;

        // A zero repeat rate loops the clip at once and ignores time; otherwise the clip plays
        // once after time seconds and again every repeatRate seconds.
        if (repeatRate == 0)
        {
            audioPlayerTimer.loop = true;
            audioPlayerTimer.Play();
        }
        else
        {
            audioPlayerTimer.loop = false;
            // Clears any earlier schedule so repeated calls don't stack; the method is named by
            // string, so renaming PlayAudioPlayerTimer breaks this.
            CancelInvoke("PlayAudioPlayerTimer");
            InvokeRepeating("PlayAudioPlayerTimer", time, repeatRate);
        }
    }

    void PlayAudioPlayerTimer()
    {
        audioPlayerTimer.Play();
    }

    public void StopTimerSound()
    {
        // Cancels the schedule as well, or the clip would restart at the next repeat.
        CancelInvoke("PlayAudioPlayerTimer");
        audioPlayerTimer.Stop();
    }

    public void PlayEventSound(int soundID, bool loop = true)
    {
        string name = string.Format("Sound{0:000}", soundID);
        AudioClip clip = AssetsManager.instance.GetAsset<AudioClip>("Sounds/" + name);
        if (null == clip)
        {
            UnityEngine.Debug.Log("No find the music :" + soundID);
            return;
        }

        LoadSettingVol();

        audioPlayerEvent.volume = _settingVol[1];
        audioPlayerEvent.clip = clip;
        audioPlayerEvent.Play();
    }

    public void StopEventSound()
    {
        audioPlayerEvent.Stop();
    }

    public void PlayAniEventSound(int soundID, bool loop = true)
    {
        string name = string.Format("Sound{0:000}", soundID);
        AudioClip clip = AssetsManager.instance.GetAsset<AudioClip>("Sounds/" + name);
        if (null == clip)
        {
            UnityEngine.Debug.Log("No find the music :" + soundID);
            return;
        }

        LoadSettingVol();

        audioPlayerAniEvent.volume = _settingVol[1];
        audioPlayerAniEvent.clip = clip;
        audioPlayerAniEvent.Play();
    }

    public void StopAniEventSound()
    {
        audioPlayerAniEvent.Stop();
    }

	// 사전 순서대로 배열된 캐릭터 번호를 집어넣어주면 사운드 번호 리턴
	public static int GetNpcSound(int charID) {

		// Characters outside 1 to 8 get 0; for example, charID 7 maps to 38.
		int soundID = 0;
		switch (charID) {
		case 1: soundID = (int)NpcSound.Npc001;break;
		case 2: soundID = (int)NpcSound.Npc002;break;
		case 3: soundID = (int)NpcSound.Npc003;break;
		case 4: soundID = (int)NpcSound.Npc004;break;
		case 5: soundID = (int)NpcSound.Npc005;break;
		case 6: soundID = (int)NpcSound.Npc006;break;
		case 7: soundID = (int)NpcSound.Npc007;break;
		case 8: soundID = (int)NpcSound.Npc008;break;
		}
		return soundID;
	}
}
