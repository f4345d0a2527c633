// Stand-in for TextMesh Pro: TMP_InputField, an editable text. Its text is shown by textComponent (asterisks
// for a password; the placeholder shows while the text is empty). Selecting it (a click, Select(),
// ActivateInputField) focuses it: onFocusSelectAll selects everything, otherwise the caret goes to the end.
// While it is focused and the EventSystem's selected object, the key events the host delivers are typed into
// it: characters pass readOnly and onValidateInput and replace the selection; Backspace/Delete, Left/Right (Shift
// extends the selection), Up/Down, Home/End, Ctrl+A; Enter ends the edit of the (single-line) field; Escape ends
// it restoring the text. Deselecting ends the edit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public partial class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler
	{
		public enum ContentType { Standard, Password }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		public class OnChangeEvent : UnityEvent<string> { }

		string _text = "", _originalText = "";
		ContentType _contentType;
		TMP_Text _textComponent;
		Graphic _placeholder;
		int _anchor, _focus;

		public RectTransform textViewport { get; set; }
		public bool readOnly { get; set; }
		public bool onFocusSelectAll { get; set; } = true;
		public bool isFocused { get; private set; }
		public OnValidateInput onValidateInput { get; set; }
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public TMP_Text textComponent { get => _textComponent; set { _textComponent = value; UpdateLabel(); } }
		public Graphic placeholder { get => _placeholder; set { _placeholder = value; UpdateLabel(); } }

		public TMP_FontAsset fontAsset
		{
			get => _textComponent != null ? _textComponent.font : null;
			set
			{
				if (_textComponent != null) _textComponent.font = value;
				if (_placeholder is TMP_Text p) p.font = value;
			}
		}

		public ContentType contentType
		{
			get => _contentType;
			set
			{
				_contentType = value;
				UpdateLabel();
			}
		}

		public string text
		{
			get => _text;
			set => SetText(value);
		}

		void SetText(string value)
		{
			value ??= "";
			if (value == _text) return;
			_text = value;
			_anchor = Mathf.Min(_anchor, _text.Length);
			_focus = Mathf.Min(_focus, _text.Length);
			onValueChanged.Invoke(_text);
			UpdateLabel();
		}

		//------------------------- Caret and selection (string positions)

		public int selectionAnchorPosition { get => _anchor; set => _anchor = Mathf.Clamp(value, 0, _text.Length); }
		public int selectionFocusPosition { get => _focus; set => _focus = Mathf.Clamp(value, 0, _text.Length); }

		//------------------------- Focus

		public void ActivateInputField()
		{
			if (_textComponent == null || !IsActive() || !IsInteractable() || isFocused) return;
			isFocused = true;
			_originalText = _text;
			_anchor = onFocusSelectAll ? 0 : _text.Length;
			_focus = _text.Length;
		}

		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!isFocused) return;
			isFocused = false;
			if (clearSelection) _anchor = _focus;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		//------------------------- Typing

		// The EventSystem's selected object gets this every frame: the frame's key events are typed in.
		public virtual void OnUpdateSelected(BaseEventData eventData)
		{
			if (!isFocused) return;
			var e = new Event();
			while (Event.PopEvent(e))
				if (e.rawType == EventType.KeyDown) KeyPressed(e);
			eventData.Use();
		}

		void KeyPressed(Event e)
		{
			bool ctrl = e.control || e.command;
			switch (e.keyCode)
			{
				case KeyCode.Backspace: Delete(-1); return;
				case KeyCode.Delete: Delete(1); return;
				case KeyCode.LeftArrow: Move(_focus - 1, e.shift); return;
				case KeyCode.RightArrow: Move(_focus + 1, e.shift); return;
				case KeyCode.Home: Move(0, e.shift); return;
				case KeyCode.End: Move(_text.Length, e.shift); return;
				case KeyCode.UpArrow: Move(LineNeighbour(-1), e.shift); return;
				case KeyCode.DownArrow: Move(LineNeighbour(1), e.shift); return;
				case KeyCode.A when ctrl: _anchor = 0; _focus = _text.Length; return;
				case KeyCode.Escape:
					text = _originalText;
					DeactivateInputField();
					return;
				case KeyCode.Return: case KeyCode.KeypadEnter:
					DeactivateInputField();
					return;
			}
			if (!ctrl && e.character >= ' ') Append(e.character);
		}

		void Move(int position, bool extend)
		{
			_focus = Mathf.Clamp(position, 0, _text.Length);
			if (!extend) _anchor = _focus;
		}

		// The position on the line above or below the caret nearest to it (the text's start or end past the first or
		// last line), from the text component's layout.
		int LineNeighbour(int direction)
		{
			_textComponent.ForceMeshUpdate();
			TMP_TextInfo info = _textComponent.textInfo;
			if (info.characterCount == 0) return 0;
			TMP_CharacterInfo at = info.characterInfo[Mathf.Min(_focus, info.characterCount - 1)];
			float x = _focus < info.characterCount ? at.origin.x : at.xAdvance;
			int line = at.lineNumber + direction;
			if (line < 0) return 0;
			if (line >= info.lineCount) return _text.Length;
			TMP_LineInfo target = info.lineInfo[line];
			int best = target.firstCharacterIndex;
			for (int i = target.firstCharacterIndex; i <= target.lastCharacterIndex && i < info.characterCount; i++)
				if (Mathf.Abs(info.characterInfo[i].origin.x - x) < Mathf.Abs(info.characterInfo[best].origin.x - x)) best = i;
			return best;
		}

		void Delete(int direction)
		{
			if (readOnly) return;
			int start = Mathf.Min(_anchor, _focus), end = Mathf.Max(_anchor, _focus);
			if (start == end)
			{
				if (direction < 0 && start > 0) start--;
				else if (direction > 0 && end < _text.Length) end++;
				else return;
			}
			Replace(start, end, "");
		}

		void Append(char c)
		{
			if (readOnly) return;
			int start = Mathf.Min(_anchor, _focus), end = Mathf.Max(_anchor, _focus);
			string remaining = _text.Substring(0, start) + _text.Substring(end);
			if (onValidateInput != null) c = onValidateInput(remaining, start, c);
			if (c == '\0') return;
			Replace(start, end, c.ToString());
		}

		void Replace(int start, int end, string insert)
		{
			_text = _text.Substring(0, start) + insert + _text.Substring(end);
			_anchor = _focus = start + insert.Length;
			onValueChanged.Invoke(_text);
			UpdateLabel();
		}

		//------------------------- Display

		void UpdateLabel()
		{
			if (_textComponent != null)
				_textComponent.text = _contentType == ContentType.Password ? new string('*', _text.Length) : _text;
			if (_placeholder != null) _placeholder.enabled = _text.Length == 0;
		}
	}
}
