using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface.Accessibility;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// A heading (H1..H6 node's text), styled by the theme node of its level (h1, h2...); its voice plays after it appears.
	/// </summary>
	public class Header : PageContentObject
	{
		protected override void Start()
		{
			base.Start();

			TextFieldBase textFieldBaseComponent = AddTextField(localThemeXml.SelectSingleNode(xml.LocalName.ToLower() + "/text_field_base"));
			textFieldBaseComponent.text = xml.GetString("text").CleanUp();

			gameObject.AddAccessible(IAccessible.ObjectType.Heading, xml, null, textFieldBaseComponent.text);

			DispatchReadyToDisplay();
		}

		protected override void FadeInComplete()
		{
			PlayVoice(xml, false);
		}
	}
}
