/*
 * Applies an upgrade slot automatically when the player looks at the part from close by. On each
 * visualization update it passes a series of cheap early exits and then queues one upgrade
 * request. The checks are a retry timer, a present player, a not-yet-upgraded slot, distance
 * within radius, view angle within lookAngle, and a clear terrain line of sight.
 */
using UnityEngine;

public class UpgradeProximityPart : MachinePart
{
        public int upgradeIndex;
        public float radius = 3f;
        public float lookAngle = 45f;

        private const float RetryDelay = 0.5f;
        /// <summary>
        /// Shortens the terrain ray so terrain right at the part's own position does not count as
        /// blocking.
        /// </summary>
        private const float TerrainRayMargin = 0.1f;

        /// <summary>
        /// Set only when a request is queued, which limits requests to one per RetryDelay while the
        /// conditions keep holding.
        /// </summary>
        private float _nextTryTime;
        private PropBehaviour _prop;

        public override void resetVisualization()
        {
            base.resetVisualization();
            _nextTryTime = 0f;
        }

        public override unsafe void updateVisualization()
        {
            base.updateVisualization();

            if (Time.time < _nextTryTime) return;

            var player = PiperMain.p.game.playerObject;
            if (player == null) return;

            if (_prop == null)
                _prop = owner.GetComponent<PropBehaviour>();

            if (_prop.propHandle.p->getUpgraded(this.upgradeIndex))
                return;

            Transform cam = player.characterCamera.transform;

            Vector3 toPart = transform.position - cam.position;
            // Compares squared lengths to avoid a square root, e.g. radius 3 rejects any
            // sqrMagnitude above 9.
            if (toPart.sqrMagnitude > radius * radius)
                return;

            if (Vector3.Angle(cam.forward, toPart) > lookAngle)
                return;

            float dist = toPart.magnitude;

            // When the camera is within the margin of the part, the raycast is skipped and line of
            // sight counts as clear.
            if (dist > TerrainRayMargin
                && Physics.Raycast(
                    cam.position,
                    toPart / dist,
                    dist - TerrainRayMargin,
                    Constants.LAYER_TERRAIN,
                    QueryTriggerInteraction.Ignore
                ))
            {
                return;
            }

            _nextTryTime = Time.time + RetryDelay;

            PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData(){
                prop = new PropNetworkIdentifier(_prop),
                index = upgradeIndex,
                upgraded = true
            });
        }

        /// <summary>
        /// In the editor, draws the trigger radius when the object is selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, this.radius);
        }
}
