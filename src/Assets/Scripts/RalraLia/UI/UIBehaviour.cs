/*
 * Empty MonoBehaviour base for UI components; it adds no members.
 */
using UnityEngine;

namespace RalraLia.UI
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}
