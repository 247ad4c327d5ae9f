/*
 * On each physics step, follows the fever ball if there is one, otherwise the ball closest to this
 * object, and runs the base follow logic only when a target was found.
 */
using UnityEngine;

public class BallFollower : GameObjectFollower {
    protected override void FixedUpdate() {
        objectToFollow = Managers.feverManager.feverBall;

        if(objectToFollow == null)
        {
            Ball ball = Managers.boardManager.GetClosestBallToPoint(transform.position);
            if (ball != null)
            {
                objectToFollow = ball.gameObject;
            }
        }

        if(objectToFollow != null )
        {
            base.FixedUpdate();
        }
    }
}
