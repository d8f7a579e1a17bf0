/*
 * Shows quick chat phrases during a match. Pressing one sends its index over the network and flies
 * a copy toward the opponent's side. A received index shows the same phrase for two seconds. Both
 * ends index CHAT_ITEMS, so its order must match the indices the other player sends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ChatPopup : BasePopup<ChatPopup>
{
    // ----------------------------------------------
    // Received Message Object
    // ----------------------------------------------

    public GameObject goRecvChat;
    public TextMeshProUGUI recvChat;

    // ----------------------------------------------
    // Send Message Items
    // ----------------------------------------------
    [Header("[ Send Items ]")]
    public GameObject[] goSendChatItems;
    public Transform tfOppSide;
    public readonly string[] CHAT_ITEMS = {"Oops!",
                                          "Well Played!",
                                          "Thanks!",
                                          "Nice one!",
                                          "Hello there!"};

    // ----------------------------------------------
    // Animation Curves
    // ----------------------------------------------
    [Header("[ Animation Curves ]")]
    [Tooltip("Move and Scale Animation Curve")]
    public AnimationCurve animSendChat;

    

    GameObject _sendChatObj;

    /// <summary>
    /// Ignored when no instance exists; nType must be 0 to 4 to index CHAT_ITEMS.
    /// </summary>
    public static void Recv(int nType)
    {
        if (_popup != null)
        {
            _popup.OnRecv(nType);
        }
    }

    void OnRecv(int nType)
    {
        goRecvChat.SetActive(true);
        recvChat.text = CHAT_ITEMS[nType];

        StartCoroutine(RunCloseRecv());
    }
    IEnumerator RunCloseRecv()
    {
        yield return new WaitForSeconds(2.0f);
        goRecvChat.SetActive(false);
    }

    public void OnChatPressed(int chatType)
    {
            NetworkSender.SendGameChat(chatType);
            Singleton<AudioManager>.Instance.SendChatEmoteAudio();

            // The flying item starts at the pressed button and moves to tfOppSide in 0.5 seconds
            // while scaling to half size; it is destroyed when the move completes.
            _sendChatObj = Util.AddChild(this.gameObject, Resources.Load<GameObject>("Prefabs/UI/ChatItem"));
            _sendChatObj.transform.position = goSendChatItems[chatType].transform.position;
            _sendChatObj.GetComponentInChildren<Text>().text = CHAT_ITEMS[chatType];

            LeanTween.move(_sendChatObj, tfOppSide.position, 0.5f).setEaseOutQuad().setOnComplete(()=>
            {
                Destroy(_sendChatObj);
            });

            LeanTween.scale(_sendChatObj, Vector3.one * 0.5f, 0.5f).setEase(animSendChat);
      
        // The popup closes right away while the item is still flying.
        ClosePopup();
    }


}
