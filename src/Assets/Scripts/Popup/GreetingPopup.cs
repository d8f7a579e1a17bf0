/*
 * Shows a stage greeting in a chat bubble at most once per IsAvailable grant. After the first
 * login it falls back to a random greeting and shows a tap hint. The bubble is then resized to fit
 * the text.
 */
using TMPro;
using UnityEngine;

public class GreetingPopup : BasePopup<GreetingPopup>
{
	public static bool IsLoggedIn;

	public static bool IsAvailable;

	public GameObject goChat;

	public TextMeshProUGUI msg;

	public GameObject tapParticle;

	public static void Open(int stage)
	{
		if (IsAvailable)
		{
			// The flag is consumed before the popup check, so one grant yields at most one
			// greeting.
			IsAvailable = false;
			if (BasePopup<GreetingPopup>._popup != null)
			{
				BasePopup<GreetingPopup>._popup.OpenPopup(null, null);
				BasePopup<GreetingPopup>._popup.ReloadInfo(stage);
			}
		}
	}

	private void ReloadInfo(int stage)
	{
		TextEffect teletype = msg.GetComponent<TextEffect>();
		if (IsLoggedIn)
		{
			GreetingData greetingData = GreetingData.Get(stage);
			if (greetingData == null)
			{
				greetingData = GreetingData.GetRandom();
			}
			if (greetingData == null)
			{
				ClosePopup();
			}
			else
			{
				msg.text = greetingData.Message;
				msg.gameObject.GetComponent<LocalizeText>().localizationKey = greetingData.message;
				teletype.ReStartTeletype(greetingData.Message.Length);
				tapParticle.SetActive(value: true);
				// The mesh is rebuilt so lineCount reflects the new text before sizing.
				msg.ForceMeshUpdate();
				RectTransform chatRect = goChat.GetComponent<RectTransform>();
				// E.g. font size 40, two lines and one newline with spacing 10 gives 80 + 195 + 10
				// = 285 height.
				chatRect.sizeDelta = new Vector2(chatRect.rect.width, msg.fontSize * msg.textInfo.lineCount + 195f + (msg.text.Split('\n').Length - 1) * msg.paragraphSpacing);
			}
			// Only the first greeting after login gets the random fallback and tap hint.
			IsLoggedIn = false;
		}
		else
		{
			GreetingData greetingData = GreetingData.Get(stage);
			if (greetingData == null)
			{
				ClosePopup();
				return;
			}
			msg.text = greetingData.Message;
			teletype.ReStartTeletype(greetingData.Message.Length);
			tapParticle.SetActive(value: false);
			msg.ForceMeshUpdate();
			RectTransform chatRect = goChat.GetComponent<RectTransform>();
			// The non-login bubble uses 160 instead of 195 and has no fallback text.
			chatRect.sizeDelta = new Vector2(chatRect.rect.width, msg.fontSize * msg.textInfo.lineCount + 160f + (msg.text.Split('\n').Length - 1) * msg.paragraphSpacing);
		}
	}
}
