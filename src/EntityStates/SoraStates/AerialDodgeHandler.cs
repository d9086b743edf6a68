using RoR2;
using UnityEngine;

namespace EntityStates.SoraStates {
    /// <summary>
    /// Flags for one aerial dodge, one quick run and attacking, all set again whenever the body is on
    /// the ground. While Reflecting, damage that reaches the body is stored in Reflect instead.
    /// </summary>
    public class AerialDodgeHandler : MonoBehaviour, IOnIncomingDamageServerReceiver {
        public bool canDodge = true;
        public bool canRun = true;
        public bool canAttack = true;
        public bool Reflecting = false;
        public float Reflect = 0f;

        private void FixedUpdate() {
            if (GetComponent<CharacterMotor>().isGrounded) {
                canDodge = true;
                canRun = true;
                canAttack = true;
            }
        }

        public void OnIncomingDamageServer(DamageInfo damageInfo) {
            if (Reflecting) {
                Reflect += damageInfo.damage;
                damageInfo.rejected = true;
            }
        }
    }
}
