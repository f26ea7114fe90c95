/*
 * Strikes knives from the level centre at most once per reload period. Init registers the instance
 * with LevelManager as the current counter-attack and subscribes to the enemy-destroyed event.
 * That event unsubscribes and destroys the object. Until then, Update counts the reload timer
 * down.
 */
namespace Idle_Knife {
using UnityEngine;
using RalraLia;

public class CounterAttack : MonoBehaviour {
    GameObject BulletPrefab;
    float mReloadTime;
    float mRange;
    float mTimer;

    public float Range {
        get { return mRange; }
    }

    public void Init(float reloadTime, float range, string bulletPath) {
        transform.position = LevelManager.instance.transform.position;
        mReloadTime = reloadTime;
        mRange = range;
        // If loading fails, the prefab stays null and IsReady never passes.
        BulletPrefab = Resources.Load<GameObject>(bulletPath);
        LevelManager.instance.CurrentCounterAttack = this;
        LevelManager.instance.EventEnemyDestroyed += OnEnemyDestroyed;
    }

    private void OnEnemyDestroyed() {
        LevelManager.instance.EventEnemyDestroyed -= OnEnemyDestroyed;
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update() {
        if (mTimer > 0) {
            mTimer -= Time.deltaTime;
        }
    }

    public void KnifeOnRange(KnifeController target) {
        if (!IsReady()) return;
        // Restarting the timer turns further calls into no-ops for reloadTime seconds.
        mTimer = mReloadTime;
        Vector3 shootedPosition = target.transform.position;
        // The direction points from the level centre to the knife.
        Vector3 direction = (shootedPosition - transform.position).normalized;
        target.HitByBullet(direction);
    }

    bool IsReady() {
        return BulletPrefab != null && mTimer <= 0;
    }
}
}
