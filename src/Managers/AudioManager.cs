/*
 * Plays the game's sound effects through a set of audio sources assigned in the inspector, and
 * keeps one manager alive across scene loads. Callers reach it through the static Instance, which
 * finds the first manager in the loaded scenes and caches it. Start destroys any manager that is
 * not the cached one, then fades the environment sound in over three seconds and marks the
 * survivor to persist. While their source is already playing, calls for the walk, run, put-mask
 * and healing effects are ignored, and each of these has a matching Stop method; attack, hit and
 * flag effects call Play on every request, which restarts the clip.
 */
using System.Collections;
using UnityEngine;

namespace Managers {
    public class AudioManager: MonoBehaviour {
        
        [Header("Audio Source")]

        [SerializeField]
        private AudioSource environmentSoundEffectSource;
        [SerializeField]
        private AudioSource runSoundSource;
        [SerializeField]
        private AudioSource walkSoundSource;
        [SerializeField]
        private AudioSource hitSoundSource;
        [SerializeField]
        private AudioSource attackSoundSource;
        [SerializeField]
        private AudioSource putMaskSoundSource;
        [SerializeField]
        private AudioSource healingMaskSoundSource;
        [SerializeField]
        private AudioSource bringFlagSoundSource;
         
        private static AudioManager _instance;
        public static AudioManager Instance {
            get  {
                if(_instance != null) {
                    return _instance;
                }

                // The search runs only while nothing is cached; later reads return the stored
                // reference.
                _instance = FindFirstObjectByType<AudioManager>();
                if(_instance == null) {
                    Debug.Log("No AudioManager found");
                    // Returns null when no manager exists in any loaded scene, so callers must
                    // handle a missing manager.
                    return null;
                }

                return _instance;
                
            }
        }

        void Start() {
            // A scene loaded again brings a second manager; the one kept from before stays.
            if(Instance != this) {
                Destroy(this.gameObject);
                return;
            }
            // Only the surviving manager starts the fade, so a duplicate destroyed above never
            // touches the sound.
            StartCoroutine(FadeInEnvironmentSound(3f));
            DontDestroyOnLoad(this.gameObject);
        }

        IEnumerator FadeInEnvironmentSound(float duration)
        {
            // Volume is zeroed before Play so the first audible frame is silent instead of at full
            // level.
            environmentSoundEffectSource.volume = 0;
            environmentSoundEffectSource.Play();

            // Waits one frame before timing starts, so the fade begins on the frame after Play.
            yield return null;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // With duration 3 and elapsed 1.5 the volume is 0.5; Lerp clamps its fraction to
                // 0..1, so a last frame that overshoots the duration still gives 1.
                environmentSoundEffectSource.volume = Mathf.Lerp(0f, 1f, elapsed / duration);
                yield return null;
            }
            // Ensures full volume even when duration is zero or negative and the loop never runs.
            environmentSoundEffectSource.volume = 1f;
        }

        public void PlayWalkEffect() {
            // The guard keeps repeated calls from restarting the step clip while it is still
            // sounding.
            if(walkSoundSource.isPlaying) {
                return;
            }
            StartCoroutine(PlayWalkRoutine());
        }

        public void StopWalkEffect() {
            walkSoundSource.Stop();
        }

        public void PlayRunEffect() {
            if(runSoundSource.isPlaying) {
                return;
            }

            StartCoroutine(PlayRunRoutine());
        }

        public void StopRunEffect() {
            runSoundSource.Stop();
        }

        public void PlayPutMaskEffect() {
            if(putMaskSoundSource.isPlaying) {
                return;
            }
            StartCoroutine(PlayMaskOnRoutine());
        }

        /// <summary>
        /// Plays once and waits until the clip ends; nothing runs after the wait, so Stop simply
        /// ends the wait early.
        /// </summary>
        IEnumerator PlayMaskOnRoutine() {
            putMaskSoundSource.Play();
            while(putMaskSoundSource.isPlaying) {
                yield return null;
            }
        }

        public void StopPutMaskEffect() {
            putMaskSoundSource.Stop();
        }

        public void PlayAttackEffect() {
            // Has no isPlaying guard, so rapid calls cut the clip off and start it again.
            attackSoundSource.Play();

        }

        public void PlayBringFlagEffect() {
            bringFlagSoundSource.Play();
        }

        public void PlayHitEffect() {
            hitSoundSource.Play();
        }

        public void PlayHealingMaskEffect() {
            if(healingMaskSoundSource.isPlaying) {
                return;
            }

            StartCoroutine(PlayHealingMaskRoutine());
        }

        public void StopHealingMaskEffect() {
            healingMaskSoundSource.Stop();
        }

        IEnumerator PlayHealingMaskRoutine() {
            healingMaskSoundSource.Play();
            while (healingMaskSoundSource.isPlaying) {
                yield return null;
            }
        }

        IEnumerator PlayWalkRoutine() {
            walkSoundSource.Play();
            while(walkSoundSource.isPlaying) {
                yield return null;
            }
        }

        IEnumerator PlayRunRoutine() {
            runSoundSource.Play();
            while(runSoundSource.isPlaying) {
                yield return null;
            }
        }


    }

}
