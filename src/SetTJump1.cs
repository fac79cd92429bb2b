/*
 * Animator state behaviour that publishes a countdown. On entry the tJump parameter is set to the
 * configured value, and each update lowers it by the frame time, continuing below zero.
 */
using UnityEngine;

public class SetTJump1 : StateMachineBehaviour {

    [SerializeField] float tJump;
    float tJump_;


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tJump_ = tJump;

        animator.SetFloat(AnimParam.tJump, tJump_);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        tJump_ -= Time.deltaTime;
        animator.SetFloat(AnimParam.tJump, tJump_);

    }


}
