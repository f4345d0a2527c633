/*
 * Offers one combined PDF link per procedures node of the table of contents, and records the
 * chosen file name in selectedPdfFileName before the base class fires OnOk. With no procedures
 * nodes, the window is hidden and cancelled one frame after it is built. With exactly one, it is
 * hidden and that single entry is chosen automatically.
 */
using System.Collections;
using System.Xml;
using UnityEngine;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.UserInterface.Windows {
	public class JumperWindowCombinedPdfSelection : JumperWindowBase {
		
		private XmlNode _tocXml = null;
		public XmlNode tocXml {
			set {
				_tocXml = value;
			}
		}

		private string _firstPdfFileName = null;

		protected override void VerifyDependencies()
		{
			base.VerifyDependencies();
			Contract.Requires(_tocXml != null, "_tocXml is not null");
		}

		protected override void Start()
		{
			// base.Start runs first so the window and its handlers exist before either shortcut
			// hides or closes it.
			base.Start();
            
			if (_tocXml.SelectNodes("procedures").Count == 0)
			{
				HideSelf();
				StartCoroutine(_TEST_TriggerCancel());
				return;
			}

			if (_tocXml.SelectNodes("procedures").Count == 1) // only one procedure is listed; select that one and close the window
			{
				HideSelf();
				StartCoroutine(_TEST_TriggerOk());
				return;
			}
		}

		private void HideSelf()
        {
			// A fully transparent CanvasGroup that ignores raycasts hides the window without
			// destroying it, so Dismiss can still run on it.
			CanvasGroup cg = gameObject.AddComponent<CanvasGroup>();
			cg.alpha = 0.0f;
			cg.blocksRaycasts = false;
			cg.interactable = false;
		}

		protected override void CreateList()
		{
			_title = fullThemeXml.GetString("template_component/table_of_contents/combined_pdf_selection_window/title/display_text");

			string linksString = "";
			
			foreach (XmlNode n in _tocXml.SelectNodes("procedures"))
            {
				string type = n.GetString("@type");
				string label = n.GetString("title");
				string linkId = Main.Instance.CreateCombinedProceduresPdfFileName(n);
				// An untitled entry is labelled from the theme: virtual-trainer text when type is
				// "_vt", hardware text for any other type.
				if (label == "")
				{
					if (type == "_vt")
					{
						label = fullThemeXml.GetString("template_component/table_of_contents/combined_pdf_selection_window/virtual_trainer/display_text");
					}
					else
					{
						label = fullThemeXml.GetString("template_component/table_of_contents/combined_pdf_selection_window/hardware/display_text");
					}
				}

				// Keeps only the first link id, which _TEST_TriggerOk selects when exactly one
				// entry exists.
				if (_firstPdfFileName == null)
                {
					_firstPdfFileName = linkId;
				}

				linksString += ("<b>" + label + "</b>").MakeLink(linkId) + "\n";
			}
			
			_message = linksString;
			highlightedItemIndex = 0;
		}

		protected override void CreateButtons()
		{
		}

		private string _selectedPdfFileName;
		public string selectedPdfFileName
		{
			get { return _selectedPdfFileName; }
		}

		protected override void OnLinkClick(TextFieldBase target, string linkId, string linkText)
		{
			_selectedPdfFileName = linkId;
			
			base.OnLinkClick(target, linkId, linkText);
		}

		private IEnumerator _TEST_TriggerCancel()
		{
			yield return null; // wait one frame
			OnEscapeKeyPressed(_windowComponent);
		}

		private IEnumerator _TEST_TriggerOk()
		{
			yield return null; // wait one frame
			OnLinkClick(null, _firstPdfFileName, "");  // the only one to choose is the first
		}
	}
}
