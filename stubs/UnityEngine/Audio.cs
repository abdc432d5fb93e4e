// Stand-in for Unity's AudioClip and AudioSource: clips are silent and 0 s long; starting one prints `[sound] <object>: <clip>`.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }

        public float length => 0f;
        public int samples => 0;
        public int channels => 1;
        public int frequency => 44100;
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Clear(data, 0, data.Length);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        int playFrame = -1;
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public int timeSamples { get; set; }

        // A 0 s clip plays until the end of the frame it started in, unless it loops.
        public bool isPlaying => playing && (loop || Time.frameCount == playFrame);

        public void Play()
        {
            playing = true;
            playFrame = Time.frameCount;
            time = 0f;
            timeSamples = 0;
            Engine.Print("sound", name + ": " + (clip != null ? clip.name : "null"));
        }
        public void Stop() { playing = false; time = 0f; timeSamples = 0; }
        public void Pause() => playing = false;
    }
}
