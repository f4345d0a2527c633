/*
 * Builds and sizes a callout's background rectangle from XML attributes. Awake adds a centered
 * RectTransform. Start checks that the three XML nodes were assigned, adds a RawImageRounded only
 * when @background or @border has a value, adds an Outline only when @show_background_shadow is
 * true, and then applies the XML. Redraw later takes a scale factor and a size, and recomputes the
 * size, corner radius and shadow offset from them. The XML properties must be set before Start
 * runs.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.Callouts
{
	public class CalloutBackground : MonoBehaviour, IThemed, IXmlDriven
	{
		/// <summary>
		/// Scales the radius cap and the shadow offset; it stays 1 until Redraw sets it.
		/// </summary>
		private float _calloutContainerUnscaleFactor = 1f;
		private float _padding;
		private Vector2 _backgroundSize = new Vector2(0,0);
		/// <summary>
		/// Serves as both the shadow offset and the border stroke weight.
		/// </summary>
		private const float SHADOW_OUTLINE_SIZE = 2f;
		private XmlNode _fullThemeXml,
										_localThemeXml,
										_xml;
		private RectTransform _rectTransformComponent;
		private RawImageRounded _rawImageRoundedComponent;
		private Outline _outlineComponent;


		public XmlNode fullThemeXml { 
			protected get{ return this._fullThemeXml; } 
			set{ this._fullThemeXml = value; } 
		}
		public XmlNode localThemeXml { 
			protected get{ return this._localThemeXml; } 
			set{ this._localThemeXml = value; } 
		}
		public XmlNode xml { 
			get{ return this._xml; } 
			set{ this._xml = value; } 
		}

		private void VerifyDependencies ()
		{
			Contract.Requires(this._fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(this._localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(this._xml != null, "_xml is not null");
		}

		private void Awake ()
		{
			// The size starts at zero, so the rectangle has no extent until Redraw passes a size.
			this._rectTransformComponent = this.gameObject.AddComponent<RectTransform>();
			this._rectTransformComponent.anchorMin = new Vector2(0.5f,0.5f);
			this._rectTransformComponent.anchorMax = new Vector2(0.5f,0.5f);
			this._rectTransformComponent.pivot = new Vector2(0.5f,0.5f);
			this._rectTransformComponent.sizeDelta = this._backgroundSize;
		}

		private void Start()
		{
			VerifyDependencies();
    	// With neither attribute no image is added, and the graphics part of
    	// UpdateFromXmlProperties is skipped.
    	if (this._xml.NodeHasValue("@background") || this._xml.NodeHasValue("@border")) {
				this._rawImageRoundedComponent = this.gameObject.AddComponent<RawImageRounded>();
    	}
    	if (this._xml.GetBool("@show_background_shadow", false))
    	{
    		this._outlineComponent = this.gameObject.AddComponent<Outline>();
    	}
			this.UpdateFromXmlProperties();
		}

		public RectTransform rectTransform { get { return this._rectTransformComponent; } }

		/// <summary>
		/// Radius example: with _padding 10, factor 1.5 and a size of 200 by 40, min(15, 40 × 0.25
		/// = 10) gives 10. Corners therefore never exceed a quarter of the shorter side.
		/// </summary>
		public void Redraw (float calloutContainerUnscaleFactor, Vector2 backgroundSize)
		{
			this._calloutContainerUnscaleFactor = calloutContainerUnscaleFactor;
			this._backgroundSize = backgroundSize;
			this._rectTransformComponent.sizeDelta = this._backgroundSize;
			if (this._rawImageRoundedComponent != null)
			{
				this._rawImageRoundedComponent.radius = this._xml.GetBool("@rounded", false) ? (Mathf.Min(this._padding * this._calloutContainerUnscaleFactor, Mathf.Min(this._backgroundSize.x, this._backgroundSize.y) * 0.25f)) : 0f;
			}
			if (this._outlineComponent != null)
			{
				this._outlineComponent.effectDistance = new Vector2(SHADOW_OUTLINE_SIZE, SHADOW_OUTLINE_SIZE) * this._calloutContainerUnscaleFactor;
			}
		}

		private void UpdateFromXmlProperties ()
		{
			//size
			this._rectTransformComponent.sizeDelta = this._backgroundSize;

			//padding
			this._padding = this._xml.GetFloat("@padding") * 2;

			//rotation
			this._rectTransformComponent.localEulerAngles = new Vector3(0f, 0f, 360f - this._xml.GetFloat("@rotation", 0));
			
			//pivot
			Vector2 pivot = this._rectTransformComponent.pivot,
					position = new Vector2();
			// The pivot moves to the named edge and the position shifts outward by _padding;
			// missing or unknown values center it. For example, left with @padding 5 gives pivot x
			// 0 and x position -10.
			switch (this._xml.GetString("@halign"))
			{
				case "left":
					pivot.x = 0f;
					position.x = -this._padding;
					break;
				case "right":
					pivot.x = 1f;
					position.x = +this._padding;
					break;
				case "center":
					pivot.x = 0.5f;
					position.x = 0f;
					break;
				default:
					pivot.x = 0.5f;
					position.x = 0f;
					break;
			}
			// The same rule applies vertically: bottom gives pivot 0 and -_padding, top gives
			// pivot 1 and +_padding.
			switch (this._xml.GetString("@valign"))
			{
				case "bottom":
					pivot.y = 0f;
					position.y = -this._padding;
					break;
				case "center":
					pivot.y = 0.5f;
					position.y = 0f;
					break;
				case "top":
					pivot.y = 1f;
					position.y = +this._padding;
					break;
				default:
					pivot.y = 0.5f;
					position.y = 0f;
					break;
				}
			this._rectTransformComponent.pivot = pivot;
			this._rectTransformComponent.localPosition = position;

			//graphics
			if (this._rawImageRoundedComponent != null)
			{
				//background
				if (this._xml.NodeHasValue("@background"))
				{
					this._rawImageRoundedComponent.color = this._xml.GetColor("@background");
				}
                else
                {
                    // Without @background the fill is transparent, so only the border shows.
                    this._rawImageRoundedComponent.color = Color.clear;
                }
                
                //border
				if (this._xml.NodeHasValue("@border"))
				{
					this._rawImageRoundedComponent.strokeColor = this._xml.GetColor("@border");
					this._rawImageRoundedComponent.strokeWeight = SHADOW_OUTLINE_SIZE;
					this._rawImageRoundedComponent.strokeType = RawImageRounded.StrokeType.Center;
					// The stroke weight stays constant unless @scalable is true.
					this._rawImageRoundedComponent.constantStrokeWeight = !this._xml.GetBool("@scalable", false);
				}
				
				//rounded
				if (this._xml.GetBool("@rounded", false))
				{
					// Same formula as Redraw; the factor is still 1 here unless Redraw ran before
					// Start.
					this._rawImageRoundedComponent.radius = Mathf.Min(this._padding * this._calloutContainerUnscaleFactor, Mathf.Min(this._backgroundSize.x, this._backgroundSize.y) * 0.25f);
				}
                else{
                    this._rawImageRoundedComponent.radius = 0;
                }
			}

			if (this._outlineComponent != null)
			{
				this._outlineComponent.effectColor = "0x00000040".ToColor();//0x000000 at 1/4 alpha
				// Uses the same offset as Redraw, so both paths agree.
				this._outlineComponent.effectDistance = new Vector2(SHADOW_OUTLINE_SIZE, SHADOW_OUTLINE_SIZE) * this._calloutContainerUnscaleFactor;
			}
		}
	}
}
