// Stand-in for TextMesh Pro (TMPro): the text components holding their state, their text info, the font asset and the input field.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		protected TMP_TextInfo m_textInfo;

		public float fontSize = 36f;
		public float paragraphSpacing;
		public int maxVisibleCharacters = 99999;
		public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
		public Material fontMaterial { get; set; }

		public virtual string text
		{
			get { return m_text; }
			set
			{
				m_text = value;
				ForceMeshUpdate();
			}
		}

		// A text created at run time gets the default font asset, as TMP_Settings gives it.
		public TMP_FontAsset font
		{
			get
			{
				if (m_fontAsset == null)
					m_fontAsset = TMP_FontAsset.defaultFontAsset;
				return m_fontAsset;
			}
			set { m_fontAsset = value; }
		}

		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		public TMP_TextInfo textInfo
		{
			get
			{
				if (m_textInfo == null)
				{
					m_textInfo = new TMP_TextInfo();
					m_textInfo.Refresh(m_text);
				}
				return m_textInfo;
			}
		}

		public void ForceMeshUpdate()
		{
			textInfo.Refresh(m_text);
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}

	// Layout result: one line per '\n'-separated line, one character per visible character (rich text tags and line breaks left out).
	public class TMP_TextInfo
	{
		static readonly Regex tags = new Regex("<[^>]*>");

		public int characterCount;
		public int lineCount;

		internal void Refresh(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				characterCount = lineCount = 0;
				return;
			}
			string plain = tags.Replace(text, "");
			lineCount = plain.Split('\n').Length;
			characterCount = plain.Replace("\n", "").Replace("\r", "").Length;
		}
	}

	public abstract class TMP_Asset : ScriptableObject
	{
		public Material material = new Material();
	}

	public class TMP_FontAsset : TMP_Asset
	{
		static TMP_FontAsset s_default;

		internal static TMP_FontAsset defaultFontAsset
		{
			get
			{
				if (s_default == null)
				{
					s_default = ScriptableObject.CreateInstance<TMP_FontAsset>();
					s_default.name = "LiberationSans SDF";
				}
				return s_default;
			}
		}
	}

	public enum TextAlignmentOptions
	{
		TopLeft = 257,
		Bottom = 1026
	}

	// The input field: its text (cut to characterLimit) and its placeholder text, a child as the editor makes it.
	public class TMP_InputField : Selectable
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] protected int m_CharacterLimit;

		protected virtual void Awake()
		{
			if (m_Placeholder == null)
			{
				GameObject go = new GameObject("Placeholder");
				go.transform.SetParent(transform, false);
				m_Placeholder = go.AddComponent<TextMeshProUGUI>();
			}
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
			}
		}

		public Graphic placeholder
		{
			get { return m_Placeholder; }
		}

		public int characterLimit
		{
			get { return m_CharacterLimit; }
			set { m_CharacterLimit = Math.Max(0, value); }
		}
	}
}
