/*
 * Moves its object in a straight line at a constant speed, in units per second, toward either a
 * fixed point or a transform it follows. Either StartMovingTo overload sets the goal, and Update
 * steps toward it each frame until it arrives.
 */
using BepInEx.Configuration;
using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class LerpToPos : MonoBehaviour
    {
        private float speed = 256f;
        private Vector3 end;
        private Transform target;
        private bool isTravelling = false;

        public void StartMovingTo(Vector3 targetPos, float speed = 256f)
        {
            // Clearing the target stops Update from chasing a transform left over from an earlier
            // call.
            target = null;
            end = targetPos;
            isTravelling = true;
            this.speed = speed;
        }

        public void StartMovingTo(Transform targetTransform, float speed = 256f)
        {
            target = targetTransform;
            end = targetTransform.position;
            isTravelling = true;
            this.speed = speed;
        }

        private void Update()
        {
            if (!isTravelling) return;
            // A followed transform is read again every frame, so a moving target is chased. Once
            // that transform is destroyed, the last position read stays the goal.
            if (target != null) end = target.position;
            transform.position = Vector3.MoveTowards(transform.position, end, speed * Time.deltaTime);
            // MoveTowards lands exactly on end when the remaining distance fits within one step,
            // so this equality is reached. At 256 units per second and 60 fps, one step is about
            // 4.27 units.
            if (transform.position == end) isTravelling = false;
        }
    }
}
