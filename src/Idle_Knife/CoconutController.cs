/*
 * Manages a coconut enemy's hit points and what happens when knives strike it or it is defeated.
 * Init sets the hit points from a level or time-boss formula, grows the coconut into view, and
 * lets GenerateSpecialShield scale the maximum down for any shield it spawns. Each OnKnifeHit pins
 * the knife to the coconut's rim, subtracts damage with a per-type minimum, shows a damage number
 * and raises EventCoconutHPChanged. CheckWin starts OnWin once hit points reach zero; OnWin
 * scatters the knives, grants time-boss rewards and breaks the coconut into pieces.
 */
namespace Idle_Knife {
using UnityEngine;
using RalraLia;
using System.Collections.Generic;
using DG.Tweening;
using Firebase.Analytics;

public class CoconutController : EnemyController {

    /// <summary>
    /// HP hiện tại của dừa
    /// </summary>
    protected BigInteger mHP;
    /// <summary>
    /// Read-only view of the remaining hit points, which OnKnifeHit clamps so it never drops below
    /// zero.
    /// </summary>
    public BigInteger CurrentHP { get { return mHP; } }
    /// <summary>
    /// HP tối đa của dứa
    /// </summary>
    protected BigInteger mMaxHP;
    /// <summary>
    /// Base distance from the coconut's centre at which a knife that hits is pinned, before a ±5%
    /// random jitter.
    /// </summary>
    static float sCoconutRadius = 1.72f;

    public Sprite DamagedSprite;

    /// <summary>
    /// Raised after every knife hit, once damage has been applied.
    /// </summary>
    public static event System.Action EventCoconutHPChanged;

    public BigInteger MaxHP {
        get { return mMaxHP; }
    }

