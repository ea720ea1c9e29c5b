/*
 * Plays all game sound through one scene-wide instance. Short effects go through a fixed ring of
 * 40 pooled sources, looping sounds are attached to the object they follow, and music and ambience
 * each use a pair of sources that crossfade. Clips are loaded from Resources by folder and key,
 * cached, and one variant is picked at random per play. Static calls do nothing until Awake has
 * set the instance. Update drives every fade using unscaled time, so fades keep running while the
 * game is paused, and volume levels are read from and written back to the save data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>Áudio: pool de AudioSources 3D (one-shots), loops de ambiente e músicas com crossfade.
    /// Sons podem vir de Resources (Resources/Audio) ou ser pedidos por chave.</summary>
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared by ResetStatics before scenes load, so a stale instance from an
        /// earlier play session is not kept.
        /// </summary>
        public static AudioManager I;
        /// <summary>
        /// master is applied to AudioListener.volume every frame; music is the level the active
        /// music source fades toward; sfx scales one-shots, loops and ambience.
        /// </summary>
        public float master = 1f;
        public float music = 0.55f;
        public float sfx = 1f;

        /// <summary>
        /// Keyed by "folder/key". An empty result is cached too, so a missing key isn't searched
        /// again on every play.
        /// </summary>
        readonly Dictionary<string, AudioClip[]> clips = new Dictionary<string, AudioClip[]>();
        /// <summary>
        /// Last unscaled play time per key, used to drop repeats that come too fast.
        /// </summary>
        readonly Dictionary<string, float> lastPlay = new Dictionary<string, float>();
        readonly List<AudioSource> pool = new List<AudioSource>();
        int poolIndex;
        AudioSource musicA, musicB;
        /// <summary>
        /// True while musicA is the source fading in and musicB the one fading out.
        /// </summary>
        bool musicOnA = true;
        /// <summary>
        /// amb1 is always the incoming ambience and amb2 the outgoing one; Ambience swaps them.
        /// </summary>
        AudioSource amb1, amb2;
        string currentMusic, currentAmb;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { I = null; }

        void Awake()
        {
            I = this;
            for (int i = 0; i < 40; i++) pool.Add(NewSource("sfx" + i, false));
            musicA = NewSource("musicA", true);
            musicB = NewSource("musicB", true);
            amb1 = NewSource("amb1", true);
            amb2 = NewSource("amb2", true);
            foreach (var s in new[] { musicA, musicB, amb1, amb2 }) { s.spatialBlend = 0; s.volume = 0; }
            var d = SaveSystem.Data;
            master = d.volMaster; music = d.volMusic; sfx = d.volSfx;
            AudioListener.volume = master;
        }

        AudioSource NewSource(string n, bool loop)
        {
            var go = new GameObject(n);
            go.transform.SetParent(transform);
            var s = go.AddComponent<AudioSource>();
            s.playOnAwake = false; s.loop = loop;
            // Linear rolloff: full volume within 6 units, silent past 110.
            s.rolloffMode = AudioRolloffMode.Linear;   // 3D: distância curta
            s.minDistance = 6f; s.maxDistance = 110f;
            s.dopplerLevel = 0f;
            return s;
        }

        /// <summary>Variantes de uma chave: todos os clipes em "folder/key".</summary>
        public AudioClip[] Get(string key, string folder = "Audio")
        {
            if (string.IsNullOrEmpty(key)) return null;
            string path = folder + "/" + key;
            if (!clips.TryGetValue(path, out var c))
            {
                c = Resources.LoadAll<AudioClip>(path);
                clips[path] = c;
            }
            return c;
        }

        public AudioClip Pick(string key, string folder = "Audio")
        {
            var c = Get(key, folder);
            if (c == null || c.Length == 0) return null;
            return c[Random.Range(0, c.Length)];
        }

        // ------------ API estática usada pelo jogo ------------
        public static void Play(string key, Vector3 pos, float vol = 1f, float pitchVar = 0.08f, float minInterval = 0.04f)
        {
            if (I == null) return;
            I.PlayInternal(key, pos, vol, pitchVar, minInterval, true);
        }

        public static void Play2D(string key, float vol = 1f)
        {
            if (I == null) return;
            I.PlayInternal(key, Vector3.zero, vol, 0.02f, 0.02f, false);
        }

        void PlayInternal(string key, Vector3 pos, float vol, float pitchVar, float minInterval, bool spatial)
        {
            var clip = Pick(key);
            if (clip == null) return;
            float now = Time.unscaledTime;
            // Throttle per key: with the default 0.04 s, a second call for the same key 0.03 s
            // later is dropped. The stamp is written only when a clip exists and the sound
            // actually plays.
            if (lastPlay.TryGetValue(key, out float last) && now - last < minInterval) return;
            lastPlay[key] = now;
            var s = pool[poolIndex];
            // Round robin over the 40 sources: a 41st sound in quick succession takes over the
            // oldest source, even if it is still playing.
            poolIndex = (poolIndex + 1) % pool.Count;
            s.transform.position = pos;
            s.spatialBlend = spatial ? 1f : 0f;
            // With pitchVar 0.08 the pitch lands between 0.92 and 1.08.
            s.pitch = 1f + Random.Range(-pitchVar, pitchVar);
            // Only sfx is applied here; master reaches the sound through AudioListener.volume.
            s.volume = vol * sfx;
            s.clip = clip; s.loop = false;
            s.Play();
        }

        /// <summary>Loop contínuo preso a um objeto.</summary>
        public static AudioSource Loop(string key, Transform follow, float vol)
        {
            if (I == null) return null;
            var clip = I.Pick(key);
            if (clip == null) return null;
            // The source is added to the followed object, so it moves and is destroyed with it. It
            // is returned so the caller can stop or remove it.
            var src = follow.gameObject.AddComponent<AudioSource>();
            src.clip = clip; src.loop = true;
            src.spatialBlend = 1f; src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 4f; src.maxDistance = 60f; src.dopplerLevel = 0f;
            src.volume = vol * I.sfx;
            // Starting at a random point in the first 90% keeps several loops of the same clip
            // from sounding in unison.
            src.time = Random.Range(0f, clip.length * 0.9f);
            src.Play();
            return src;
        }

        public static void Music(string key)
        {
            // Asking for the track already set does nothing, so repeated calls don't restart it.
            if (I == null || I.currentMusic == key) return;
            I.currentMusic = key;
            // Loads the new track into the idle source and flips musicOnA, so Update fades it in
            // and fades the other out. If no clip is found, the new source stays silent and the
            // music fades to nothing.
            var next = I.musicOnA ? I.musicB : I.musicA;   // crossfade: novo em um src, antigo esvai
            I.musicOnA = !I.musicOnA;
            next.clip = I.Pick(key, "Music");
            next.volume = 0f;
            if (next.clip != null) next.Play();
        }

        public static void Ambience(string key)
        {
            if (I == null || I.currentAmb == key) return;
            I.currentAmb = key;
            var next = I.amb1; I.amb1 = I.amb2; I.amb2 = next; // swap
            I.amb1.clip = I.Pick(key);
            I.amb1.volume = 0f;
            if (I.amb1.clip != null) I.amb1.Play();
        }

        void Update()
        {
            // Volume moves 0.5 units per second of unscaled time. Fading from 0 to the default
            // music level of 0.55 takes 1.1 s; a full fade from 0 to 1 takes 2 s.
            float dt = Time.unscaledDeltaTime * 0.5f; // ~2s de crossfade
            var incoming = musicOnA ? musicA : musicB;
            var outgoing = musicOnA ? musicB : musicA;
            incoming.volume = Mathf.MoveTowards(incoming.volume, music, dt);
            outgoing.volume = Mathf.MoveTowards(outgoing.volume, 0f, dt);
            // Sources are stopped once fully faded, so they don't keep playing silently.
            if (outgoing.volume <= 0f && outgoing.isPlaying) outgoing.Stop();
            amb1.volume = Mathf.MoveTowards(amb1.volume, 0.5f * sfx, dt);
            amb2.volume = Mathf.MoveTowards(amb2.volume, 0f, dt);
            if (amb2.volume <= 0f && amb2.isPlaying) amb2.Stop();
            AudioListener.volume = master;
        }

        /// <summary>
        /// Music, ambience and master follow on the next Update, while only sounds started
        /// afterwards use the new sfx. The values are saved at once.
        /// </summary>
        public void ApplyVolumes(float m, float mu, float s)
        {
            master = m; music = mu; sfx = s;
            var d = SaveSystem.Data; d.volMaster = m; d.volMusic = mu; d.volSfx = s; SaveSystem.Save();
        }
    }
}
