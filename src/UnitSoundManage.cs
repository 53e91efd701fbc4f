/*
 * Spawns a fixed pool of MaxSources audio sources from AudioPrefab and lends them to soldiers'
 * sound requests. Update recounts idle sources and playing dialogs each frame, and moves every
 * playing source to its soldier, applying its pitch times the time scale. A request takes the
 * first idle source; if all play, it replaces the playing source whose soldier is farthest from
 * the player, among those the request may replace and only if that soldier is farther than the
 * requester.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitSoundManage : MonoBehaviour
{
    public class Sounds
    {
        public AudioSource source;
        public SpriteManager.Soldier unit; 
        public bool Dialog;
        public float Pitch;
    }

    /// <summary>
    /// Pool size, fixed when Start runs.
    /// </summary>
    public int MaxSources = 10;
    public int MaxDialogs = 6;
    public GameObject AudioPrefab;
    public List<Sounds> Sources;
    public List<SpriteManager.Soldier> Units;
    public List<SpriteManager.Soldier> QuedUnits;
    public List<AudioClip> QuedClips;
    public int AvailableSources;
    public int TotalDialogs;
    float timeScale;
    
    void Start ()
    {
        Units = new List<SpriteManager.Soldier>();
        QuedUnits = new List<SpriteManager.Soldier>();
        QuedClips = new List<AudioClip>();
        Sources = new List<Sounds>();
        Vector3 spawnPos = transform.position;
        Quaternion spawnRot = transform.rotation;
        for(int i = 0;i<MaxSources;i++)
        {
            GameObject NewSource = Instantiate(AudioPrefab, spawnPos, spawnRot);
            AudioSource NewAudio = NewSource.GetComponent<AudioSource>();
            Sounds NewSound = new Sounds();
            NewSound.source = NewAudio;
            // Each pool entry starts with a new Soldier so unit is set before the first request.
            NewSound.unit = new SpriteManager.Soldier();
            Sources.Add(NewSound);
        }
    }

    void Update()
    {
        // Each playing source's pitch is multiplied by this, so sounds slow down and speed up with
        // game time and are silent-pitched at time scale 0 until it runs again.
        timeScale = Time.timeScale;
        // Both counts are rebuilt from scratch every frame.
        AvailableSources = 0;
        TotalDialogs = 0;
        for (int i = 0; i<Sources.Count;i++)
        {
            if(Sources[i].source.isPlaying)
            {
                // Counts the playing sources that hold a dialog.
                if (Sources[i].Dialog)
                {
                    TotalDialogs++;
                }
                Sources[i].source.pitch = Sources[i].Pitch * timeScale;
                Sources[i].source.transform.position = Sources[i].unit.Trans.Position;
            }
            else
            {
                AvailableSources++;
            }
        }
    }

    /// <summary>
    /// Pitch falls within PitchStart plus or minus half of PitchVar: PitchStart 1 and PitchVar 0.2
    /// give a value from 0.9 to 1.1.
    /// </summary>
    public void RequestLocalSound(SpriteManager.Soldier unit, AudioClip clip,float PitchVar, float vol, bool Dialog, float PitchStart)
    {
        bool done = false;
        bool Closer = false;
        float CloserAmount = 0;
        int CloserTarget = -1;
        for (int i = 0;i<Sources.Count;i++)
        {
            if (!done)
            {
                if (!Sources[i].source.isPlaying)
                {
                    Sources[i].source.transform.position = unit.Trans.Position;
                    done = true;
                    // Keeps the count in step with this request until the next Update recounts.
                    AvailableSources--;
                    Sources[i].source.loop = false;
                    Sources[i].source.Stop();
                    Sources[i].source.clip = clip;
                    Sources[i].source.Play();
                    Sources[i].source.volume = vol;
                    Sources[i].unit = unit;
                    Sources[i].Dialog = Dialog;
                    float PitchRand = PitchVar * Random.value;
                    Sources[i].Pitch = PitchStart - (PitchVar * .5f)+PitchRand;
                    Sources[i].source.pitch = Sources[i].Pitch * timeScale;
                }
                else
                {
                    // A non-dialog request may replace a non-dialog sound or any sound whose
                    // soldier is over 10 away; a dialog request may replace sounds over 10 away,
                    // but not a dialog less than halfway through its clip.
                    bool MakeClose = false;
                    if (!Dialog)
                    {
                        if (!Sources[i].Dialog||Sources[i].unit.Trans.PlayerDistance>10)
                        {
                            MakeClose = true;
                        }
                    }
                    else
                    {
                        if (Sources[i].unit.Trans.PlayerDistance > 10)
                        {
                            MakeClose = true;
                        }
                        if (Sources[i].Dialog && Sources[i].source.time < (Sources[i].source.clip.length * .5f))
                        {
                            MakeClose = false;
                        }
                    }
  
                    // Keeps the farthest candidate that is farther than the requester: with
                    // candidates at 15 and 25 and a requester at 12, 25 wins; a requester at 30
                    // replaces nothing.
                    if (Sources[i].unit.Trans.PlayerDistance > CloserAmount &&MakeClose&& unit.Trans.PlayerDistance < Sources[i].unit.Trans.PlayerDistance)
                    {
                        CloserAmount = Sources[i].unit.Trans.PlayerDistance;
                        CloserTarget = i;

                    }
                }
            }
        }
        // When no source is idle and no candidate fits, the request is dropped and nothing plays.
        if(!done && CloserTarget!=-1)
        {
            Sources[CloserTarget].source.transform.position = unit.Trans.Position;
            done = true;
            Sources[CloserTarget].source.loop = false;
            Sources[CloserTarget].source.Stop();
            Sources[CloserTarget].source.clip = clip;
            Sources[CloserTarget].source.Play();
            Sources[CloserTarget].source.volume = vol;
            Sources[CloserTarget].unit = unit;
            Sources[CloserTarget].Dialog = Dialog;
            float PitchRand = PitchVar * Random.value;
            Sources[CloserTarget].Pitch = PitchStart - (PitchVar * .5f) + PitchRand;
            Sources[CloserTarget].source.pitch = Sources[CloserTarget].Pitch * timeScale;
        }
    }
	

}
