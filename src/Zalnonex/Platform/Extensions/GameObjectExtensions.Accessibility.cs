using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.Extensions {
	public static partial class GameObjectExtensions {
		#region Accessibility

		/// <summary>
		/// Adds (or updates) the Accessible data of the GameObject. Texts left null come from the node's
		/// accessibility/{label,value,hint}/text. Callers name the spoken text text, textfield or valueText,
		/// and the hint hintText; keyboardCommandContext is the text the item's keyboard commands act on.
		/// </summary>
		public static Accessible AddAccessible(this GameObject instance, IAccessible.ObjectType objectType, XmlNode xml = null,
			string label = null, string value = null, string hint = null, string keyboardCommandContext = null,
			string text = null, string textfield = null, string valueText = null, string hintText = null){
			Accessible accessible = instance.AddOrGetComponent<Accessible>();
			accessible.objectType = objectType;
			accessible.role = objectType.ToAccessibilityRole();
			XmlNode themeXml = Theme.Instance.xml;
			accessible.roleText = themeXml != null ? objectType.GetThemedText(themeXml.SelectSingleNode("accessibility/object_types")) : "";
			accessible.label = label ?? xml.GetAccessibilityLabelText();
			accessible.value = value ?? text ?? textfield ?? valueText ?? keyboardCommandContext ?? xml.GetAccessibilityValueText();
			accessible.hint = hint ?? hintText ?? xml.GetAccessibilityHintText();
			return accessible;
		}

		public static Accessible AddAccessible(this GameObject instance, IAccessible.ObjectType objectType, XmlNode localThemeXml, string elementText){
			return instance.AddAccessible(objectType, localThemeXml, null, elementText);
		}

		public static Accessible AddAccessible(this GameObject instance, IAccessible.ObjectType objectType, string label, string value, string hint){
			return instance.AddAccessible(objectType, (XmlNode)null, label, value, hint);
		}

		/// <summary>
		/// Changes the texts of the GameObject's Accessible; null leaves a text as it is.
		/// </summary>
		public static void UpdateAccessible(this GameObject instance, string label = null, string value = null, string hint = null, string text = null){
			if(instance.TryGetComponent(out Accessible accessible)){
				accessible.label = label ?? accessible.label;
				accessible.value = value ?? text ?? accessible.value;
				accessible.hint = hint ?? accessible.hint;
			}
		}

		/// <summary>
		/// False when the GameObject has an accessible component that is disabled or not focusable.
		/// </summary>
		public static bool IsAccessibleFocusble(this GameObject instance){
			if(instance.TryGetComponent(out IAccessible accessible)){
				return accessible.focusable && (!(accessible is Behaviour behaviour) || behaviour.enabled);
			}
			return true;
		}

		public static InteractableStatusIgnorer AddInteractableStatusIgnorer(this GameObject instance){
			return instance.AddOrGetComponent<InteractableStatusIgnorer>();
		}

		#endregion
	}
}
