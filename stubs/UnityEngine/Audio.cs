// Doublure du moteur Unity : le son. Rien ne sort des haut-parleurs ; une ligne est écrite
// quand un son part (clip, volume, hauteur, objet qui le porte) et quand une boucle jouée s'arrête.
using System.Globalization;

namespace UnityEngine
{
    public enum AudioType { OGGVORBIS }
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        private bool joue;
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        /// <summary>
        /// isPlaying stays true until Stop, even for a clip that does not loop, whereas in Unity it
        /// turns false once the clip ends.
        /// </summary>
        public bool isPlaying => joue;

        public void Play()
        {
            joue = true;
            Dire("♪ " + (clip != null ? clip.name : "(sans clip)"), volume);
        }

        public void PlayOneShot(AudioClip son, float volumeScale)
        {
            Dire("♪ " + son.name, volume * volumeScale);
        }

        public void Stop()
        {
            if (joue && loop) Sortie.Ecrire("♪ fin de " + (clip != null ? clip.name : "(sans clip)") + " (" + Ou() + ")");
            joue = false;
        }

        private void Dire(string quoi, float niveau)
        {
            Sortie.Ecrire(quoi + " : volume " + niveau.ToString("F2", CultureInfo.InvariantCulture)
                + ", hauteur " + pitch.ToString("F2", CultureInfo.InvariantCulture) + (loop ? ", en boucle" : "")
                + " (" + Ou() + ")");
        }

        private string Ou() => transform.root == transform ? "dans le monde" : transform.root.name;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
