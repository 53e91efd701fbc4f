// Stand-in for the engine's UI widgets and events (UnityEngine.UI, UnityEngine.Events), written from the calls in src/.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = string.Empty;
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1;
	}

	public class Selectable : Behaviour
	{
		public Image image { get; set; }
	}

	public class Toggle : Selectable
	{
		public bool isOn { get; set; }
	}

	public class Slider : Selectable
	{
		/// <summary>
		/// Unlike Unity, which clamps a slider's value to its range and raises onValueChanged, this
		/// stub stores it as given.
		/// </summary>
		public float value { get; set; }
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = string.Empty;
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text { get; set; }
		}

		public class DropdownEvent : Events.UnityEvent<int> {}

		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;

		public Text captionText { get; set; }
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public List<OptionData> options
		{
			get => m_Options;
			set => m_Options = value;
		}

		// Kept within the options; ignored while there are none; the event fires only on a change.
		public int value
		{
			get => m_Value;
			set
			{
				if (m_Options.Count == 0)
					return;
				int v = value < 0 ? 0 : value >= m_Options.Count ? m_Options.Count - 1 : value;
				if (v == m_Value)
					return;
				m_Value = v;
				RefreshShownValue();
				onValueChanged.Invoke(v);
			}
		}

		/// <summary>
		/// Unity also resets value to 0 and refreshes the caption; this stub only clears the list.
		/// </summary>
		public void ClearOptions()
		{
			m_Options.Clear();
		}

		public void RefreshShownValue()
		{
			int n = m_Options.Count;
			if (captionText != null)
				captionText.text = n > 0 ? m_Options[m_Value < 0 ? 0 : m_Value >= n ? n - 1 : m_Value].text : string.Empty;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => listeners.Add(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> l in listeners.ToArray())
				l(arg0);
		}
	}
}
