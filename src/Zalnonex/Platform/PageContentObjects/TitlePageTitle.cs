/*
 * Builds one row of a title page. Start checks that both theme nodes, the page number and the
 * title were set, then lays out two child objects side by side: the number, then the title. Each
 * child gets its own themed text field and accessible entry. The row becomes clickable only if
 * OnClick already has a listener when Start runs. With no listener at that point, no Clickable is
 * added, so a listener added later is never called.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// One line of the title page's list: the page number and the page title. It is a link (OnClick) when something listens to it.
	/// </summary>
	public class TitlePageTitle : MonoBehaviour, IThemed
	{
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		/// <summary>
		/// Nullable so VerifyDependencies can tell an unset number from 0; the pageNumber getter
		/// throws InvalidOperationException while it is unset.
		/// </summary>
		private int? _pageNumber;
		private string _pageTitle;

		private event Action<TitlePageTitle> _onClick;

		public event Action<TitlePageTitle> OnClick
		{
			add
			{
				_onClick += value;
			}
			remove
			{
				_onClick -= value;
			}
		}

		public XmlNode fullThemeXml
		{
			set
			{
				_fullThemeXml = value;
			}
		}

		public XmlNode localThemeXml
		{
			set
			{
				_localThemeXml = value;
			}
		}

		public int pageNumber
		{
			get
			{
				return _pageNumber.Value;
			}
			set
			{
				_pageNumber = value;
			}
		}

		public string pageTitle
		{
			set
			{
				_pageTitle = value;
			}
		}

		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_pageNumber.HasValue, "_pageNumber is not null");
			Contract.Requires(_pageTitle != null, "_pageTitle is not null");
		}

		private void Awake()
		{
			// Added in Awake, before Start, so the row already has a RectTransform when its layout
			// group and children are made.
			gameObject.AddComponent<RectTransform>();
		}

		private void Start()
		{
			VerifyDependencies();

			HorizontalLayoutGroup horizontalLayoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
			horizontalLayoutGroupComponent.childForceExpandWidth = false;
			horizontalLayoutGroupComponent.childForceExpandHeight = false;
			// With neither expand flag set, each child keeps its own width and height, and 10
			// units separate the number from the title.
			horizontalLayoutGroupComponent.spacing = 10;

			GameObject number = new GameObject("Page Number");
			number.transform.SetParent(gameObject.transform, false);
			// Each child reads its own theme node under title_page/page_title; the number is shown
			// as plain digits, e.g. 12 gives "12".
			number.AddComponent<TextFieldBase>(_localThemeXml.SelectSingleNode("title_page/page_title/number/text_field_base")).text = pageNumber.ToString();
			number.AddAccessible(IAccessible.ObjectType.TitlePageLink, null, null, pageNumber.ToString());

			GameObject title = new GameObject("Page Title");
			title.transform.SetParent(gameObject.transform, false);
			title.AddComponent<TextFieldBase>(_localThemeXml.SelectSingleNode("title_page/page_title/title/text_field_base")).text = _pageTitle;
			title.AddAccessible(IAccessible.ObjectType.TitlePageLinkTitle, null, null, _pageTitle);

			// Checked only once, here; subscribing after Start does not add the click handling.
			if (_onClick != null)
			{
				gameObject.AddComponent<FingerCursor>();
				gameObject.AddComponent<Clickable>().OnLeftClick += OnClickableLeftClick;
				gameObject.AddComponent<ClickableSound>();
			}
		}

		private void OnDestroy()
		{
			// Dropping the listeners means the destroyed row no longer holds references to them.
			_onClick = null;
		}

		private void OnClickableLeftClick(Clickable target)
		{
			if (_onClick != null)
			{
				_onClick(this);
			}

			// Called whether or not a listener is left, so a click on the row is handled here
			// either way.
			target.StopPropagation();
		}
	}
}
