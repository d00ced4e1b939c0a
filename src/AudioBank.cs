/*
 * Extracts sound files embedded in a mod assembly and adds them to the game's sound bank.
 * LoadEmbedded stores the assembly and hooks GameManager.Spawned. On the first spawn, it starts
 * one Load coroutine for each manifest resource carrying the prefix. Load copies the resource to a
 * per-process temporary folder and reads it back through UnityWebRequest. It then either stores
 * the clip under its upper-cased file name or passes it to AddSplit, which cuts it into numbered
 * clips at the ranges DetectSegments finds. The only shared state is _assembly and _loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace LycansMods.Shared
{
    /// <summary>
    /// Son d'interface pour mods.
    ///
    /// <para><b>Emplacement.</b> Les sons sont empaquetés dans l'assemblage du mod en ressources
    /// embarquées dont le nom commence par « LycansAudio. ». À l'apparition du GameManager, ils
    /// sont extraits dans un dossier temporaire puis ajoutés à la banque de sons du jeu, sous
    /// leur nom de fichier en majuscules.</para>
    ///
    /// <para><b>Découpage.</b> Nommer un fichier <c>NOM__split.wav</c> le coupe aux silences pour
    /// créer NOM_1, NOM_2, NOM_3... Ces sons deviennent clés avec
    /// <c>AudioSource.PlayOneShot(AudioManager.Instance.soundBank.dictionary["NOM_2"])</c>.</para>
    /// </summary>
    public static class AudioBank
    {
        /// <summary>
        /// Stripped from the resource name to get the file name that is written to disk.
        /// </summary>
        public const string ResourcePrefix = "LycansAudio.";
        /// <summary>
        /// Set once by LoadEmbedded; null means no assembly is registered yet.
        /// </summary>
        private static Assembly _assembly;
        /// <summary>
        /// Set on the first spawn so that later spawns do not extract and reload the sounds again.
        /// </summary>
        private static bool _loaded;

        /// <summary>
        /// Enregistre les audios embarqués de l'assemblage donné. Ne fait rien si un assemblage
        /// est déjà enregistré.
        /// </summary>
        public static void LoadEmbedded(Assembly assembly)
        {
            // Only the first assembly is kept; later calls return here, so the hook is attached at
            // most once.
            if (_assembly != null) return;
            _assembly = assembly;
            On.GameManager.Spawned += (On.GameManager.orig_Spawned orig, GameManager self) =>
            {
                // The game's own Spawned runs first, before any sound is loaded.
                orig(self);
                if (_loaded) return;
                _loaded = true;
                foreach (string resource in _assembly.GetManifestResourceNames())
                {
                    // Each coroutine runs on the spawned GameManager, so Unity stops it if that
                    // object is destroyed.
                    if (resource.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                        self.StartCoroutine(Load(resource));
                }
            };
        }

        /// <summary>
        /// Dossier temporaire isolé par processus : plusieurs instances ne doivent pas réécrire
        /// les mêmes fichiers.
        /// </summary>
        public static string TempDir => Path.Combine(Path.GetTempPath(), "LycansModsAudio",
            System.Diagnostics.Process.GetCurrentProcess().Id.ToString());

        private static IEnumerator Load(string resource)
        {
            // Example: the resource "LycansAudio.Howl__split.wav" gives the file name
            // "Howl__split.wav".
            string fileName = resource.Substring(ResourcePrefix.Length);
            string path;
            // Declared outside the try so the request below can use the path once extraction has
            // succeeded.
            try
            {
                string dir = TempDir;
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, fileName);
                // File.Create overwrites any file with the same name left in the folder.
                using (Stream stream = _assembly.GetManifestResourceStream(resource))
                using (FileStream file = File.Create(path))
                    stream.CopyTo(file);
            }
            catch (Exception e) { Log.Error($"[AudioBank] Extraction impossible de {fileName} : {e.Message}"); yield break; }

            string name = Path.GetFileNameWithoutExtension(fileName);
            // For "Howl__split.wav", name is "Howl__split" and split is true; the suffix is
            // matched without regard to case.
            bool split = name.EndsWith("__split", StringComparison.OrdinalIgnoreCase);
            // The file URL needs forward slashes, and TypeOf picks the audio type from the
            // extension.
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + path.Replace("\\", "/"), TypeOf(path)))
            {
                if (split && request.downloadHandler is DownloadHandlerAudioClip handler)
                    handler.streamAudio = false; // un PCM complet permet d'analyser les silences
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Log.Error($"[AudioBank] Lecture impossible de {fileName} : {request.error}");
                    yield break;
                }
                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                AudioManager audio = AudioManager.Instance;
                // If the clip or the bank is missing, the error is logged and the sound is
                // dropped; nothing retries it.
                if (clip == null || audio?.soundBank?.dictionary == null)
                {
                    Log.Error($"[AudioBank] {fileName} : son ou banque de sons du jeu indisponible.");
                    yield break;
                }
                if (split)
                {
                    // "Howl__split" becomes the base key "HOWL", so its pieces are stored as
                    // HOWL_1, HOWL_2 and so on.
                    AddSplit(audio, clip, name.Substring(0, name.Length - "__split".Length).ToUpperInvariant());
                    yield break;
                }
                string key = name.ToUpperInvariant();
                clip.name = key;
                // The indexer replaces any existing entry with the same key rather than throwing.
                audio.soundBank.dictionary[key] = clip;
                Log.Info($"[AudioBank] Son « {key} » ajouté.");
            }
        }
        private static void AddSplit(AudioManager audio, AudioClip clip, string baseKey)
        {
            // Clamped to 1 so a zero channel count cannot give an empty buffer or a division by
            // zero in DetectSegments.
            int channels = Math.Max(1, clip.channels);
            // clip.samples counts frames per channel, so the buffer holds frames × channels
            // interleaved floats.
            float[] data = new float[clip.samples * channels];
            clip.GetData(data, 0);
            List<int[]> segments = DetectSegments(data, channels, clip.frequency);
            if (segments.Count == 0) { clip.name = baseKey; audio.soundBank.dictionary[baseKey] = clip; Log.Warning($"[AudioBank] « {baseKey} » : aucun segment, son entier ajouté."); return; }
            for (int i = 0; i < segments.Count; i++)
            {
                int start = segments[i][0];
                // Each segment is a half-open [start, end) frame range; for example, [4410, 13230]
                // gives 8820 frames.
                int frames = segments[i][1] - segments[i][0];
                float[] part = new float[frames * channels];
                // Frame indices are multiplied by channels to become offsets into the interleaved
                // buffer.
                Array.Copy(data, start * channels, part, 0, frames * channels);
                string key = $"{baseKey}_{i + 1}";
                AudioClip piece = AudioClip.Create(key, frames, channels, clip.frequency, false);
                piece.SetData(part, 0);
                audio.soundBank.dictionary[key] = piece;
            }
            Log.Info($"[AudioBank] « {baseKey} » découpé en {segments.Count} son(s).");
        }
        /// <summary>
        /// Scans frame by frame for runs that are loud enough. A run opens at the first frame whose
        /// peak reaches the floor and closes after a full silence window of quieter frames. Windows
        /// are fractions of a second scaled by the sample rate: at 44.1 kHz, silence is about 5292
        /// frames (0.12 s), minSegment about 2205 (0.05 s) and pad about 882 (0.02 s).
        /// </summary>
        private static List<int[]> DetectSegments(float[] data, int channels, int frequency)
        {
            int frames = data.Length / channels;
            float max = 0f;
            foreach (float v in data) max = Mathf.Max(max, Mathf.Abs(v));
            // The threshold follows the clip's loudest sample: a peak of 0.5 gives 0.04, while a
            // quiet clip peaking at 0.1 still uses 0.02.
            float floor = Mathf.Max(0.02f, max * 0.08f);
            int silence = Mathf.Max(1, (int)(frequency * 0.12f));
            int minSegment = Mathf.Max(1, (int)(frequency * 0.05f));
            // Not clamped, so at very low sample rates the padding can be zero.
            int pad = (int)(frequency * 0.02f);
            var segments = new List<int[]>();
            bool active = false;
            int start = 0;
            int quiet = 0;
            for (int frame = 0; frame < frames; frame++)
            {
                float peak = 0f;
                for (int channel = 0; channel < channels; channel++)
                    peak = Mathf.Max(peak, Mathf.Abs(data[frame * channels + channel]));
                if (peak >= floor)
                {
                    // A loud frame resets quiet, so dips shorter than the silence window do not
                    // split a sound.
                    if (!active) { active = true; start = frame; }
                    quiet = 0;
                }
                else if (active && ++quiet >= silence)
                {
                    // frame - quiet + 1 is the first frame of the quiet run, so the segment ends
                    // where the silence began.
                    AddSegment(segments, start, frame - quiet + 1, frames, minSegment, pad);
                    active = false;
                }
            }
            // A sound still active at the end of the clip is closed at the last frame.
            if (active) AddSegment(segments, start, frames, frames, minSegment, pad);
            return segments;
        }
        private static void AddSegment(List<int[]> segments, int start, int end, int frames, int minSegment, int pad)
        {
            start = Math.Max(0, start - pad);
            end = Math.Min(frames, end + pad);
            // Padding is clamped to the clip bounds, and segments still shorter than minSegment
            // are dropped. With pad 882 and minSegment 2205, a 400-frame click grows to 2164
            // frames and is discarded.
            if (end - start >= minSegment) segments.Add(new[] { start, end });
        }
        private static AudioType TypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".ogg": return AudioType.OGGVORBIS;
                case ".mp3": return AudioType.MPEG;
                case ".wav": return AudioType.WAV;
                default: return AudioType.UNKNOWN;
            }
        }
    }
}
