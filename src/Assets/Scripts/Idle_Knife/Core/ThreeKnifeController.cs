/*
 * Drives a rocket-booster knife that sweeps a curved path around the level centre and explodes on
 * its first hit. Throw splits the booster damage across the knife count and starts the path tween.
 * Each hit handler (shield, coconut, special shield, slice) ends in OnHitAnything, which reports
 * the booster done once through mDoneFX and destroys the knife. OnDestroy makes that report for
 * knives that end without a hit.
 */
namespace Idle_Knife {
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using RalraLia;

public class ThreeKnifeController : KnifeController {

    public GameObject PunchFX;
    public GameObject ExplosionFXPrefab;

    protected override void OnHitedShied(WoodShied shied, Vector2 knifeDir) {
        IsMoveDone = true;
        DOTween.Kill(transform);
        gameObject.layer = LayerMask.NameToLayer("Default");
        // Reparents while keeping the world position, so the knife stays where it struck on the
        // shield graphic.
        transform.SetParent(shied.Graphic.transform, true);
        GetComponentInChildren<SpriteRenderer>().sortingOrder = 0;
        
        if (GameSetting.instance.VibrateState) {
            Handheld.Vibrate();
        }

        GameObject fx = Instantiate(LevelManager.instance.WoodShiedFX, transform.position, Quaternion.identity);
        Destroy(fx, 1.5f);
        OnHitAnything();
    }

    public override void OnHitCoconut() {
        base.OnHitCoconut();
        OnHitAnything();
    }

    /// <summary>
    /// Empty override, so the base counter-attack check does not run for this knife.
    /// </summary>
    protected override void CheckCounterAttack() {

    }

    public override void Throw(Vector3 direction, float length, float speed, float minDmg, Ease ease = Ease.Linear) {
        // The ease argument is ignored, and Ease.Linear is always passed to the base.
        base.Throw(direction, length, speed, minDmg, Ease.Linear);
        mPower = ManualSingletonMono<BoosterManager>.instance.GetBoosterDamage(BoosterManager.eBoosterType.Rocket);
        // Damage is split evenly across the knife count set below. For example, booster damage 100
        // at level 1 gives 100 / 5 = 20 per knife.
        mPower /= (4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Rocket));

        mIsCrited = false;
        mNumKnife = 4 + ManualSingletonMono<BoosterManager>.instance.GetBoosterLevel(BoosterManager.eBoosterType.Rocket);
        // Each thrown knife starts the booster here, and OnHitAnything or OnDestroy reports it
        // done once.
        ManualSingletonMono<BoosterManager>.instance.OnBoosterStart();
        SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.ROCKET_SHOOT);

        // Stops any tween the base Throw started, so the path below is the only movement.
        DOTween.Kill(transform);

        // Integer overload of Random.Range, giving a whole-degree arc from 90 to 179.
        float rotate = Random.Range(90, 180);
        Vector3[] path = new Vector3[5];
        Vector3 dir = transform.position - LevelManager.instance.transform.position;
        dir.Normalize();
        // Fills path[0..2] at radius 2.5, each turned rotate/3 degrees further around the centre.
        // With rotate 120 they sit at 40, 80 and 120 degrees from the knife's starting bearing.
        for (int i = 0; i < path.Length - 2; i++) {
            dir = Quaternion.Euler(new Vector3(0, 0, rotate / (path.Length - 2))) * dir;
            path[i] = LevelManager.instance.transform.position + dir * (2.5f);
        }
        path[path.Length - 1] = LevelManager.instance.transform.position + dir * (3.2f);

        dir = Quaternion.Euler(new Vector3(0, 0, rotate / (path.Length - 2) / 5)) * dir;
        // path[3] turns a further rotate/15 degrees (8 for 120) at radius 2.8, while path[4] keeps
        // path[2]'s bearing at radius 3.2.
        path[path.Length - 2] = LevelManager.instance.transform.position + dir * (2.8f);

        Vector3[] newpath = new Vector3[] {
            transform.position,
            path[0],
            path[1],
            path[2],
            path[3],
            path[4],
            LevelManager.instance.transform.position
        };

        // Runs Catmull-Rom over 2.5 s, facing slightly ahead. If nothing is hit, the knife is
        // removed 1 s after arriving, which runs OnDestroy.
        transform.DOPath(newpath, 2.5f, PathType.CatmullRom, PathMode.TopDown2D, 10).SetLookAt(0.1f).OnComplete(() => {
            Destroy(gameObject, 1);
        });
    }

    protected override bool SliceEnemy() {
        mIsHitShied = true;
        // With no ready enemy, the rocket just explodes and reports no slice.
        if (!LevelManager.instance.CheckReadyEnemy()) {
            OnHitAnything();
            return false;
        }

        DOTween.Kill(transform, false);
        // Kills the tween without completing it, then nudges the knife 0.15 units toward the
        // centre so the cutting polygon reaches into the target.
        transform.position += (LevelManager.instance.transform.position - transform.position).normalized * 0.15f;
        List<Vector2f> points = Polygon2D.CreateFromCollider(gameObject, Polygon2D.ColliderType.Polygon).ToWorldSpace(transform).pointsList;
        // Rotates the outline to start at its fourth vertex, then repeats that vertex at the end
        // to close it.
        points.Add(points[0]);
        points.Add(points[1]);
        points.Add(points[2]);
        points.RemoveRange(0, 3);
        points.Add(points[0]);
        List<Slice2D> results = Slicer2D.ComplexSliceAll(points);
        // Any slice result goes to LevelManager, and the knife explodes either way.
        if (results != null && results.Count > 0) {
            LevelManager.instance.OnSliceFinish(results, this);
            OnHitAnything();
            return true;
        }
        OnHitAnything();
        return false;
    }

    public override void ProcessFruitPiece(GameObject piece, bool isMain) {
        // Only secondary pieces get a FruitPiece, initialised with the knife's mDirection.
        if (isMain == false) {
            FruitPiece fruitPiece = piece.AddComponent<FruitPiece>();
            fruitPiece.Init(mDirection);
        }
    }

    public override void AddOrangeWhenThrow() {

    }

    /// <summary>
    /// The mDoneFX guard keeps OnBoosterDone to one call per knife, whether or not OnHitAnything
    /// already ran.
    /// </summary>
    void OnDestroy() {
        if (!mDoneFX) {
            mDoneFX = true;
            ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
        }
    }

    void Update() {

    }

    protected override void OnHitedSpecialShied() {
        base.OnHitedSpecialShied();
        OnHitAnything();
    }

    private void OnHitAnything() {
        PunchFX.SetActive(false);
        // The guard stops the done report and explosion sound from repeating, but the explosion
        // prefab is spawned on every call.
        if (!mDoneFX) {
            mDoneFX = true;
            ManualSingletonMono<BoosterManager>.instance.OnBoosterDone();
            SoundManager.instance.PlaySFX(SoundManager.SOUND_SFX.ROCKET_EXPLODE);
        }
        GameObject explosionFX = Instantiate(ExplosionFXPrefab, transform.position, Quaternion.identity);
        Destroy(explosionFX, 2);
        Destroy(gameObject);
    }
}
}
