/*
 * Animator state behaviour that drives the movedByRMotion bool. On entry it sets the bool to
 * movedByRMotionIn. Once tJump seconds of the state have passed, or when the state exits, it sets
 * the bool to movedByRMotionOut.
 */
using UnityEngine;

public class SetTJump : StateMachineBehaviour {

    public float tJump;
    float t_;

    bool isDone;

    [SerializeField] bool movedByRMotionIn;
    [SerializeField] bool movedByRMotionOut;

    /// <summary>
    /// Root motion is set to movedByRMotionIn at entry until tJump seconds have passed.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        isDone = false;
        t_ = tJump;
        animator.SetBool(AnimParam.movedByRMotion, movedByRMotionIn);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // isDone limits the switch to one write per state entry.
        if (isDone)
            return;

        t_ -= Time.deltaTime;

        // With tJump 0.5, the switch happens on the first update where the countdown drops below
        // zero, just after half a second.
        if(t_ < 0)
        {
            isDone = true;
            animator.SetBool(AnimParam.movedByRMotion, movedByRMotionOut);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(AnimParam.movedByRMotion, movedByRMotionOut);

    }


}
