/*
 * Plays a button-click sound when the pointer button matching the configured mouseButton goes
 * down, using a theme XML that Initialize stores once for all instances. The _isDown flag
 * suppresses further sounds until a pointer up clears it. Every pointer down, up and click is
 * passed on through Propagate, whether or not a sound played.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors {


using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Extensions;


[DisallowMultipleComponent]
public class ClickableSound
	: BaseInputEventProcessor
		, IPointerDownHandler
		, IPointerUpHandler
		, IPointerClickHandler
	{
		// internal-related

		private static XmlNode	_fullThemeXml	= null;

		/// <summary>
		/// Until this is called, PlaySoundEffect is given a null theme node.
		/// </summary>
		public static void	Initialize(XmlNode fullThemeXml)
		{
			_fullThemeXml = fullThemeXml;
		}

		// event-handling-related

		private MouseButton	_mouseButton;
		private bool		_isDown;

		public void OnPointerDown(PointerEventData eventData)
		{
			// Nothing plays while interactivity is globally off, the component is disabled, or an
			// earlier press is unreleased; a button other than the configured one leaves _isDown
			// false, so the next matching press still plays.
			if (!_isDown && interactivityEnabled && enabled)
			{
				if (eventData.button == PointerEventData.InputButton.Left && _mouseButton == MouseButton.Left)
				{
					_isDown = true;
					Sound.PlaySoundEffect(Sound.SoundEffectType.ButtonClick, _fullThemeXml);
				}
				else if (eventData.button == PointerEventData.InputButton.Middle && _mouseButton == MouseButton.Middle)
				{
					_isDown = true;
					Sound.PlaySoundEffect(Sound.SoundEffectType.ButtonClick, _fullThemeXml);
				}
				else if (eventData.button == PointerEventData.InputButton.Right && _mouseButton == MouseButton.Right)
				{
					_isDown = true;
					Sound.PlaySoundEffect(Sound.SoundEffectType.ButtonClick, _fullThemeXml);
				}
			}

			this.Propagate(eventData);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (_isDown)
			{
				_isDown = false;
			}

			this.Propagate(eventData);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			this.Propagate(eventData);
		}

		// accessors

		public MouseButton	mouseButton
		{
			get => _mouseButton;
			set => _mouseButton = value;
		}
	}


} // namespace
