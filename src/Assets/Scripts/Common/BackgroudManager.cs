/*
 * Sets the background sprite from Backgrounds by the current level, cycling through the array, at
 * Start and whenever ChangeBG is called.
 */
using RalraLia;
using UnityEngine;

namespace Idle_Knife
{
    public class BackgroudManager : SingletonMono<BackgroudManager>
    {
        public SpriteRenderer Background;
        public Sprite[] Backgrounds;

        private void Start()
        {
            ChangeBG();
        }

        public void ChangeBG()
        {
            if (Background == null || Backgrounds == null || Backgrounds.Length == 0)
                return;

            // With 4 sprites, level 6 gives index 2.
            Background.sprite = Backgrounds[SingletonMono<GameManager>.instance.CurrentLevel() % Backgrounds.Length];
        }
    }
}
