/*
 * Drives the sprite of one HP block. SetType or SetAttackType picks its sprite from prefab data.
 * Explode stores a follow-up type and item and raises both to sorting order 1, then Normal applies
 * the stored type's sprite and drops both back to 0. The event listener is added in Awake and
 * removed in OnDestroy.
 */
using UnityEngine;
using DG.Tweening;

public class HPBlock : MonoBehaviour {
    public HP_TYPE type;

    private Animator _animator;
    private SpriteRenderer _renderer;

    private Item _item;

    private HP_TYPE _next;

    private bool _bOpponent;

    public Sprite CurrentSprite {
        get { return _renderer.sprite; }
    }

    void Awake() {
        _renderer = this.GetComponent<SpriteRenderer>();

        UnityEventManager.StartListening("HPBlockExplode", OnOtherHPBlockExplode);
    }

    void OnDestroy() {
        UnityEventManager.StopListening("HPBlockExplode", OnOtherHPBlockExplode);
    }

    public void SetType(HP_TYPE t, bool isOpponent) {
        type = t;
        _bOpponent = isOpponent;

        if (_renderer != null) {
            GameObject obj = CachedResources.Load<GameObject>(HPData.GetPrefab(type));
            _renderer.sprite = obj.GetComponent<SpriteRenderer>().sprite;
        }
    }

    public void SetAttackType(bool isOpponent, ATTACK_TYPE attType) {
        type = HP_TYPE.HP_1;
        _bOpponent = isOpponent;

        if (_renderer != null) {
            SpriteRenderer sp = CachedResources.Load<SpriteRenderer>(HPData.GetAttackPrefab(attType));
            _renderer.sprite = sp.sprite;
        }
    }

    public void SetSortOrder(string layer, int order) {
        if (_renderer != null) {
            _renderer.sortingLayerName = layer;
            _renderer.sortingOrder = order;
        }
    }

    public void SetFade(bool bActive) {
        if (bActive) {
            _renderer.color = Color.white;
            // Fades alpha to 0.2 over one second and back, looping until SetFade(false) kills the
            // tweens on this renderer.
            _renderer.DOFade(0.2f, 1.0f).SetLoops(-1, LoopType.Yoyo);
        }
        else {
            // Resets the colour before killing the tween, because killing it leaves alpha wherever
            // it stopped.
            _renderer.color = Color.white;
            DOTween.Kill(_renderer);
        }
    }

    public void Explode(Item item, HP_TYPE next) {
        _item = item;
        _next = next;

        if (_renderer != null) {
            _renderer.sortingOrder = 1;

            if (item != null)
                item.SetSortingOrder(1);
        }
    }

    public void Normal() {
        if (_renderer != null) {
            _renderer.sortingOrder = 0;

            // Uses the type stored by Explode; without a prior Explode, _next holds the enum
            // default.
            GameObject obj = CachedResources.Load<GameObject>(HPData.GetPrefab(_next));
            _renderer.sprite = obj.GetComponent<SpriteRenderer>().sprite;
        }

        if (_item != null)
            _item.SetSortingOrder(0);
    }

    public void Bounce() {
        // A hidden block is only re-shown; an active one gains one level, capped by enum order,
        // e.g. HP_1 becomes HP_2.
        if (!this.gameObject.activeInHierarchy)
            this.gameObject.SetActive(true);
        else if (type < HP_TYPE.HP_3) {
            type = type + 1;
        }
    }

    public void SetHurry() {
    }

    void OnOtherHPBlockExplode() {
        if (_bOpponent) return;
    }
}
