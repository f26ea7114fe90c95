/*
 * Empty MonoBehaviour in the RalraLia namespace that has no fields or methods.
 */
using RalraLia;
using UnityEngine;
using UnityEngine.UI;

namespace RalraLia
{
    public class TutorialButton : MonoBehaviour
    {

    }

}
