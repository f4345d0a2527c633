/*
 * Turns an answer item into a draggable widget for a drag-and-drop question. Awake adds Draggable
 * and Hoverable components; their callbacks set the _dragging and _hovered flags, move the rect
 * with the pointer and call SetImageVisibility and SetZoneVisibility again, so one state image is
 * switched on at a time. The item's XML gives images for each drop location, held in four lists
 * keyed by drop target id, and the layout methods size the item to the largest of them. Movement
 * goes through a GlideController that Start creates. Drop targets attach the item through
 * AddDragger and RemoveDragger and the currentDropTarget property, while CheckAnswers, ShowAnswer
 * and ShowMyAnswer drive remediation with check or X marks, caption bubbles and accessibility
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Tweening;
using System.Xml;
using System;


namespace Zalnonex.Platform.PageContentObjects
{
  /// <summary>
  /// to account for variable sized dragger devices, they are the size of the longest answer option
  /// (there's code for this below)
  /// Event triggers for the Answer drag and drop widget
  /// </summary>
  public class DragAndDropItemDragger : DragAndDropItem
  {
    /// <summary>
    /// Distance in world units below which IsInSnappingDistance reports that the item is near
    /// enough to a drop target to snap to it.
    /// </summary>
    public const float SNAPPING_THRESHOLD = 39;
    /// <summary>
    /// A much tighter distance, used by IsSnapped to decide that the item already sits on the
    /// target's snap point.
    /// </summary>
    private const float SNAPPED_THRESHOLD = 0.1f;




    List<KeyValuePair<int, GameObject>> _perDropTargetImageState1;
    List<KeyValuePair<int, GameObject>> _perDropTargetImageState2;
    List<KeyValuePair<int, GameObject>> _perDropTargetImageState3;
    List<KeyValuePair<int, GameObject>> _perDropTargetImageState4;

    private GameObject _checkMark;
    private GameObject _xMark;
    private DragAndDropItemDropTarget _currentDropTarget;
    /// <summary>
    /// Captured only while still null, on the first ShowAnswer, so that ShowMyAnswer can put the
    /// item back where the user placed it.
    /// </summary>
    private DragAndDropItemDropTarget _myAnswer;  // This is used to save the user's try away
    private Boolean _hovered;
    private Boolean _dragging;
    private Boolean _inRemediation;
    /// <summary>
    /// Hold the last values assigned through x and y; they are not read back from the transform,
    /// which the glide moves over time.
    /// </summary>
    private float _x;
    private float _y;
    private GlideController _glideController;

    /// <summary>
    /// Private backing delegates, so that OnDestroy and DisableInteractivity can drop every
    /// subscriber at once by assigning null.
    /// </summary>
    event Action<DragAndDropItemDragger> _onBeginDrag;
    event Action<DragAndDropItemDragger> _onDrag;
    event Action<DragAndDropItemDragger> _onEndDrag;

    public event Action<DragAndDropItemDragger> OnBeginDrag
    {
      add
      {
        _onBeginDrag += value;
      }
      remove
      {
        _onBeginDrag -= value;
      }

    }

    public event Action<DragAndDropItemDragger> OnDrag
    {
      add
      {
        _onDrag += value;
      }
      remove
      {
        _onDrag -= value;
      }
    }

    public event Action<DragAndDropItemDragger> OnEndDrag
    {
      add
      {
        _onEndDrag += value;
      }
      remove
      {
        _onEndDrag -= value;
      }
    }

    public override void CalculateLayoutInputHorizontal()
    {
      base.CalculateLayoutInputHorizontal();

      // make sure our width is the longest of any layout state.
      // this helps ensure that two elements of different state do not overlap when
      // positioned by Poa's. we also need this information for when we grow the caption window
      if (xml == null || !xml.NodeHasValue("@width"))
      {
        if (captionTextFieldBaseComponent == null)

        {
          if (_perDropTargetImageState1 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState1)
            {
              // Uses the image's maximum size rather than its current size, and expects every
              // loaded media object to carry ISizeLimited and ILayoutElement components.
              preferredWidth = Mathf.Max(preferredWidth, kvp.Value.GetComponent<ISizeLimited>().maxSize.x);
              minWidth = Mathf.Max(minWidth, kvp.Value.GetComponent<ILayoutElement>().minWidth);
            }
          }

          if (_perDropTargetImageState2 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState2)
            {
              preferredWidth = Mathf.Max(preferredWidth, kvp.Value.GetComponent<ISizeLimited>().maxSize.x);
              minWidth = Mathf.Max(minWidth, kvp.Value.GetComponent<ILayoutElement>().minWidth);
            }
          }

          if (_perDropTargetImageState3 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState3)
            {
              preferredWidth = Mathf.Max(preferredWidth, kvp.Value.GetComponent<ISizeLimited>().maxSize.x);
              minWidth = Mathf.Max(minWidth, kvp.Value.GetComponent<ILayoutElement>().minWidth);
            }
          }

          if (_perDropTargetImageState4 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState4)
            {
              preferredWidth = Mathf.Max(preferredWidth, kvp.Value.GetComponent<ISizeLimited>().maxSize.x);
              minWidth = Mathf.Max(minWidth, kvp.Value.GetComponent<ILayoutElement>().minWidth);
            }
          }
        }
      }
    }
    // Calculates the height of the drop and dragger boxes
    public override void CalculateLayoutInputVertical()
    {
      // Mirrors CalculateLayoutInputHorizontal for height, with the same @height and caption
      // guards, taking maxSize.y and minHeight.
      base.CalculateLayoutInputVertical();

      // make sure our heigth is the tallest of any layout state.
      // this helps ensure that two elements of different state do not overlap when
      // positioned by Poa's. we also need this information for when we grow the caption window
      if (xml == null || !xml.NodeHasValue("@height"))
      {
        if (captionTextFieldBaseComponent == null)

        {
          if (_perDropTargetImageState1 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState1)
            {
              preferredHeight = Mathf.Max(preferredHeight, kvp.Value.GetComponent<ISizeLimited>().maxSize.y);
              minHeight = Mathf.Max(minHeight, kvp.Value.GetComponent<ILayoutElement>().minHeight);
            }
          }

          if (_perDropTargetImageState2 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState2)
            {
              preferredHeight = Mathf.Max(preferredHeight, kvp.Value.GetComponent<ISizeLimited>().maxSize.y);
              minHeight = Mathf.Max(minHeight, kvp.Value.GetComponent<ILayoutElement>().minHeight);
            }
          }

          if (_perDropTargetImageState3 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState3)
            {
              preferredHeight = Mathf.Max(preferredHeight, kvp.Value.GetComponent<ISizeLimited>().maxSize.y);
              minHeight = Mathf.Max(minHeight, kvp.Value.GetComponent<ILayoutElement>().minHeight);
            }
          }

          if (_perDropTargetImageState4 != null)
          {
            foreach (KeyValuePair<int, GameObject> kvp in _perDropTargetImageState4)
            {
              preferredHeight = Mathf.Max(preferredHeight, kvp.Value.GetComponent<ISizeLimited>().maxSize.y);
              minHeight = Mathf.Max(minHeight, kvp.Value.GetComponent<ILayoutElement>().minHeight);
            }
          }
        }
      }
    }

    protected override void Awake()
    {
      base.Awake();

      // The anchors and pivot are centred, so localPosition refers to the item's centre; Snap and
      // the glide destinations depend on this.
      rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
      rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
      rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

      // DisableInteractivity later finds this cursor and the Draggable through GetComponent and
      // disables them.
      gameObject.AddComponent<FingerCursor>();

      Draggable draggable = gameObject.AddComponent<Draggable>();
      draggable.OnDraggableBeginDrag += OnDraggableBeginDrag;
      draggable.OnDraggableDrag += OnDraggableDrag;
      draggable.OnDraggableEndDrag += OnDraggableEndDrag;

      Hoverable hoverable = gameObject.AddComponent<Hoverable>();
      hoverable.OnHoverableEnter += OnHoverableEnter;
      hoverable.OnHoverableExit += OnHoverableExit;

      // The layout methods guard these lists against null, so that they also work if called before
      // this point.
      _perDropTargetImageState1 = new List<KeyValuePair<int, GameObject>>();
      _perDropTargetImageState2 = new List<KeyValuePair<int, GameObject>>();
      _perDropTargetImageState3 = new List<KeyValuePair<int, GameObject>>();
      _perDropTargetImageState4 = new List<KeyValuePair<int, GameObject>>();

      _currentDropTarget = null;
      _hovered = false;
      _dragging = false;
      _inRemediation = false;
    }

    protected override void Start()
    {
      base.Start();

      // The glide is created in Start, not Awake. The drag callbacks, Snap and the x/y setters all
      // touch _glideController, so they rely on Start having run.
      _glideController = gameObject.AddComponent<GlideController>();
      _glideController.speed = 6400;

      // This is the pool slot that ReturnToInitialPosition glides back to.
      initialPosition = rectTransformComponent.localPosition;

      // The accessible object has to exist before SetAccessibleValue, because that method only
      // updates it.
      gameObject.AddAccessible(IAccessible.ObjectType.DragAndDropDragger, xml, null, xml.GetString("caption/text"), null);
      gameObject.AddInteractableStatusIgnorer();

      SetAccessibleValue();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Drops subscribers so that the destroyed item no longer holds references to them.
      _onBeginDrag = null;
      _onDrag = null;
      _onEndDrag = null;
    }

    /// <summary>
    /// Loads media in this order: per-location images first, then the default images, then the
    /// cover, then the remediation marks.
    /// </summary>
    protected override void LoadMedia()
    {
      // Loads the per drop target images
      LoadPerDropTargetMedia();
      // Loads any default image
      LoadMedia(false);

      AddCover();
      LoadCheckAndXMark();
    }

    private void LoadPerDropTargetMedia()
    {
      foreach (XmlNode node in xml.SelectNodes("dropLocations/dropLocation"))
      {
        GameObject localDefault;

        if (node.SelectSingleNode("defaultImage/media").IsDisplayableMedia() && node.NodeHasValue("@dropTargetId"))
        {
          localDefault = LoadMedia(node.SelectSingleNode("defaultImage/media"));
          localDefault.transform.SetParent(gameObject.transform, false);
          _perDropTargetImageState1.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), localDefault));
        }
        else
        {
          // Reset to null so that the later states of this location don't fall back to another
          // location's default image.
          localDefault = null;
        }

        if (node.SelectSingleNode("hoveredImage/media").IsDisplayableMedia() && node.NodeHasValue("@dropTargetId"))
        {
          GameObject g = LoadMedia(node.SelectSingleNode("hoveredImage/media"));
          g.transform.SetParent(gameObject.transform, false);
          _perDropTargetImageState2.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), g));
        }
        else if (localDefault != null)
        {
          _perDropTargetImageState2.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), localDefault));
        }

        if (node.SelectSingleNode("draggingImage/media").IsDisplayableMedia() && node.NodeHasValue("@dropTargetId"))
        {
          GameObject g = LoadMedia(node.SelectSingleNode("draggingImage/media"));
          g.transform.SetParent(gameObject.transform, false);
          _perDropTargetImageState3.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), g));
        }
        else if (localDefault != null)
        {
          _perDropTargetImageState3.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), localDefault));
        }

        if (node.SelectSingleNode("droppedImage/media").IsDisplayableMedia() && node.NodeHasValue("@dropTargetId"))
        {
          GameObject g = LoadMedia(node.SelectSingleNode("droppedImage/media"));
          g.transform.SetParent(gameObject.transform, false);
          _perDropTargetImageState4.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), g));
        }
        else if (localDefault != null)
        {
          _perDropTargetImageState4.Add(new KeyValuePair<int, GameObject>(node.GetInt("@dropTargetId"), localDefault));
        }
      }
    }

    private void LoadCheckAndXMark()
    {
      // Wraps the theme's file name in a media node. Setting ignoreLayout lets the mark overlay
      // the item without changing how the layout group sizes it.
      _checkMark = LoadCheckXMarkMedia(("<media><file>" + localThemeXml.GetString("remediation/correct/image") + "</file></media>").Create());
      _checkMark.transform.SetParent(gameObject.transform, false);
      _checkMark.transform.SetParent(gameObject.transform, false);
      _checkMark.AddComponent<LayoutElement>().ignoreLayout = true;
      SetMarkAlignment(_checkMark);

      // Loads the incorrect remediation image
      _xMark = LoadCheckXMarkMedia(("<media><file>" + localThemeXml.GetString("remediation/incorrect/image") + "</file></media>").Create());
      _xMark.transform.SetParent(gameObject.transform, false);
      _xMark.transform.SetParent(gameObject.transform, false);
      _xMark.AddComponent<LayoutElement>().ignoreLayout = true;
      SetMarkAlignment(_xMark);
    }



    /// <summary>
    /// Each call increments the media counter, and OnMediaCheckXMarkReadyToDisplay decrements it
    /// once the mark is ready. Marks start hidden and without transitions; checkMarkVisible and
    /// xMarkVisible toggle them later.
    /// </summary>
    private GameObject LoadCheckXMarkMedia(XmlNode xml)
    {
      IncrementMediaToLoadCounter();


      GameObject go = new GameObject();
      LoadedMedia loadedMedia = go.AddComponent<LoadedMedia>();

      loadedMedia.fullThemeXml = fullThemeXml;
      loadedMedia.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
      loadedMedia.xml = xml;
      loadedMedia.graphicsPath = Location.themeGraphicsPath;
      loadedMedia.xmlsPath = Location.xmlsPath;
      loadedMedia.OnReadyToDisplay += OnMediaCheckXMarkReadyToDisplay;
      loadedMedia.startVisible = true;
      loadedMedia.useTransition = false;
      loadedMedia.visible = false;

      return go;
    }

    private void SetMarkAlignment(GameObject mark)
    {
      // Applies alignment to remediation images
      String position = xml.GetString("@markPosition");

      Vector2 anchor1 = new Vector2();
      Vector2 anchor2 = new Vector2();
      Vector2 pivot = new Vector2();

      if (position.Contains("left"))
      {
        anchor1.x = 0;
        anchor2.x = 0;
        pivot.x = 0.5f;
      }
      else if (position.Contains("right"))
      {
        anchor1.x = 1;
        anchor2.x = 1;
        pivot.x = 0.5f;
      }
      else
      {
        anchor1.x = 0.5f;
        anchor2.x = 0.5f;
        pivot.x = 0.5f;
      }

      if (position.Contains("bottom"))
      {
        anchor1.y = 0;
        anchor2.y = 0;
        pivot.y = 0.5f;
      }
      else if (position.Contains("top"))
      {
        anchor1.y = 1;
        anchor2.y = 1;
        pivot.y = 0.5f;
      }
      else
      {
        anchor1.y = 0.5f;
        anchor2.y = 0.5f;
        pivot.y = 0.5f;
      }


      mark.gameObject.GetComponent<RectTransform>().anchorMin = anchor1;
      mark.gameObject.GetComponent<RectTransform>().anchorMax = anchor2;
      mark.gameObject.GetComponent<RectTransform>().pivot = pivot;
      mark.gameObject.GetComponent<RectTransform>().localScale = new Vector2(1 / (scale * 2), 1 / (scale * 2));
    }

    private void OnMediaCheckXMarkReadyToDisplay(PageContentObject target)
    {
      // Unsubscribes first so that each mark is displayed and counted only once.
      target.OnReadyToDisplay -= OnMediaCheckXMarkReadyToDisplay;

      target.Display();

      DecrementMediaToLoadCounter();
    }

    private void OnDraggableBeginDrag(Draggable target)
    {
      // Disables the glide so it doesn't pull the item back while the pointer moves it. ClearMarks
      // also resets _inRemediation, so a new drag leaves any remediation view.
      _dragging = true;
      _glideController.enabled = false;
      ClearMarks();
      RemoveCaptionBubble();

      _hovered = true;
      SetImageVisibility();
      SetZoneVisibility();

      if (_onBeginDrag != null)
      {
        _onBeginDrag(this);
      }
    }

    private void OnDraggableDrag(Draggable target)
    {
      // Adds the offset kept by Draggable, so the item keeps its grab point instead of jumping its
      // centre to the pointer.
      rectTransformComponent.position = (Vector3)target.eventData.position + target.dragOffset;

      _hovered = true;
      SetImageVisibility();
      SetZoneVisibility();

      if (_onDrag != null)
      {
        _onDrag(this);
      }
    }

    /// <summary>
    /// Listeners are raised before the hover check below, while _hovered still reflects the drag.
    /// </summary>
    private void OnDraggableEndDrag(Draggable target)
    {
      _dragging = false;
      _glideController.enabled = true;


      if (_onEndDrag != null)
      {
        _onEndDrag(this);
      }

      // OnHoverableExit is ignored while dragging, so an exit during the drag leaves _hovered
      // true. The exit is replayed here if the virtual mouse is no longer over the item.
      if (_hovered == true)
      {
        // It's possible that, since this dragger has stopped hovering, a dropTarget was already hit.
        // If this is the case, you'll need to see if this dragger has left it's grasp.
        Vector2 currentMousePosition = KeyboardNavigation.virtualMousePosition;

        if (!rectTransformComponent.Contains(currentMousePosition))
        {
          // The mouse has been released, and it's not within it's bounds.
          OnHoverableExit(null);
        }
      }

      SetImageVisibility();
      SetZoneVisibility();
    }

    private void OnHoverableEnter(Hoverable target)
    {
      _hovered = true;
      // Moving the item to the last sibling draws it above the other draggers. The drop target's
      // cascadeDraggers flag is kept on only while the item is hovered.
      gameObject.transform.SetSiblingIndex(gameObject.transform.parent.childCount - 1);

      if (currentDropTarget != null)
      {
        currentDropTarget.cascadeDraggers = true;
      }

      SetImageVisibility();
      SetZoneVisibility();

      if (!_dragging)
      {
        // Passes true so that the plain caption is shown, even when the item is in remediation.
        AddCaptionBubble(true);
      }
    }

    private void OnHoverableExit(Hoverable target)
    {
      if (!_dragging)
      {
        _hovered = false;

        if (currentDropTarget != null)
        {
          currentDropTarget.cascadeDraggers = false;
        }

        SetImageVisibility();
        SetZoneVisibility();
        RemoveCaptionBubble();
      }
    }

    protected override void SetVisibility()
    {
      SetImageVisibility();
      SetZoneVisibility();
    }

    /// <summary>
    /// Hides every per-location and generic image, then switches one on. While dragging, it shows
    /// the target's dragging image if that target accepts the item, else imageState3. When not
    /// dragging and placed on a target, it shows the dropped image, else imageState4. When
    /// unplaced, it shows imageState2 while hovered, else imageState1. The parameter lets
    /// ShowAnswer show a target's image before AddDragger runs.
    /// </summary>
    private void SetImageVisibility(DragAndDropItemDropTarget dropTargetToUse = null)
    {
      Boolean visible = true;
      SetPerDropTargetImageStateActive(_perDropTargetImageState1);
      SetPerDropTargetImageStateActive(_perDropTargetImageState2);
      SetPerDropTargetImageStateActive(_perDropTargetImageState3);
      SetPerDropTargetImageStateActive(_perDropTargetImageState4);
      SetActive(imageState1, false);
      SetActive(imageState2, false);
      SetActive(imageState3, false);
      SetActive(imageState4, false);

      // Handles drag and dropper unit images depending on...
      //...default, hovering, and dragging
      if (visible == true)
      {
        //check to see if the dropTargetToUse is defined, if not, set it to the current drop location
        if (dropTargetToUse == null)
        {
          dropTargetToUse = currentDropTarget;
        }

        if (_dragging == true)
        {
          if (dropTargetToUse == null)
          {
            SetActive(imageState3, true);
          }
          else if (!dropTargetToUse.WillAcceptDragger(this))
          {
            SetActive(imageState3, true);
          }
          else if (!SetPerDropTargetImageStateActive(_perDropTargetImageState3, dropTargetToUse))
          {
            SetActive(imageState3, true);
          }
        }
        else
        {
          if (dropTargetToUse != null)
          {
            if (!SetPerDropTargetImageStateActive(_perDropTargetImageState4, dropTargetToUse))
            {
              SetActive(imageState4, true);
            }
          }
          else
          {
            if (_hovered == true)
            {
              if (dropTargetToUse == null)
              {
                SetActive(imageState2, true);
              }
              else if (!dropTargetToUse.WillAcceptDragger(this))
              {
                SetActive(imageState2, true);
              }
              else if (!SetPerDropTargetImageStateActive(_perDropTargetImageState2, dropTargetToUse))
              {
                SetActive(imageState2, true);
              }
            }
            else
            {
              if (dropTargetToUse == null)
              {
                SetActive(imageState1, true);
              }
              else if (!dropTargetToUse.WillAcceptDragger(this))
              {
                SetActive(imageState1, true);
              }
              else if (!SetPerDropTargetImageStateActive(_perDropTargetImageState1, dropTargetToUse))
              {
                SetActive(imageState1, true);
              }
            }
          }
        }
      }
        
      SetCaptionVisibility(visible);
    }
    // Hides all images of a state, or shows the image of a state that belongs to the given drop target
    private bool SetPerDropTargetImageStateActive(List<KeyValuePair<int, GameObject>> states, DragAndDropItemDropTarget dropTargetToUse = null)
    {
      // With no target, this hides every image in the list and returns false. Otherwise it
      // activates the first entry whose key equals the target id and returns true; the other
      // entries are left as they were.
      if (dropTargetToUse == null)
      {
        foreach (KeyValuePair<int, GameObject> kvp in states)
        {
          SetActive(kvp.Value, false);
        }
      }
      else
      {
        foreach (KeyValuePair<int, GameObject> kvp in states)
        {
          if (kvp.Key == dropTargetToUse.id)
          {
            SetActive(kvp.Value, true);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Matches whole words. "always" wins over "never"; otherwise the result ORs the flags that are
    /// named, so "hovered dragging" is true if either flag holds. Unrecognised text gives false.
    /// </summary>
    protected override bool GetVisibility(string visibilityAttribute)
    {
      bool visible = false;

      if (visibilityAttribute.IsMatchRegex(@"\balways\b"))
      {
        visible = true;
      }

      else if (visibilityAttribute.IsMatchRegex(@"\bnever\b"))
      {
        visible = false;
      }

      else
      {
        if (visibilityAttribute.IsMatchRegex(@"\bdragging\b"))
        {
          visible |= _dragging;
        }

        if (visibilityAttribute.IsMatchRegex(@"\bhovered\b"))
        {
          visible |= _hovered;
        }
      }

      return visible;
    }


    public void ReturnToAnswerPool()
    {
      if (currentDropTarget != null)
      {
        // The target is detached first; assigning null below then runs the setter, which clears
        // marks and refreshes the images.
        currentDropTarget.RemoveDragger(this);
      }

      currentDropTarget = null;

      ReturnToInitialPosition();
      ClearMarks();
      RemoveCaptionBubble();
    }

    private void ReturnToInitialPosition()
    {
      // Scale is reset to 1, which the scaleX and scaleY setters multiply by the base scale.
      scaleX = 1;
      scaleY = 1;

      _glideController.SetLocalDestination(initialPosition);
    }

    /// <summary>
    /// Undoes Snap's offsets (Snap adds X and subtracts Y), converts the result to world space
    /// through the parent and compares it with the target's position.
    /// </summary>
    public bool IsSnapped(DragAndDropItemDropTarget dropTarget)
    {
      Vector3 localDesiredPosition = gameObject.transform.localPosition;
      localDesiredPosition.x -= snapOffsetX;
      localDesiredPosition.y += snapOffsetY;

      return Vector2.Distance(rectTransformComponent.parent.transform.TransformPoint(localDesiredPosition), dropTarget.transform.position) < SNAPPED_THRESHOLD;
    }

    public bool IsInSnappingDistance(DragAndDropItemDropTarget dropTarget)
    {
      Vector3 localDesiredPosition = gameObject.transform.localPosition;
      localDesiredPosition.x -= snapOffsetX;
      localDesiredPosition.y += snapOffsetY;

      return Vector2.Distance(rectTransformComponent.parent.transform.TransformPoint(localDesiredPosition), dropTarget.transform.position) < SNAPPING_THRESHOLD;
    }
    // Handles the snapping between dragger and drop target objects
    public void Snap(DragAndDropItemDropTarget dropTarget)
    {
      // Briefly moves the item onto the target's world position to read the matching
      // localPosition, then restores it. During a drag the item jumps there at once; otherwise it
      // glides.
      Vector2 temp = gameObject.transform.position;

      gameObject.transform.position = dropTarget.transform.position;

      // Adjust for position based on snap offsets and positioning system
      Vector3 localDesiredPosition = gameObject.transform.localPosition;
      localDesiredPosition.x += snapOffsetX;
      localDesiredPosition.y -= snapOffsetY;

      gameObject.transform.position = temp;

      if (_dragging)
      {
        _glideController.SetLocalPosition(localDesiredPosition);
      }
      else
      {
        _glideController.SetLocalDestination(localDesiredPosition);
      }
    }

    /// <summary>
    /// Each branch prefers the drop location's own text over the item's text. The branches are
    /// checked in this order: forced caption, forced correct message, no remediation, placed
    /// correctly, otherwise incorrect. If neither text is set, AddBubble receives null.
    /// </summary>
    protected override void AddCaptionBubble(bool forceNonRemediationCaption, bool forceCorrectRemediationMessage = false)
    {
      XmlNode textNode = null;

      if (forceNonRemediationCaption == true)
      {
        if ((currentDropLocationXml != null) && (currentDropLocationXml.GetString("caption/text").CleanUp() != ""))
        {
          textNode = currentDropLocationXml.SelectSingleNode("caption");
        }
        else if (xml.GetString("caption/text").CleanUp() != "")
        {
          textNode = xml.SelectSingleNode("caption");
        }
      }
      else if (forceCorrectRemediationMessage == true)
      {
        if ((currentDropLocationXml != null) && (currentDropLocationXml.GetString("correctRemediation/text").CleanUp() != ""))
        {
          textNode = currentDropLocationXml.SelectSingleNode("correctRemediation");
        }
        else if (xml.GetString("correctRemediation/text").CleanUp() != "")
        {
          textNode = xml.SelectSingleNode("correctRemediation");
        }
      }
      else if (_inRemediation == false)
      {
        if ((currentDropLocationXml != null) && (currentDropLocationXml.GetString("caption/text").CleanUp() != ""))
        {
          textNode = currentDropLocationXml.SelectSingleNode("caption");
        }
        else if (xml.GetString("caption/text").CleanUp() != "")
        {
          textNode = xml.SelectSingleNode("caption");
        }
      }
      else if (isInCorrectDropTarget)
      {
        if ((currentDropLocationXml != null) && (currentDropLocationXml.GetString("correctRemediation/text").CleanUp() != ""))
        {
          textNode = currentDropLocationXml.SelectSingleNode("correctRemediation");
        }
        else if (xml.GetString("correctRemediation/text").CleanUp() != "")
        {
          textNode = xml.SelectSingleNode("correctRemediation");
        }
      }
      else
      {
        if ((currentDropLocationXml != null) && (currentDropLocationXml.GetString("incorrectRemediation/text").CleanUp() != ""))
        {
          textNode = currentDropLocationXml.SelectSingleNode("incorrectRemediation");
        }
        else if (xml.GetString("incorrectRemediation/text").CleanUp() != "")
        {
          textNode = xml.SelectSingleNode("incorrectRemediation");
        }
      }

      AddBubble(textNode);
    }

    private XmlNode currentDropLocationXml
    {
      get
      {
        if (currentDropTarget != null)
        {
          foreach (XmlNode node in xml.SelectNodes("dropLocations/dropLocation"))
          {
            if (node.GetInt("@dropTargetId") == currentDropTarget.id)
            {
              return node;
            }
          }
        }

        return null;
      }
    }

    /// <summary>
    /// Keeps the current target if it is correct. Otherwise it picks the correct target that is not
    /// yet full and has the fewest draggers, and on a tie keeps the earlier index. Example: correct
    /// targets A with 2 draggers and B with 1 give B. With no such target, the item glides back to
    /// the pool.
    /// </summary>
    public void ShowAnswer(List<DragAndDropItemDropTarget> dropTargets)
    {
      if (_myAnswer == null)
      {
        _myAnswer = currentDropTarget;
      }
      RemoveFromAllDropTargets(dropTargets);
      _inRemediation = true;

      DragAndDropItemDropTarget dropLocationToUse = null;
      if (currentDropTarget != null && IsCorrectDropTarget(currentDropTarget))
      {
        dropLocationToUse = currentDropTarget;
      }
      else
      {
        for (int i = 0; i < dropTargets.Count; i++)
        {
          DragAndDropItemDropTarget dt = dropTargets[i];

          if (IsCorrectDropTarget(dt))
          {
            if (!dt.isFullWithCorrectAnswers)
            {
              if (dropLocationToUse == null || dt.numberOfDraggers < dropLocationToUse.numberOfDraggers)
              {
                dropLocationToUse = dt;
              }
            }
          }
        }
      }

      SetImageVisibility(dropLocationToUse);

      if (dropLocationToUse != null)
      {
        dropLocationToUse.AddDragger(this, true);
      }
      else
      {
        ReturnToInitialPosition();
      }

      // Hides both marks; the bubble is forced to show the correct-answer remediation text.
      showMark = false;
      RemoveCaptionBubble();
      AddCaptionBubble(false, true);
    }

    /// <summary>
    /// When _myAnswer is null, the value currentDropTarget holds at this point is used instead.
    /// Both marks are then shown according to whether that placement is correct.
    /// </summary>
    public void ShowMyAnswer(List<DragAndDropItemDropTarget> dropTargets)
    {
      RemoveFromAllDropTargets(dropTargets);
      if (_myAnswer != null)
      {
        currentDropTarget = _myAnswer;
      }
      _inRemediation = true;
      SetImageVisibility(currentDropTarget);

      if (currentDropTarget != null)
      {
        currentDropTarget.AddDragger(this, false);
      }
      else
      {
        ReturnToInitialPosition();
      }

      showMark = true;

      RemoveCaptionBubble();
      AddCaptionBubble(false);
    }

    private void RemoveFromAllDropTargets(List<DragAndDropItemDropTarget> dropTargets)
    {
      foreach (DragAndDropItemDropTarget dt in dropTargets)
      {
        dt.RemoveDragger(this);
      }
    }

    public bool IsCorrectDropTarget(DragAndDropItemDropTarget dropTarget)
    {
      foreach (XmlNode node in xml.SelectNodes("dropLocations/dropLocation"))
      {
        if (node.GetInt("@dropTargetId") == dropTarget.id && node.GetBool("@correct"))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// An unplaced item counts as correct only when none of its locations is a correct destination.
    /// Example: a distractor left in the pool is correct, while an item with a correct target still
    /// in the pool is not.
    /// </summary>
    public Boolean isInCorrectDropTarget
    {
      get
      {
        if (currentDropTarget == null)
        {
          if (hasDropTargetDestination)
          {
            return false;
          }
          else
          {
            return true;
          }
        }
        else
        {
          return IsCorrectDropTarget(currentDropTarget);
        }
      }
    }

    public DragAndDropItemDropTarget currentDropTarget
    {
      get
      {
        return _currentDropTarget;
      }
      set
      {
        // This condition holds exactly when the value differs from the current one, so visuals
        // refresh only on a real change. Clearing the target also removes the marks and the
        // caption bubble.
        if ((value == null && _currentDropTarget != null) || (value != null && _currentDropTarget == null) || (value != null && value != _currentDropTarget))
        {
          _currentDropTarget = value;

          if (_currentDropTarget == null)
          {
            ClearMarks();
            RemoveCaptionBubble();
          }

          SetImageVisibility();
          SetZoneVisibility();
        }
      }
    }

    private Boolean hasDropTargetDestination
    {
      get
      {
        foreach (XmlNode node in xml.SelectNodes("dropLocations/dropLocation"))
        {
          if (node.GetString("@dropTargetId") != "" && node.GetBool("@correct"))
          {
            return true;
          }
        }

        return false;
      }
    }
    // This adds visual remediation for the user
    public bool CheckAnswers(List<DragAndDropItemDropTarget> dropTargets, bool finalRemediation)
    {
      // An unplaced item that has correct destinations counts as correct only when every correct
      // target is already full with correct answers. Unplaced items get marks only when
      // finalRemediation is set, while placed items are always marked. Incorrect items move to the
      // last sibling so that their marks draw on top.
      bool correct = false;

      ClearMarks();
      RemoveCaptionBubble();

      _inRemediation = true;

      if (currentDropTarget == null)
      {
        if (hasDropTargetDestination)
        {
          Boolean otherDestinationExists = false;
          for (int i = 0; i < dropTargets.Count; i++)
          {
            DragAndDropItemDropTarget dt = dropTargets[i];

            if (IsCorrectDropTarget(dt))
            {
              if (!dt.isFullWithCorrectAnswers)
              {
                otherDestinationExists = true;
              }
            }
          }

          if (otherDestinationExists)
          {
            if (finalRemediation)
            {
              MarkAsIncorrect();
              AddCaptionBubble(false);
            }

            correct = false;
          }
          else
          {
            if (finalRemediation)
            {
              MarkAsCorrect();
              AddCaptionBubble(false);
            }

            correct = true;
          }
        }
        else
        {
          if (finalRemediation)
          {
            MarkAsCorrect();
            AddCaptionBubble(false);
          }

          correct = true;
        }
      }
      else if (isInCorrectDropTarget)
      {
        MarkAsCorrect();
        AddCaptionBubble(false);
        correct = true;
      }
      else
      {
        MarkAsIncorrect();
        AddCaptionBubble(false);
        correct = false;
      }

      if (!correct)
      {
        transform.SetAsLastSibling();
      }

      return correct;
    }

    private void ClearMarks()
    {
      // Also leaves remediation, which changes how AddCaptionBubble and shouldBeOnTop behave.
      _inRemediation = false;
      checkMarkVisible = false;
      xMarkVisible = false;
    }

    private void MarkAsCorrect()
    {
      checkMarkVisible = true;
      xMarkVisible = false;

      // A correct item is locked in place: no drag, raycasts or listeners remain.
      DisableInteractivity();
    }

    private void MarkAsIncorrect()
    {
      checkMarkVisible = false;
      xMarkVisible = true;
    }

    private bool showMark
    {
      set
      {
        // Shows whichever mark matches isInCorrectDropTarget, or hides both when set to false.
        checkMarkVisible = value && isInCorrectDropTarget;
        xMarkVisible = value && !isInCorrectDropTarget;
      }
    }

    // Whether the check mark is visible
    private bool checkMarkVisible
    {
      set
      {
        // Moving the mark to the last sibling draws it above the state images. Each change also
        // rebuilds the accessible text.
        _checkMark.transform.SetAsLastSibling();
        _checkMark.GetComponent<LoadedMedia>().visible = value;
        SetAccessibleValue();
      }

      get
      {
        return _checkMark.GetComponent<LoadedMedia>().visible;
      }
    }

    // Whether the X mark is visible
    private bool xMarkVisible
    {
      get
      {
        return _xMark.GetComponent<LoadedMedia>().visible;
      }
      set
      {
        _xMark.transform.SetAsLastSibling();
        _xMark.GetComponent<LoadedMedia>().visible = value;
        SetAccessibleValue();
      }
    }

    public bool marked
    {
      get
      {
        return checkMarkVisible || xMarkVisible;
      }
    }

    public void AdjustPositionForSnapOffset(bool adjustX, bool adjustY)
    {
      // Shifts the current glide destination by the snap offsets, with the same signs as Snap, on
      // the chosen axes only.
      _glideController.SetLocalDestination(new Vector3(_glideController.localDestination.x + (adjustX == true ? snapOffsetX : 0), _glideController.localDestination.y - (adjustY == true ? snapOffsetY : 0), _glideController.localDestination.z));
    }

    private float snapOffsetX
    {
      get
      {
        // The XML value is doubled before use; snapOffsetY works the same way.
        return (xml.GetFloat("@snapOffsetX") * 2f);
      }
    }

    private float snapOffsetY
    {
      get
      {
        return (xml.GetFloat("@snapOffsetY") * 2f);
      }
    }

    public override float x
    {
      get
      {
        return _x;
      }
      set
      {
        _x = value;
        // Only the glide destination is set, so the item moves toward the new x over time.
        _glideController.SetDestinationX(value);
      }
    }

    public override float y
    {
      get
      {
        return _y;
      }
      set
      {
        _y = value;
        _glideController.SetDestinationY(value);
      }
    }

    public float scaleX
    {
      set
      {
        // The given factor is multiplied by the base scale; the other axes are kept.
        transform.localScale = new Vector3(value * scale, transform.localScale.y, transform.localScale.z);
      }
    }

    public float scaleY
    {
      set
      {
        transform.localScale = new Vector3(transform.localScale.x, value * scale, transform.localScale.z);
      }
    }

    public Boolean shouldBeOnTop
    {
      get
      {
        // True only during remediation when the item is wrongly placed, or unplaced while a
        // correct destination exists.
        return _inRemediation && !isInCorrectDropTarget;
      }
    }
    // Puts the dragger in an untouchable state
    public override void DisableInteractivity()
    {
      // Expects a CanvasGroup on this object; none is added here. Clearing the events stops any
      // further drag notifications.
      gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
      gameObject.GetComponent<CanvasGroup>().interactable = false;
      gameObject.GetComponent<FingerCursor>().enabled = false;
      gameObject.GetComponent<Draggable>().enabled = false;
      _onBeginDrag = null;
      _onDrag = null;
      _onEndDrag = null;
    }

    private void SetAccessibleValue()
    {
      // Joins these parts with the theme separator: the accessibility value, then the bubble text
      // if a CaptionBubble child exists (otherwise the caption), then the correct or incorrect
      // announcement. The check mark is tested first.
      String delimiter = fullThemeXml.GetString("accessibility/announcements/separator/display_text");

      String valueList = xml.GetAccessibilityValueText();

      if (gameObject.GetComponentInChildren<CaptionBubble>() != null)
      {
        valueList = valueList.Join(gameObject.GetComponentInChildren<CaptionBubble>().xml.GetString("text"), delimiter);
      }
      else
      {
        valueList = valueList.Join(xml.GetString("caption/text"), delimiter);
      }

      if (checkMarkVisible == true)
      {
        valueList = valueList.Join(fullThemeXml.GetString("accessibility/announcements/marked_correct/display_text"), delimiter);
      }
      else if (xMarkVisible == true)
      {
        valueList = valueList.Join(fullThemeXml.GetString("accessibility/announcements/marked_incorrect/display_text"), delimiter);
      }

      gameObject.UpdateAccessible(null, valueList, null);
    }
  }
}
