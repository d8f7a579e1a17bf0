/*
 * Places the lobby camera each time OnUpdate is called from outside. While the gacha stage is open
 * it snaps to a fixed pose. Otherwise it follows the lobby page scroll, sliding along X between
 * leftMostX and rightMostX. OnInit stores the starting position, and every scroll offset is
 * measured from it, so OnInit must run before OnUpdate.
 */
using UnityEngine;
using DG.Tweening;

public class Move3DCamera : SceneSingleton<Move3DCamera>
{
    [Header("[ Range X ]")]
    public float leftMostX;
    public float rightMostX;

    public Vector3 vTeamPos;
    public Vector3 vMainPos;
    public Vector3 vStorePos;
    public Vector3 vGachaPos;

    private Camera _moveCamera;
    private Vector3 _originPos;
    
    [Header("[ Move camera ]")]
    [Tooltip("move time of camera")]
    public float duration = 0.3f;

    public Camera MainCamera
    {
        get { return _moveCamera; }
    }

    protected override void OnInit()
    {
        _moveCamera = GetComponent<Camera>();
        _originPos = transform.position;
    }

    void MoveTeam()
    {
    }

    void MoveMain()
    {
    }
    void MoveStore()
    {
    }

    public void Move(int screenIndex)
    {
        if (screenIndex == 1)
        {
            MoveTeam();
        }
        else if (screenIndex == 2)
        {
            MoveMain();
        }
        else if (screenIndex == 0)
        {
            MoveStore();
        }
    }

    public void OnUpdate()
    {
        if (GachaStage.IsOpen)
        {
            transform.position = new Vector3(0, 9.8f, -31.55f);
            // A zero-duration DORotate applies the fixed gacha tilt with no easing time.
            transform.DORotate(new Vector3(16.96f, 0, 0), 0);
        }
        else
        {
            if (null != SceneSingleton<LobbyStage>.Instance && SceneSingleton<LobbyStage>.Instance.scrollPage.Interactable)
            {
                float normalPos = SceneSingleton<LobbyStage>.Instance.scrollPage.HorizontalNormalizedPosition;
                
                // This is a linear blend: normalPos 0 gives leftMostX and 1 gives rightMostX. With
                // left -10, right 10 and normalPos 0.25 the offset is -10 + 20 * 0.25 = -5 from
                // the origin.
                transform.position = _originPos + Vector3.right * (leftMostX + (rightMostX - leftMostX) * normalPos);
                this.transform.DORotate(new Vector3(20.3122f, 0, 0), 0);
            }
        }
    }
}
