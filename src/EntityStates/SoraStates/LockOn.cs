using RoR2;
using UnityEngine;

namespace EntityStates.SoraStates {
    /// <summary>
    /// Finds the nearest hurtbox of another team within maxTrackingDistance, for melee moves.
    /// </summary>
    public class AttackLockOn : MonoBehaviour {
        public float maxTrackingDistance = 10f;

        public HurtBox GetTrackingTarget() {
            TeamIndex team = TeamComponent.GetObjectTeam(gameObject);
            HurtBox target = null;
            float nearest = float.MaxValue;
            foreach (Collider collider in Physics.OverlapSphere(transform.position, maxTrackingDistance, LayerIndex.entityPrecise.mask)) {
                HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
                float distance = (collider.transform.position - transform.position).magnitude;
                if (hurtBox && hurtBox.teamIndex != team && distance < nearest) {
                    target = hurtBox;
                    nearest = distance;
                }
            }
            return target;
        }
    }

    /// <summary>
    /// The same search with the longer reach of spells. Added after AttackLockOn, so that
    /// GetComponent&lt;AttackLockOn&gt; still finds the melee one.
    /// </summary>
    public class MagicLockOn : AttackLockOn {
        public MagicLockOn() {
            maxTrackingDistance = 50f;
        }
    }
}
