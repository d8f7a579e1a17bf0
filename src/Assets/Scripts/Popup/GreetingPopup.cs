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
		TextEffect component = msg.GetComponent<TextEffect>();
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
				component.ReStartTeletype(greetingData.Message.Length);
				tapParticle.SetActive(value: true);
				msg.ForceMeshUpdate();
				RectTransform component2 = goChat.GetComponent<RectTransform>();
				component2.sizeDelta = new Vector2(component2.rect.width, (float)msg.fontSize * (float)msg.textInfo.lineCount + 195f + (float)(msg.text.Split('\n').Length - 1) * msg.paragraphSpacing);
			}
			IsLoggedIn = false;
		}
		else
		{
			GreetingData greetingData2 = GreetingData.Get(stage);
			if (greetingData2 == null)
			{
				ClosePopup();
				return;
			}
			msg.text = greetingData2.Message;
			component.ReStartTeletype(greetingData2.Message.Length);
			tapParticle.SetActive(value: false);
			msg.ForceMeshUpdate();
			RectTransform component3 = goChat.GetComponent<RectTransform>();
			component3.sizeDelta = new Vector2(component3.rect.width, (float)msg.fontSize * (float)msg.textInfo.lineCount + 160f + (float)(msg.text.Split('\n').Length - 1) * msg.paragraphSpacing);
		}
	}
}
