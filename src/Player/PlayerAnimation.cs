/*
 * Drives the player's Animator from gameplay code. Movement states are bool parameters set and
 * cleared in pairs, and one-shot actions such as jump, death, putting on the mask and attacks are
 * triggers. Light attacks form a two-step combo counted by countLight: the first call plays
 * LightAttack, the second plays LightAttack2, and a coroutine resets the count after a wait. Heavy
 * attacks are refused while any of the three attack states is current on layer 0.
 */
using System.Collections;
using System.Collections.Generic;
using Managers;
using Unity.Netcode;
using UnityEngine;

namespace Player
{
    public class PlayerAnimation : NetworkBehaviour
    {
        public Animator anim;
        private bool _canTakeCombo = true;
        private bool _isAttacking;
        private bool _isLight2Now;
        private int countLight;

        private Queue<string> animNames = new Queue<string>();

        private string currentAnimName = string.Empty;
        private string nameNextAnim = string.Empty;

        public void StopWalk()
        {
            anim.SetBool("Walk", false);
        }

        public void Walk()
        {
            anim.SetBool("Walk", true);
        }

        public void Run()
        {
            anim.SetBool("Run", true);
        }

        public void StopRun()
        {
            anim.SetBool("Run", false);
        }

        public void Die()
        {
            anim.SetTrigger("Death");
        }

        public void Jump()
        {
            anim.SetTrigger("Jump");
        }

        public void Idle()
        {
            anim.SetBool("Idle", true);
        }

        public void StopIdle()
        {
            anim.SetBool("Idle", false);
        }

        public void HeavyAttack()
        {
            // Only the current state on layer 0 is tested; a heavy attack pressed during any
            // attack state is dropped along with its sound.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("HeavyAttack")
                || anim.GetCurrentAnimatorStateInfo(0).IsName("LightAttack")
                || anim.GetCurrentAnimatorStateInfo(0).IsName("LightAttack2")) return;
            
            AudioManager.Instance.PlayAttackEffect();
            anim.SetTrigger("HeavyAttack");
        }

        public void LightAttack()
        {
            // countLight 0 starts the combo and 1 continues it; at 2, presses do nothing until a
            // wait coroutine resets it to 0.
            if (countLight == 0)
            {
                AudioManager.Instance.PlayAttackEffect();
                countLight++;
                anim.SetTrigger("LightAttack");
                // After a second press both wait coroutines may be running, and whichever ends
                // first resets countLight to 0.
                StartCoroutine(WaitLightAttackAnimation());
            }
            else if (countLight == 1)
            {
                AudioManager.Instance.PlayAttackEffect();
                countLight++;
                anim.SetTrigger("LightAttack2");
                StartCoroutine(WaitLightAttack2Animation());
            }
        }

        private IEnumerator WaitLightAttackAnimation()
        {
            // Read right after SetTrigger, before the Animator has updated, so this is the length
            // of whatever state is playing at the moment of the press, not necessarily the attack
            // clip.
            float waitTime = anim.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(waitTime);
            countLight = 0;
            // _canTakeCombo starts true and nothing in this class sets it false, so this branch
            // always clears _isAttacking.
            if (_canTakeCombo)
            {
                _isAttacking = false;
            }
        }
        
        
        private IEnumerator WaitLightAttack2Animation()
        {
            float waitTime = anim.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(waitTime);
                    countLight = 0;
            if (_canTakeCombo)
                    {
                        _isAttacking = false;
                    }
            _isAttacking = false;
        }

        private IEnumerator PlayLightAttack2Animations()
        {
            // Waits out the current state's length, then switches straight to LightAttack2 with
            // Play, without going through the trigger and its transitions.
            float waitTime = anim.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(waitTime);
            
            anim.Play("LightAttack2");
        }

        public void PutMask()
        {
            anim.SetTrigger("PutMask");
        }
    }
}
