/*
 * Keeps the menu display playing its idle: the display's Animator is put back on the Idle state
 * whenever its base layer is on anything else.
 */
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    public class PatrickDisplayIdle : MonoBehaviour
    {
        private const string IdleState = "Idle";
        private Animator animator;

        private void OnEnable()
        {
            animator = GetComponent<Animator>();
            if (animator) animator.Play(IdleState, 0, 0f);
        }

        private void Update()
        {
            if (animator && !animator.GetCurrentAnimatorStateInfo(0).IsName(IdleState))
                animator.Play(IdleState, 0, 0f);
        }
    }
}
