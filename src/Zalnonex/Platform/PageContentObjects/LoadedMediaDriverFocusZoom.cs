/*
 * Animates a zoom over loaded media through a sequence of "focus" controls, visited in ID order
 * from 1 upward. Start sets up an edge-fade material, chooses a shader mode from the texture's
 * border pixels, and builds a synthetic safe area that later zoom targets are fitted into. Update
 * runs a state machine: Prepare fetches the next control, Delay waits and holds the previous pose,
 * Lerp interpolates scale, position and mask rectangle, then Prepare again until no control is
 * left. ShowFullMediaAndDisable and EnableAndReplay switch the machine from outside and run one
 * step at once.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using System.Xml;
using TMPro;
using Zalnonex.Platform.Extensions;
using System.IO;

namespace Zalnonex.Platform.PageContentObjects
{
	public class LoadedMediaDriverFocusZoom : LoadedMediaDriver
	{
		enum State
		{
			Disabled,
			ReEnabled,
			Prepare,
			Delay,
			Lerp,
			Finished
		}
		private State _state = State.Finished;
		
		/// <summary>
		/// A "media" node is judged only by NodeHasFocusControl and its children are not searched;
		/// any other node is searched depth-first through its children.
		/// </summary>
		public static bool HasFocusControl( XmlNode xml )
		{
			if ( xml != null )
			{
				if ( xml.LocalName == "media" )
				{
					if ( xml.NodeHasFocusControl() ) return true;
				}
				else
				{
					foreach ( XmlNode childNode in xml.ChildNodes )
					{
						if ( HasFocusControl( childNode ) ) return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// A zoom_safe_area control wins outright; otherwise width and height are maxima taken
		/// separately, so they may come from two different focus controls. Null input or no
		/// matching control gives (0, 0).
		/// </summary>
		public static Vector2 GetSize( XmlNode xml )
		{
			Vector2 result = new Vector2( 0, 0 );
			
			if ( xml != null )
			{
				foreach ( XmlNode n in xml.SelectNodes( "control" ) )
				{
					if ( n.GetString( "@type" ) == "zoom_safe_area" )
					{
						result.x = n.GetFloat( "@width" );
						result.y = n.GetFloat( "@height" );
						return result;
					}
				}
				
				foreach ( XmlNode n in xml.SelectNodes( "control" ) )
				{
					if ( n.GetString( "@type" ) == "focus" )
					{
						result.x = Mathf.Max( result.x, n.GetFloat( "@width" ) );
						result.y = Mathf.Max( result.y, n.GetFloat( "@height" ) );
					}
				}
			}
			
			return result;
		}
		
		private float	_zoomDelayTime;
		private float	_currentTime;
		private float	_totalTime;
		
		private Vector3 _startZoomScale;
		private Vector3 _endZoomScale;
		
		private Vector2	_startZoomPosition;
		private Vector2	_endZoomPosition;
		
		private Rect	_startRectMask;
		private Rect	_endRectMask;
		private Rect	_unionRectMask;
		
		/// <summary>
		/// Zero means no control has been visited yet, so the next Prepare looks up ID 1.
		/// </summary>
		private int		_currentIdNumber;
		
		/// <summary>
		/// Built once in Start and used by SetZoomInValues as the box each focus area is scaled and
		/// centred into.
		/// </summary>
		private XmlNode _zoomSafeArea;
		
		private bool	_disabled;
		
		protected override void Start()
		{
			// The mask starts at focus control 1; GetRect gives an all-zero rectangle if that
			// control is absent.
			void SetMaterial()
			{
				mainLoadedMediaComponent.material = MaterialExtensions.MakeEdgeFade();
				
				Rect rectMask = GetRect( 1 );
				mainLoadedMediaComponent.material.SetFloat( "_rectMaskX", rectMask.x );
				mainLoadedMediaComponent.material.SetFloat( "_rectMaskY", rectMask.y );
				mainLoadedMediaComponent.material.SetFloat( "_rectMaskWidth", rectMask.width );
				mainLoadedMediaComponent.material.SetFloat( "_rectMaskHeight", rectMask.height );
			}
			
			// Builds the smallest box with maxSize's aspect ratio that covers the texture, centred
			// on it. Example: texture 100x50 and maxSize 400x400 give size 200x100, halved maxSize
			// 200x200, scale max(1, 0.5) = 1, box 100x100 at x = 0, y = (50 - 100) / 2 = -25.
			void MakeZoomSafeArea()
			{
				Vector2 size = mainLoadedMediaComponent.textureSize * 2.0f;
				Vector2 maxSize = mainLoadedMediaComponent.maxSize / 2.0f;
				float maxSizeScale = Mathf.Max( size.x/maxSize.x, size.y/maxSize.y );
				float newWidth = maxSize.x *maxSizeScale/2;
				float newHeight = maxSize.y * maxSizeScale/2;
				float newX = (size.x/2 - newWidth)/2;
				float newY = ( size.y/2 - newHeight)/2;
				
				_zoomSafeArea = XmlNodeExtensions.Create( "<control type=\"zoom_safe_area\" " + "x=\"" + newX + "\" " + "y=\"" + newY + "\" " + "width=\"" + newWidth + "\" " + "height=\"" + newHeight + "\"></control>", false );
			}
			
			base.Start();
			
			mainLoadedMediaComponent.aspectRatioFitterForLoadedMediaComponent.maintainPosition = true;
			
			SetMaterial();
			SetShaderMode();
			MakeZoomSafeArea();
			
			_state = State.Prepare;
		}
		
		/// <summary>
		/// Handlers that change state call Update again, so a chain such as Prepare, Delay, Lerp
		/// can run within one frame.
		/// </summary>
		private void Update()
		{
			void DoDisabled()
			{
				// Setting enabled to false stops Unity calling Update; the public methods still
				// call it directly, which is how EnableAndReplay restarts the animation.
				if ( !_disabled )
				{
					enabled = false;
					_disabled = true;
					
					mainLoadedMediaComponent.gameObject.AddOrGetComponent<RawImage>().color = "0xFF990040".ToColor();
					
					float width = mainLoadedMediaComponent.textureSize.x;
					float height = mainLoadedMediaComponent.textureSize.y;
					
					// A control with ID 1 covering the whole texture, so the snap shows the full
					// media.
					XmlNode mediaControl = XmlNodeExtensions.Create( "<control ID=\"1\" " + "x=\"" + 0 + "\" " + "y=\"" + 0 + "\" " + "width=\"" + width + "\" " + "height=\"" + height + "\"></control>", false );
					
					SetZoomInValues( mediaControl );
					
					container.transform.localScale = _endZoomScale;
					(container.transform as RectTransform).anchoredPosition = _endZoomPosition;
					
					mainLoadedMediaComponent.material.SetFloat( "_mode", 0 );
				}
			}
			
			// Restarts from ID 1; it acts only after DoDisabled has run, otherwise nothing
			// changes.
			void ReEnabling()
			{
				if ( _disabled )
				{
					enabled = true;
					_disabled = false;
					
					mainLoadedMediaComponent.gameObject.AddOrGetComponent<RawImage>().color = "0xFFFFFF".ToColor();

					SetShaderMode();
					
					_currentIdNumber = 0;
					
					_state = State.Prepare;
					Update();
				}
			}
			
			void DoPrepare()
			{
				XmlNode control = GetControl( _currentIdNumber + 1 );
				
				if ( control != null )
				{
					_currentIdNumber++;
					
					_currentTime = 0.0f;
					
					_zoomDelayTime	= control.GetFloat( "@zoom_delay_time", 0.0f );
					// The first control jumps instantly unless zoom_time is given, and later
					// controls default to one second.
					_totalTime		= control.GetFloat( "@zoom_time", ( _currentIdNumber == 1 ? 0.0f : 1.0f ) );
					
					SetZoomInValues( control );
				
					_state = State.Delay;
					Update();
				}
				else
				{
					_state = State.Finished;
					Update();
				}
			}
			
			void DoDelay()
			{
				// While waiting, the previous control's pose is reapplied each frame so layout
				// changes keep it placed; for ID 1 there is no control 0, so nothing moves.
				if ( _zoomDelayTime > 0 )
				{
					_zoomDelayTime -= Time.deltaTime;
					UpdateZoomInPosition( _currentIdNumber - 1 );
				}
				else
				{
					// State is still Delay here, so the container snaps to the new target;
					// SetZoomInValues captured the start pose before that snap, so Lerp still
					// animates from the earlier pose.
					UpdateZoomInPosition( _currentIdNumber );
					_state = State.Lerp;
					Update();
				}
			}
			
			void DoLerp()
			{
				_currentTime += Time.deltaTime;
				if ( _currentTime > _totalTime ) _currentTime = _totalTime;
				
				// A zero or negative duration finishes in one step and avoids dividing by zero.
				float lerpValue = ( _totalTime <= 0.0f ? 1.0f : _currentTime / _totalTime );

				container.transform.localScale = Vector3.Lerp( _startZoomScale, _endZoomScale, lerpValue );
				(container.transform as RectTransform).anchoredPosition = Vector2.Lerp( _startZoomPosition, _endZoomPosition, lerpValue );
				
				// The mask widens from the start rectangle to the union of both rectangles over
				// the first half, then narrows to the end rectangle, so neither focus area is
				// clipped mid-move.
				if ( lerpValue < 0.5f )
				{
					lerpValue *= 2.0f;
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskX", Mathf.Lerp( _startRectMask.x, _unionRectMask.x, lerpValue ) );
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskY", Mathf.Lerp( _startRectMask.y, _unionRectMask.y, lerpValue ) );
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskWidth", Mathf.Lerp( _startRectMask.width, _unionRectMask.width,lerpValue ) );
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskHeight", Mathf.Lerp( _startRectMask.height, _unionRectMask.height, lerpValue ) );
				}
				else
				{
					lerpValue = ( lerpValue - 0.5f ) * 2.0f;
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskX", Mathf.Lerp( _unionRectMask.x, _endRectMask.x, lerpValue ) );
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskY", Mathf.Lerp( _unionRectMask.y, _endRectMask.y, lerpValue ) );
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskWidth", Mathf.Lerp( _unionRectMask.width, _endRectMask.width,lerpValue ) );
					mainLoadedMediaComponent.material.SetFloat( "_rectMaskHeight", Mathf.Lerp( _unionRectMask.height, _endRectMask.height, lerpValue ) );
				}
				
				UpdateMaterialScreenProperties();
				
				// Clamping above makes this exact comparison reach true on the last frame.
				if ( _currentTime == _totalTime )
				{
					_state = State.Prepare;
					Update();
				}
			}
			
			// Once finished, the final pose is reapplied only after a size change of the
			// RectTransform.
			void DoFinished()
			{
				if ( _rectTransformDimensionsChanged )
				{
					_rectTransformDimensionsChanged = false;
					
					UpdateZoomInPosition( _currentIdNumber );
				}
			}
			
			void UpdateZoomInPosition( int id )
			{
				XmlNode control = GetControl( id );
				
				if ( control != null )
				{
					SetZoomInValues( control );
					
					// During Lerp the transform is driven by DoLerp, so only the targets are
					// refreshed.
					if ( _state != State.Lerp )
					{
						container.transform.localScale = _endZoomScale;
						(container.transform as RectTransform).anchoredPosition = _endZoomPosition;
						
						UpdateMaterialScreenProperties();
					}
				}
			}
			
			// Control coordinates are in texture-size units; they are scaled by containerSize /
			// textureSize into container units before fitting.
			void SetZoomInValues( XmlNode control )
			{
				Vector2 displayTextureSize							= mainLoadedMediaComponent.textureSize * 2.0f;
				Vector2 center										= new Vector2( displayTextureSize.x / 2, displayTextureSize.y / 2 );
				Vector2 containerSize 								= new Vector2( ( container.transform as RectTransform ).rect.width, ( container.transform as RectTransform ).rect.height );
				Vector2 displaySizeAsApplicationCoordinatesSystem	= new Vector2( containerSize.x / center.x, containerSize.y / center.y );

				Rect zoomSafeArea					= new Rect();
				zoomSafeArea.size					= new Vector2( _zoomSafeArea.GetFloat( "@width" ) * displaySizeAsApplicationCoordinatesSystem.x, _zoomSafeArea.GetFloat( "@height" ) * displaySizeAsApplicationCoordinatesSystem.y );
				zoomSafeArea.center					= new Vector2( ( _zoomSafeArea.GetFloat( "@x" ) + _zoomSafeArea.GetFloat( "@width" ) * 0.5f ) * displaySizeAsApplicationCoordinatesSystem.x, ( _zoomSafeArea.GetFloat( "@y" ) + _zoomSafeArea.GetFloat( "@height" )  * 0.5f ) * displaySizeAsApplicationCoordinatesSystem.y );

				Rect focusArea						= new Rect( control.GetFloat( "@x" ) * displaySizeAsApplicationCoordinatesSystem.x, control.GetFloat( "@y" ) * displaySizeAsApplicationCoordinatesSystem.y, control.GetFloat( "@width" ) * displaySizeAsApplicationCoordinatesSystem.x, control.GetFloat( "@height" ) * displaySizeAsApplicationCoordinatesSystem.y );
				
				// Fits the focus area inside the safe area; 0/0 gives NaN, reset to 1, and the
				// result never zooms out below 1 unless zoom_scale overrides it.
				float scaleFactor									= Mathf.Min( zoomSafeArea.width / focusArea.size.x, zoomSafeArea.height / focusArea.size.y );

				if ( float.IsNaN( scaleFactor ) ) scaleFactor = 1.0f;
				scaleFactor											= Mathf.Max( 1.0f, scaleFactor );
				
				if ( control.NodeHasValue( "@zoom_scale" ) ) scaleFactor = control.GetFloat( "@zoom_scale" );
				
				Vector2 newVector									= new Vector2( 0.0f, 0.0f );
				
				// Moves the focus centre onto the safe-area centre, with y negated for the upward
				// anchored axis. Example: container 200x100, focus centre (150, 50), safe centre
				// (100, 50), scale 2: x = -50, -100, 0, then -100; y = 0, 0, -50, then 0.
				newVector.x											-= focusArea.center.x - containerSize.x * 0.5f;
				newVector.y											+= focusArea.center.y - containerSize.y * 0.5f;
				
				newVector.x											*= scaleFactor;
				newVector.y											*= scaleFactor;

				newVector.x											+= zoomSafeArea.center.x;
				newVector.y											-= zoomSafeArea.center.y;
				
				newVector.x											-= containerSize.x * 0.5f;
				newVector.y											+= containerSize.y * 0.5f;
				
				_startZoomScale	= container.transform.localScale;
				_endZoomScale	= new Vector3( scaleFactor, scaleFactor, 1.0f );
				
				_startZoomPosition	= (container.transform as RectTransform).anchoredPosition;
				_endZoomPosition	= newVector;
				
				// The mask runs from the previous control's rectangle to this one's; ID 1 has no
				// predecessor, so both ends are the same.
				int id = control.GetInt( "@ID" );
				if ( id == 1 )
				{
					_startRectMask = GetRect( id );
					_endRectMask = GetRect( id );
				}
				else
				{
					_startRectMask = GetRect( id - 1 );
					_endRectMask = GetRect( id );	
				}
				
				_unionRectMask = _startRectMask.Union( _endRectMask );
			}
			
			// Passes the container's distance from each screen edge, plus the screen size, to the
			// material.
			void UpdateMaterialScreenProperties()
			{
				if ( mainLoadedMediaComponent.material != null )
				{
					Rect screenRectangle = container.GetComponent<RectTransform>().GetScreenRect( Camera.main );
				
					Vector2 screenBottomLeft = new Vector2( screenRectangle.xMin, screenRectangle.yMin );
					Vector2 screenTopRight = new Vector2( screenRectangle.xMax, screenRectangle.yMax );
				
					mainLoadedMediaComponent.material.SetFloat( "_leftEdgeDistanceFromScreen", screenBottomLeft.x );
					mainLoadedMediaComponent.material.SetFloat( "_rightEdgeDistanceFromScreen", Screen.width - screenTopRight.x );
					mainLoadedMediaComponent.material.SetFloat( "_bottomEdgeDistanceFromScreen", screenBottomLeft.y );
					mainLoadedMediaComponent.material.SetFloat( "_topEdgeDistanceFromScreen", Screen.height - screenTopRight.y );
					mainLoadedMediaComponent.material.SetFloat( "_screenWidth", Screen.width );
					mainLoadedMediaComponent.material.SetFloat( "_screenHeight", Screen.height );
				}
			}
			
			switch ( _state )
			{
				default:
					break;
				
				case State.Disabled: DoDisabled(); break;
				case State.ReEnabled: ReEnabling(); break;
				
				case State.Prepare: DoPrepare(); break;
				case State.Delay: DoDelay(); break;
				case State.Lerp: DoLerp(); break;
				case State.Finished: DoFinished(); break;
			}
		}
		
		/// <summary>
		/// Set by Unity when the RectTransform size changes and cleared by DoFinished.
		/// </summary>
		private bool				_rectTransformDimensionsChanged;
		private void OnRectTransformDimensionsChange()
		{
			_rectTransformDimensionsChanged = true;
		}
		
		/// <summary>
		/// Mode 0 is chosen only when every border pixel is white or fully transparent; any other
		/// Texture2D border, or a texture that is not a Texture2D, gives mode 12.
		/// </summary>
		private void SetShaderMode()
		{
			
			bool IsWhiteOrTransparent( Color color )
			{
				// && binds tighter than ||, so this accepts pure white at any alpha, or any colour
				// at zero alpha.
				return color.r == 1.0f && color.g == 1.0f && color.b == 1.0f || color.a == 0.0f;
			}
			
			bool horizontalsMatch = true;
			
			if ( mainLoadedMediaComponent.texture is Texture2D )
			{
				Texture2D textureAsTexture2D = mainLoadedMediaComponent.texture as Texture2D;
				
				for ( int horizontal = 0; horizontal < textureAsTexture2D.width; ++horizontal )
				{
					if ( !IsWhiteOrTransparent( textureAsTexture2D.GetPixel(horizontal, 0) ) )
					{
						horizontalsMatch = false;
						break;
					}
					
					if ( !IsWhiteOrTransparent( textureAsTexture2D.GetPixel( horizontal, textureAsTexture2D.height - 1 ) ) )
					{
						horizontalsMatch = false;
						break;
					}
				}
				
				// Runs even after the first loop breaks; it can only set the flag to false, so the
				// outcome is unchanged.
				for ( int vertical = 0; vertical < textureAsTexture2D.height; ++vertical )
				{
					if ( !IsWhiteOrTransparent( textureAsTexture2D.GetPixel( 0, vertical) ) )
					{
						horizontalsMatch = false;
						break;
					}
					
					if ( !IsWhiteOrTransparent( textureAsTexture2D.GetPixel( textureAsTexture2D.width - 1, vertical ) ) )
					{
						horizontalsMatch = false;
						break;
					}
				}
			}
			else
			{
				horizontalsMatch = false;
			}
			
			if ( horizontalsMatch )
			{
				mainLoadedMediaComponent.material.SetInt( "_mode", 0 );
			}
			else
			{
				mainLoadedMediaComponent.material.SetInt( "_mode", 12 );
			}
		}
		
		private Rect GetRect( int id )
		{
			Rect returnValue = new Rect();
			XmlNode control = GetControl( id );
			
			if ( control != null )
			{
				returnValue.x = control.GetFloat( "@x" );
				returnValue.y = control.GetFloat( "@y" );
				returnValue.width = control.GetFloat( "@width" );
				returnValue.height = control.GetFloat( "@height" );
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// Linear search over direct "control" children; the first focus control with the ID wins,
		/// and null means none.
		/// </summary>
		private XmlNode GetControl( int id )
		{
			foreach ( XmlNode control in xml.SelectNodes( "control" ) )
			{
				if ( control.GetString( "@type" ) == "focus" )
				{
					if ( control.GetInt( "@ID" ) == id )
					{
						return control;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Runs Update at once, so the snap to the full media happens in this call.
		/// </summary>
		public void ShowFullMediaAndDisable()
		{
			_state = State.Disabled;
			Update();
		}
		
		/// <summary>
		/// Runs Update at once, so the restart to ID 1 begins in this call.
		/// </summary>
		public void EnableAndReplay()
		{
			_state = State.ReEnabled;
			Update();
		}
	}
}
