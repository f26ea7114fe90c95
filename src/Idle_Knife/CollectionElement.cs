/*
 * Holds the icon image that each spawned collection entry displays.
 */
using RalraLia.UI;
using UnityEngine.UI;

namespace Idle_Knife
{
    public class CollectionElement : UIBehaviour
    {
        public Image Icon;
    }
}
