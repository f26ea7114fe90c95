using UnityEngine;

namespace IRONSOURCE_PACKER
{
    // the packager's MonoBehaviour singleton: the scene's object, or a new one when the scene has none
    public class Singleton_Template<T> : RalraLia.SingletonMono<T> where T : MonoBehaviour
    {
    }
}
