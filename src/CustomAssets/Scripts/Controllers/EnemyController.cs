/*
 * Runs the enemy at the centre of a level. Init scales it in, spawns a counter-attack object and
 * wooden shields from a LevelConfig, and sets LevelManager.IsReady only when the scale-in tween
 * finishes; OnKnifeHit and CheckWin do nothing until then. Each frame Update spins the body. Knife
 * hits make it flash and recoil, and CheckWin reports a win once slices have cut into the area
 * around its centre. OnWin clears IsReady, slows time and explodes the body into pieces, each of
 * which becomes a FruitPiece.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using RalraLia;

namespace Idle_Knife
{
    public class EnemyController : MonoBehaviour
    {
        public Color FXColor;

        protected Material mMaterial;

        protected Tween mCustomTransformTeen;

        /// <summary>
        /// Update counts this down; while it is positive, non-coconut enemies spin at 30% speed.
        /// </summary>
        private float mStopTimer = 0f;
        private void Update()
        {
            if(mStopTimer >= 0)
            {
                mStopTimer -= Time.deltaTime;
            }
            // Slice pieces get a FruitPiece in OnWin, and from then on this method returns before
            // rotating them.
            if(GetComponent<FruitPiece>() != null)
            {
                return;
            }
            // The spin is 36 degrees per second about z, one full turn in 10 s, or 10.8 degrees
            // per second while slowed.
            transform.localEulerAngles += new Vector3(0, 0, 36f) * Time.deltaTime * (mStopTimer > 0 && !(this is CoconutController) ? 0.3f : 1f); 
        }

        public virtual void Init(LevelConfig config)
        {
            // The config rate is passed on as the counter attack's reload time. From level 20 on,
            // a fixed value replaces it, checked from the highest band down: level 60 gets 0.15,
            // level 75 gets 0.10, and level 10 keeps the config value.
            if(config.CounterAttackRate > 0)
            {
                float counterAttackRate = config.CounterAttackRate;
                if(SingletonMono<GameManager>.instance.CurrentLevel() >= 70)
                {
                    counterAttackRate = 0.10f;
                }
                else if(SingletonMono<GameManager>.instance.CurrentLevel() >= 55)
                {
                    counterAttackRate = 0.15f;
                }
                else if(SingletonMono<GameManager>.instance.CurrentLevel() >= 40)
                {
                    counterAttackRate = 0.20f;
                }
                else if(SingletonMono<GameManager>.instance.CurrentLevel() >= 20)
                {
                    counterAttackRate = 0.25f;
                }
                GenerateCounterAttack(counterAttackRate, config.CounterAttackRange, config.CounterAttackPrefabPath);
            }
            // The shield count is passed with each shield so GenerateShield can split HP between
            // them.
            for(int i = 0; i < config.Shieds.Length; ++i)
            {
                GenerateShield(config.Shieds[i], config.Shieds.Length);
            }
            // The body grows from 0.2 to full scale in 0.5 s with an OutBack overshoot, and hits
            // are ignored until the tween completes.
            transform.localScale = Vector3.one * 0.2f;
            transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack).OnComplete(() => {
                SingletonMono<LevelManager>.instance.IsReady = true;
            });
        }

        public void OnKnifeHit(Vector3 dir)
        {
            if(!SingletonMono<LevelManager>.instance.IsReady)
            {
                return;
            }
            // The material is fetched once on the first hit and reused by every later flash.
            if(mMaterial == null)
            {
                mMaterial = GetComponent<MeshRenderer>().material;
            }
            
            // Killing earlier colour tweens on the material makes a new hit restart the flash
            // instead of stacking tweens: grey for 0.01 s, then back to black over 0.1 s.
            DOTween.Kill(mMaterial, false);
            mMaterial.DOColor(new Color(0.4f, 0.4f, 0.4f, 1f), 0.01f).OnComplete(() => {
                mMaterial.DOColor(new Color(0f, 0f, 0f, 1f), 0.1f);
            });

            // The recoil runs only when no custom transform tween is set. Snapping back to the
            // LevelManager position before each nudge (0.05 units along dir, then back over 0.1 s)
            // stops quick repeated hits from making the body drift.
            if (mCustomTransformTeen == null)
            {
                DOTween.Kill(transform, false);
                transform.position = SingletonMono<LevelManager>.instance.transform.position;
                transform.DOMove(SingletonMono<LevelManager>.instance.transform.position + dir * 0.05f, 0.05f).OnComplete(() => {
                    transform.DOMove(SingletonMono<LevelManager>.instance.transform.position, 0.1f);
                });
            }
        }

        public virtual bool CheckWin()
        {
            if (!SingletonMono<LevelManager>.instance.IsReady)
            {
                return false;
            }
            Polygon2D bodyPoly = Polygon2D.CreateFromCollider(this.gameObject, Polygon2D.ColliderType.Polygon).ToWorldSpace(this.transform);

            // Samples 20 points, one every 18 degrees, on a circle of radius 0.1 around the
            // centre; at angle 90 the point is (x, y + 0.1). A single point outside the
            // world-space collider polygon means cuts have reached the middle, and the enemy is
            // defeated.
            for (var angle = 0; angle < 360; angle += 18)
            {
                var x = 0.1f * Mathf.Cos(angle * Mathf.Deg2Rad) + transform.position.x;
                var y = 0.1f * Mathf.Sin(angle * Mathf.Deg2Rad) + transform.position.y;
                var point = new Vector2f(x, y);

                if (!bodyPoly.PointInPoly(point))
                {
                    OnWin();
                    return true;
                }
            }

            return false;
        }
        private void OnWin()
        {
            SingletonMono<SoundManager>.instance.PlaySFX(SoundManager.SOUND_SFX.BOSS_DIE);
            SingletonMono<LevelManager>.instance.IsReady = false;
            // Slows the game to 40% speed; nothing here restores the time scale.
            Time.timeScale = 0.4f;
            SingletonMono<LevelManager>.instance.TurnOnFade();

            BubbleFX bubbleFx = Instantiate(SingletonMono<LevelManager>.instance.BubbleFX, transform.position, Quaternion.identity);
            bubbleFx.Init(FXColor);
            List<Slice2D> slices = Slicer2D.ExplodingSliceAll(new Vector2f(transform.position.x, transform.position.y), null);
            // Because we have only one object, so only one object was cut and return
            if(slices != null && slices.Count > 0)
            {
                Slice2D slice = slices[0];
                // Each piece moves to the Default layer, so knife raycasts on the Enemy layer no
                // longer find it. Its Slicer2D is removed at once so it cannot be sliced again,
                // its EnemyController is removed, and it gets a FruitPiece with no push direction.
                for (int i = 0; i < slice.polygons.Count; ++i)
                {
                    slice.gameObjects[i].layer = LayerMask.NameToLayer("Default");
                    DestroyImmediate(slice.gameObjects[i].GetComponent<Slicer2D>());
                    Destroy(slice.gameObjects[i].GetComponent<EnemyController>());
                    slice.gameObjects[i].AddComponent<FruitPiece>().Init(Vector3.zero);
                }
            }
            else
            {
                // When the explosion slices nothing, the whole enemy is removed instead.
                Destroy(gameObject);
            }   
        }

        private void GenerateCounterAttack(float reloadTime, float range, string prefabPath)
        {
            // The counter attack is a new root object, not a child of the enemy.
            GameObject counterAttackObj = new GameObject("CounterAttack");
            CounterAttack counterAttack = counterAttackObj.AddComponent<CounterAttack>();
            counterAttack.Init(reloadTime, range, prefabPath);
        }

        private void GenerateShield(ShiedConfig config, int numShied)
        {
            // Sizes without their own case, such as Third, keep this default path.
            string path = "Shied/FullShied";
            switch(config.Size)
            {
                case eShiedSize.Full:
                    path = string.Format("Shied/FullShied_{0}", 0);
                    break;
                case eShiedSize.Half:
                    path = "Shied/Half/Half";
                    break;
                case eShiedSize.Third:
                    break;
                case eShiedSize.Fourth:
                    path = string.Format("Shied/Fourth/FourthShied_{0}", 1);
                    break;
                case eShiedSize.Eighth:
                    path = "Shied/Eighth/EighthShied_1";
                    break;
            }
            WoodShied shied = Instantiate(Resources.Load<WoodShied>(path));
            SingletonMono<LevelManager>.instance.AddShied(shied);
            // HP is shared across shields: with n shields each gets max HP / (1 + 0.6(n - 1)), so
            // 3 shields divide it by 2.2. A level with a current counter attack cuts a further
            // third.
            BigInteger maxHP = FormularManager.GetMaxHP() / (1f + (numShied - 1) * 0.6f);
            if(SingletonMono<LevelManager>.instance.CurrentCounterAttack != null)
            {
                maxHP /= 1.5f;
            }
            shied.Init(config, maxHP);
        }
    }
}
