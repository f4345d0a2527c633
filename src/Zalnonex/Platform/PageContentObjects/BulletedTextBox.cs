/*
 * Turns each "bullet" child node of its XML into a Bullet in a vertical layout, numbering them
 * when the list is ordered and otherwise using the theme's marker. A PageContentObjectDisplayer
 * collects the bullets, and its events are relayed: all ready dispatches this box's readiness, and
 * all displayed dispatches its completion. Displaying starts only after this box's own fade-in.
 * The box clears its own transition flag and passes the original setting down to every bullet.
 */
using System;
using System.Xml;
using System.Text;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex;
using static Zalnonex.Platform.Sound;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.Extensions;
using UnityEngine.Assertions;

namespace Zalnonex.Platform.PageContentObjects
{
	public class BulletedTextBox : PageContentObject
	{
		//
		// Constructors
		//

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			// The inherited setting is saved for the bullets, and the box's own flag is cleared
			// before base.Start runs.
			bool useTransitionFromParent = useTransition;
			useTransition = false;
			
			base.Start();

			// create the container that fits the vertical layout
			VerticalLayoutGroup verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroupComponent.childForceExpandWidth = false;
			// No forced expansion, so each bullet keeps its own preferred height.
			verticalLayoutGroupComponent.childForceExpandHeight = false;

			_pageContentObjectDisplayer = new PageContentObjectDisplayer();
			// Handlers are attached before any bullet is added, so no readiness event is missed.
			_pageContentObjectDisplayer.OnAllItemsReadyToDisplay += new Action<PageContentObjectDisplayer>(OnAllItemsReadyToDisplay);
			_pageContentObjectDisplayer.OnAllItemsDisplayed += new Action<PageContentObjectDisplayer>(OnAllItemsDisplayed);
			
			// Numbering starts at 1 unless start_numbering is given, e.g. 3 gives "3.", "4.",
			// "5.".
			int startNumbering = xml.GetInt("@start_numbering", 1);
			foreach(XmlNode bulletNode in xml.SelectNodes("bullet"))
			{
				GameObject bulletPageContentObjectGameObject = new GameObject();
				Bullet bulletPageContentObjectComponent = bulletPageContentObjectGameObject.AddComponent<Bullet>();
				_pageContentObjectDisplayer.Add(bulletPageContentObjectComponent);
				
				// Theme and XML must be assigned here because Unity runs the Bullet's Start later,
				// and that Start depends on them.
				bulletPageContentObjectComponent.fullThemeXml = fullThemeXml;
				bulletPageContentObjectComponent.localThemeXml = localThemeXml;
				bulletPageContentObjectComponent.xml = bulletNode;
				
				// Ordered lists use the running number plus a period, and unordered lists use the
				// theme's bullet_character for every row.
				if(xml.GetBool("@ordered_list", false))
				{
					bulletPageContentObjectComponent.bulletCharacter = startNumbering.ToString() + ".";
				}
				else
				{
					bulletPageContentObjectComponent.bulletCharacter = localThemeXml.GetString("bullet_character");
				}
				
				bulletPageContentObjectComponent.startVisible = startVisible;
				// Each bullet gets the transition the box itself gave up.
				bulletPageContentObjectComponent.useTransition = useTransitionFromParent;

				// component added to game object
				bulletPageContentObjectGameObject.transform.SetParent(gameObject.transform, false);

				// The counter advances for unordered lists too, where its value is ignored.
				startNumbering++;
			}
			
			// Called after the loop, so an empty list still reaches this call.
			_pageContentObjectDisplayer.FinishedAdding();
		}
		
		protected override void FadeInComplete()
		{
			// Bullet display begins only after the container has faded in.
			_pageContentObjectDisplayer.BeginDisplay();
		}
		
		private void OnAllItemsReadyToDisplay(PageContentObjectDisplayer target)
		{
			DispatchReadyToDisplay();
		}
		
		private void OnAllItemsDisplayed(PageContentObjectDisplayer target)
		{
			DispatchDisplayComplete();
		}
		
		public float widthOnOneLine
		{
			get
			{
				float result = 0;
				// The widest bullet wins, and the result is 0 when there are no Bullet children.
				foreach(Bullet bullet in transform.transform.GetComponentsInChildren<Bullet>())
				{
					result = Mathf.Max(result, bullet.widthOnOneLine);
				}
				
				return result;
			}
		}
		
		private PageContentObjectDisplayer _pageContentObjectDisplayer = null;
	}
}
