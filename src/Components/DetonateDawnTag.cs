/*
 * Declares an empty marker component with no fields or behavior.
 */
using RoR2;
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class DetonateDawnTag : MonoBehaviour
    {

    }
}
