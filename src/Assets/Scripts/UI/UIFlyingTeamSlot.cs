/*
 * Animates a coin mesh that swaps one creature icon for another. The old icon flies from tfStart
 * to tfEnd while it scales up, shakes under the goClosed overlay, then spins and exits toward
 * tfOut. PlayNewSlot then brings the new icon back to tfEnd, scales it down, returns it to tfStart
 * and hides it. DOTween drives the moves, scales and shakes, and LeanTween drives the spins.
 */
using DG.Tweening;
using UnityEngine;

public class UIFlyingTeamSlot : MonoBehaviour
{
    public MeshRenderer meshCoinCreature;
    public GameObject goClosed;

    public Transform tfStart;
    public Transform tfEnd;
    public Transform tfOut;

    private MeshRenderer _meshNewIcon;

    public void SetTeamSlot(string killIcon, string newIcon)
    {
        gameObject.SetActive(true);
        
        MeshRenderer meshKill = CachedResources.Load<MeshRenderer>(killIcon);
        // Loaded now but applied only in PlayNewSlot, after the whole outgoing chain completes, so
        // this field must stay set across both phases.
        _meshNewIcon = CachedResources.Load<MeshRenderer>(newIcon);
        
        meshCoinCreature.materials = meshKill.sharedMaterials;
        transform.position = tfStart.position;

        transform.DOMove(tfEnd.position, 1.0f);
        meshCoinCreature.transform.DOScale(512.0f, 1.0f).OnComplete(() =>
        {
            goClosed.SetActive(true);
            transform
                .DOShakePosition(0.3f, 2.0f, 10, 90.0f, false, true)
                .OnComplete(() =>
                {
                    goClosed.SetActive(false);
                    LeanTween.rotateAroundLocal(meshCoinCreature.gameObject, Vector3.forward, 1300f, 0.5f).setEaseOutSine();
                    transform.DOMove(tfOut.position, 0.5f).SetDelay(0.3f).OnComplete(() =>
                    {
                        PlayNewSlot();
                    });
                });
        });
    }

    private void PlayNewSlot()
    {
        meshCoinCreature.materials = _meshNewIcon.sharedMaterials;
        // Negative angle, so the new icon spins the opposite way to the exit spin.
        LeanTween.rotateAroundLocal(meshCoinCreature.gameObject, Vector3.forward, -1300f, 0.5f).setEaseOutSine();
        
        transform.DOMove(tfEnd.position, 0.5f).SetDelay(0.3f).OnComplete(() =>
        {
            meshCoinCreature.transform.DOScale(256.0f, 1.0f);
            transform.DOMove(tfStart.position, 0.5f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        });
    }
}