    /// <summary>
    /// Đang bị dao đâm vào
    /// </summary>
    public void OnKnifeHit(KnifeController knife) {
        // The knife's trail child is removed so that no trail follows it once it is stuck in the
        // coconut.
        Transform trailEffect = knife.transform.Find("KnifeTrail(Clone)");
        if (trailEffect != null) {
            Destroy(trailEffect.gameObject);
        }
        // Stops any tweens still moving the knife; otherwise they would keep dragging it after it
        // is parented below.
        DOTween.Kill(knife.transform, false);
        knife.OnHitCoconut();
        // When more than 60 children are attached and no shake is running, shakes the coconut for
        // 1.2 seconds. Each tween update detaches up to two random children, strips their knife
        // component and lets them fall.
        if (mCustomTransformTeen == null && transform.childCount > 60) {
            mCustomTransformTeen = transform.DOShakePosition(1.2f, 0.5f, 20, 90, false, true).OnUpdate(()=>{
                for (int i = 0; transform.childCount > 0 && i < 2; i++) {
                    KnifeController randomKnive = transform.GetChild(UnityEngine.Random.Range(0, transform.childCount)).GetComponent<KnifeController>();
                    randomKnive.transform.SetParent(null, true);
                    var knifeObject = randomKnive.gameObject;
                    Destroy(randomKnive);
                    // Pieces fall away from the level centre, with the horizontal component capped
                    // at 0.5 before renormalizing.
                    var fallDirection = (knifeObject.transform.position - LevelManager.instance.transform.position).normalized;
                    fallDirection.x = Mathf.Min(0.5f, fallDirection.x);
                    knifeObject.AddComponent<FallFX>().Init(fallDirection.normalized);
                }
            }).OnComplete(()=>{
                // Clearing the tween reference lets a later hit start another shake.
                mCustomTransformTeen = null;
            });
        }
        knife.IsMoveDone = true;
        knife.transform.SetParent(transform, true);
        knife.GetComponentInChildren<SpriteRenderer>().sortingOrder = 0;
        // Radius is 1.72 scaled by 0.95 to 1.05, giving about 1.634 to 1.806.
        float r = sCoconutRadius * UnityEngine.Random.Range(0.95f, 1.05f);
        // Places the knife on the rim along its own rotation minus 90°: a knife at local z = 0
        // lands at (0, -r), directly below the centre.
        knife.transform.localPosition = new Vector3(r * Mathf.Cos((knife.transform.localEulerAngles.z - 90f) * Mathf.Deg2Rad),
                                                    r * Mathf.Sin((knife.transform.localEulerAngles.z - 90f) * Mathf.Deg2Rad), 0);

        BigInteger dmg = knife.Power;
        // Multi-blade knife types always deal at least 10% of max HP per throw, split over their
        // blades. With max HP 1000, three blades and power 20, 60 falls below 100, so each blade
        // deals about 33.
        if (knife is BigKnifeController || knife is ForkController || knife is SawController || knife is ScissorController || knife is ShurikenController || knife is ThreeKnifeController) {
            if (knife.Power * knife.NumKnife < mMaxHP * 0.1f) {
                dmg = mMaxHP * 0.1f / knife.NumKnife;
            }
        } else {
            // Other knives get a floor only when MinDMG is positive: half of MinDMG times max HP,
            // split over the blades. With MinDMG 0.2 and max HP 1000, one blade of power 50 deals
            // 100.
            if (knife.MinDMG > 0 && knife.Power * knife.NumKnife < mMaxHP * knife.MinDMG / 2) {
                dmg = mMaxHP * knife.MinDMG / 2 / knife.NumKnife;
            }
        }
        mHP -= dmg;
        // Clamps at zero so CurrentHP and the win check never see a negative value.
        if (mHP < 0) mHP = 0;
        // Below half of max HP the coconut's texture switches to the damaged sprite. The swap
        // repeats on every later hit.
        if (mHP < 0.5f * mMaxHP && DamagedSprite != null) {
            GetComponent<Renderer>().material.SetTexture("_MainTex", DamagedSprite.texture);
        }
        // Text size multiplier: critical hits show at size 67 in red, normal hits at size 54 in
        // pale green.
        float ratio = 1.35f;
        if (knife.IsCrited) {
            GameManager.instance.GenerateTextFX(string.Format("-{0}", dmg.ToDisplayString()), knife.transform.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), -1), Color.red, (int)(50 * ratio));
        } else {
            GameManager.instance.GenerateTextFX(string.Format("-{0}", dmg.ToDisplayString()), knife.transform.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), -1), new Color(186f / 255f, 235f / 255f, 182f / 255f), (int)(40 * ratio));
        }
        base.OnKnifeHit(knife.Direction);
        if (EventCoconutHPChanged != null) {
            EventCoconutHPChanged();
        }
    }

    /// <summary>
    /// Picks the time-boss formula when a time boss is active, otherwise the normal max HP.
    /// GenerateSpecialShield then reduces both values when a shield is present.
    /// </summary>
    public override void Init(LevelConfig config) {
        if (SingletonMono<TimeBossManager>.instance.OnTimeBoss) {
            mHP = mMaxHP = FormularManager.GetTimeBossHP(GameManager.instance.CurrentLevel());
        } else {
            mHP = mMaxHP = FormularManager.GetMaxHP();
        }
        // Starts at 20% scale and grows to full size. The level becomes ready only when the growth
        // ends, which keeps CheckWin returning false until then.
        transform.localScale = Vector3.one * 0.2f;
        transform.DOScale(Vector3.one * 1f, 0.5f).SetEase(Ease.OutBack).OnComplete(() => {
            LevelManager.instance.IsReady = true;
        });
        GenerateSpecialShield(config.SSConfig);
    }

    /// <summary>
    /// Sinh ra các vòng đai dạng xoay vòng hoặc đu đưa nếu có
    /// </summary>
    protected void GenerateSpecialShield(SpecialShiedConfig config) {
        // A negative duration means no shield, leaving the hit points set by Init unchanged.
        if (config.Duration < 0) return;
        SpecialShield shield = null;
        switch (config.Size) {
            case eSpecialShiedSize.HalfCircle: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield"));
                shield.Init(config);
                // Each shield type lowers max HP by a fixed factor, here to 80%.
                mMaxHP *= 0.8f;
            }
            break;
            case eSpecialShiedSize.FourthCircle: {
                // Spawns Num quarter-arc shields at the level centre, evenly spaced: with Num = 4
                // they sit at 0°, 90°, 180° and 270°.
                for (int i = 0; i < config.Num; i++) {
                    shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield_Fourth"), LevelManager.instance.transform.position, Quaternion.Euler(0, 0, 360f * i / (config.Num)));
                    shield.Init(config);
                }
                // Divides max HP by 1 + 0.1 per extra shield. Three shields divide it by 1.2.
                mMaxHP /= 1f + (config.Num - 1) * 0.1f;
            }
            break;
            case eSpecialShiedSize.SixthCircle: {
                for (int i = 0; i < config.Num; i++) {
                    shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield_Sixth"), LevelManager.instance.transform.position, Quaternion.Euler(0, 0, 360f * i / (config.Num)));
                    shield.Init(config);
                }
                mMaxHP /= 1f + (config.Num - 1) * 0.1f;
            }
            break;
            case eSpecialShiedSize.Square: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldSquare"));
                shield.Init(config);
                mMaxHP *= 0.3f;
            }
            break;
            case eSpecialShiedSize.Square_1: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldSquare_1"));
                shield.Init(config);
                mMaxHP *= 0.4f;
            }
            break;
            case eSpecialShiedSize.Square_2: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldSquare_2"));
                shield.Init(config);
                mMaxHP *= 0.4f;
            }
            break;
            case eSpecialShiedSize.Fan: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield_Fan"));
                shield.Init(config);
                mMaxHP *= 0.7f;
            }
            break;
            case eSpecialShiedSize.FourCircle: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield_FourCircle"));
                shield.Init(config);
                mMaxHP *= 0.7f;
            }
            break;
            case eSpecialShiedSize.ThreeCircle: {
                for (int i = 0; i < config.Num; i++) {
                    // Three-circle shields are spaced like the arc shields, but max HP drops by a
                    // flat 30% whatever Num is.
                    shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield_ThreeCircle"), LevelManager.instance.transform.position, Quaternion.Euler(0, 0, 360f * i / (config.Num)));
                    shield.Init(config);
                }
                mMaxHP *= 0.7f;
            }
            break;
            case eSpecialShiedSize.Fan_1: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/SpecialShield_Fan_1"));
                shield.Init(config);
                mMaxHP *= 0.5f;
            }
            break;
            case eSpecialShiedSize.Cover: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldCover"));
                shield.Init(config);
                mMaxHP *= 0.3f;
            }
            break;
            case eSpecialShiedSize.Cover_1: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldCover_1"));
                shield.Init(config);
                mMaxHP *= 0.3f;
            }
            break;
            case eSpecialShiedSize.Circle: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldCircle"));
                shield.Init(config);
                mMaxHP *= 0.5f;
            }
            break;
            case eSpecialShiedSize.Rhombus: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldRhombus"));
                shield.Init(config);
                mMaxHP *= 0.5f;
            }
            break;
            case eSpecialShiedSize.Gear: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldGear"));
                shield.Init(config);
                mMaxHP *= 0.5f;
            }
            break;
            case eSpecialShiedSize.Gear_1: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldGear_1"));
                shield.Init(config);
                mMaxHP *= 0.5f;
            }
            break;
            case eSpecialShiedSize.Barrier: {
                shield = Instantiate(Resources.Load<SpecialShield>("Shied/ShieldBarrier"));
                shield.Init(config);
                mMaxHP *= 0.5f;
            }
            break;
        }
        // Current HP is reset so the fight starts at the shield-adjusted maximum.
        mHP = mMaxHP;
    }

    /// <summary>
    /// Kiểm tra đã thắng hay chưa
    /// </summary>
    public override bool CheckWin() {
        // A lost time boss can't be won afterwards.
        if (SingletonMono<TimeBossManager>.instance.OnTimeBoss && SingletonMono<TimeBossManager>.instance.IsLose) {
            return false;
        }
        // Before the grow-in finishes, and after OnWin clears the flag, this returns false. As a
        // result, OnWin runs only once per fight.
        if (!LevelManager.instance.IsReady) return false;
        if (mHP <= 0) {
            OnWin();
            return true;
        }
        return false;
    }

    private void OnWin() {
        SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.BOSS_DIE);
        LevelManager.instance.IsReady = false;
        // Slow motion at 40% speed while the defeat effects play.
        Time.timeScale = 0.4f;
        LevelManager.instance.TurnOnFade();
        BubbleFX fxBubbles = Instantiate(LevelManager.instance.BubbleFX, transform.position, Quaternion.identity);
        fxBubbles.Init(FXColor);
        // Collects every knife stuck in the coconut so it can be detached and thrown away before
        // the coconut is sliced.
        KnifeController[] knives = GetComponentsInChildren<KnifeController>();
        for (int i = 0; i < knives.Length; i++) {
            knives[i].transform.SetParent(null, true);
            GameObject go = knives[i].gameObject;

            // Each knife flies back against its throw direction, turned by a random whole-degree
            // angle from -30 to 29. It travels 10 units over 1.4 to 1.6 seconds and is destroyed
            // on arrival.
            Vector3 flyDirection = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-30, 30)) * knives[i].Direction;
            knives[i].transform.DOMove(knives[i].transform.position - flyDirection * 10, UnityEngine.Random.Range(1.4f, 1.6f)).SetEase(Ease.OutSine).OnComplete(() => {
                Destroy(go);
            });
            // Spin of 180 to 360 degrees, clockwise or counter-clockwise with equal chance, over 2
            // seconds.
            float rngRotateDirection = Random.Range(180f, 360);
            if (Random.Range(0f, 1f) < 0.5f) {
                rngRotateDirection = -rngRotateDirection;
            }
            knives[i].transform.DOLocalRotate(knives[i].transform.localEulerAngles + new Vector3(0, 0, rngRotateDirection), 2f, RotateMode.FastBeyond360).SetEase(Ease.OutExpo);
        }

        if (SingletonMono<TimeBossManager>.instance.OnTimeBoss) {
            // Time-boss wins grant three random boosters and a coin reward in a popup, then report
            // the remaining time for tracking.
            var boosterTypes = ManualSingletonMono<BoosterManager>.instance.AddRandomBooster(3);
            var coinReward = FormularManager.GetTimeBossReward(0);
            PopupManager.instance.Push("PopupTimeBossReward", boosterTypes, coinReward, 5);
            SingletonMono<TimeBossManager>.instance.OnWin();
            var remainTime = (this as TimeBossController).RemainTime();
            TrackingManager.instance.TrackingWinTimeBoss(remainTime);
        }

        // Explodes the coconut's sprite at its centre. Only the first slice result is used, and
        // each fragment becomes a plain fruit piece on the Default layer with its slicer and enemy
        // behaviour removed.
        List<Slice2D> results = Slicer2D.ExplodingSliceAll(new Vector2f(transform.position.x, transform.position.y));
        if (results != null && results.Count > 0) {
            Slice2D result = results[0];
            for (int i = 0; i < result.polygons.Count; i++) {
                result.gameObjects[i].layer = LayerMask.NameToLayer("Default");
                DestroyImmediate(result.gameObjects[i].GetComponent<Slicer2D>());
                Destroy(result.gameObjects[i].GetComponent<EnemyController>());
                result.gameObjects[i].AddComponent<FruitPiece>().Init(Vector3.zero);
            }
        } else {
            // If nothing could be sliced, the coconut object is simply destroyed.
            Destroy(gameObject);
        }
    }

}
}
