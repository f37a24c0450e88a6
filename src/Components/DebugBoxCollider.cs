/*
 * Draws the outline of the BoxCollider on the same object as twelve red lines every frame with
 * Debug.DrawLine. Those lines last one frame and show in the Scene view, or in the Game view when
 * gizmos are on.
 */
using BepInEx.Configuration;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class DebugBoxCollider : MonoBehaviour
    {
        private BoxCollider box;

        private void Awake()
        {
            // A BoxCollider must be on the same object, because Update reads it on every frame.
            box = GetComponent<BoxCollider>();
        }

        private void Update()
        {
            // The center and the three half-extent axes are taken to world space, so the
            // transform's rotation and scale are reflected. For example, a size.x of 2 on a
            // transform scaled by 3 gives a right vector of length 3.
            Vector3 center = box.transform.TransformPoint(box.center);
            Vector3 right = box.transform.TransformVector(box.size.x * 0.5f, 0f, 0f);
            Vector3 up = box.transform.TransformVector(0f, box.size.y * 0.5f, 0f);
            Vector3 forward = box.transform.TransformVector(0f, 0f, box.size.z * 0.5f);
            // p1 to p4 go round the face at minus forward, and p5 to p8 go round the face at plus
            // forward in the same order, so matching corners differ by 4.
            Vector3 p1 = center - right - up - forward;
            Vector3 p2 = center + right - up - forward;
            Vector3 p3 = center + right + up - forward;
            Vector3 p4 = center - right + up - forward;
            Vector3 p5 = center - right - up + forward;
            Vector3 p6 = center + right - up + forward;
            Vector3 p7 = center + right + up + forward;
            Vector3 p8 = center - right + up + forward;
            // Four lines close the back face, four close the front face, and the last four join
            // matching corners.
            Debug.DrawLine(p1, p2, Color.red);
            Debug.DrawLine(p2, p3, Color.red);
            Debug.DrawLine(p3, p4, Color.red);
            Debug.DrawLine(p4, p1, Color.red);
            Debug.DrawLine(p5, p6, Color.red);
            Debug.DrawLine(p6, p7, Color.red);
            Debug.DrawLine(p7, p8, Color.red);
            Debug.DrawLine(p8, p5, Color.red);
            Debug.DrawLine(p1, p5, Color.red);
            Debug.DrawLine(p2, p6, Color.red);
            Debug.DrawLine(p3, p7, Color.red);
            Debug.DrawLine(p4, p8, Color.red);
        }
    }
}
