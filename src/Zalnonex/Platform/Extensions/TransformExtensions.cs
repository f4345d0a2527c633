using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.Extensions {

  /// <summary>
  ///   Transform extension routines
  /// </summary>
  public static class TransformExtensions {
    #region Constants

    /// <summary>
    ///   The maximum possible un-scale factor to use
    /// </summary>
    private const float MAXIMUM_UNSCALE_FACTOR = 1000.0f;

    #endregion
    
    #region Static Methods

    /// <summary>
    ///   Get the effective scale including a scaled canvas.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the effective scale.
    /// </returns>
    public static Vector3 GetEffectiveScale(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      var lscale = instance.lossyScale;
      // Only the root object is checked for a CanvasScaler. A scaler lower in the hierarchy is not
      // used.
      var scaler = instance.root.gameObject.GetComponent<CanvasScaler>();
      Vector3 cscale;
      if(scaler != null) {
        // Example: a reference resolution of 1600x1200 on an 800x600 screen gives a factor of (2,
        // 2, 1).
        cscale = new Vector3(scaler.referenceResolution.x / Screen.width, scaler.referenceResolution.y / Screen.height, 1);
      }
      else {
        cscale = new Vector3(1, 1, 1);
      }
      // Scale multiplies the components in place, so the lossy scale is stretched by the canvas
      // factor.
      lscale.Scale(cscale);
      return lscale;
    }
    /// <summary>
    ///   Get the scale safely while avoiding setting a local scale to zero.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the minimum component of the scale safely.
    /// </returns>
    public static float GetMinLossyScaleSafe(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Vector3 lossyScale = instance.lossyScale;
      float scale = Mathf.Min(lossyScale.x, lossyScale.y);
      // A zero scale becomes float.Epsilon so that callers can divide by the result. Negative
      // scales are returned unchanged.
      return scale == 0.0f ? float.Epsilon : scale;
    }
    /// <summary>
    ///   Get the scale safely while avoiding setting a local scale to zero.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the x component of the scale safely.
    /// </returns>
    public static float GetLossyScaleXSafe(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      float scale = instance.lossyScale.x;
      return scale == 0.0f ? float.Epsilon : scale;
    }
    /// <summary>
    ///   Get the scale safely while avoiding setting a local scale to zero.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the y component of the scale safely.
    /// </returns>
    public static float GetLossyScaleYSafe(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      float scale = instance.lossyScale.y;
      return scale == 0.0f ? float.Epsilon : scale;
    }
    /// <summary>
    ///   Unscale the transform.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    public static void Unscale(this Transform instance) {
      // Only the parents' localScale values are multiplied, not the instance's own. The larger of
      // the x and y products is used for both axes.
      Vector3 GetEffectiveScale() {
        float scaleX = 1.0f;
        float scaleY = 1.0f;
        Transform p = instance.gameObject.transform.parent;
        while (p != null) {
          scaleX *= p.localScale.x;
          scaleY *= p.localScale.y;
          p = p.parent;
        }
        float s = Mathf.Max(scaleX, scaleY);
        var canvas = instance.root.gameObject.GetComponent<Canvas>();
        if (canvas != null) {
          s /= canvas.scaleFactor;
        }
        // The reciprocal cancels the accumulated scale. Example: parent scales 2 and 1.5 give 3, a
        // canvas scaleFactor of 1.5 makes it 2, and the result is 0.5 on every axis.
        s = 1.0f / s;
        return new Vector3(s, s, s);
      }
      // The local function above only runs when called, so this null check still happens before
      // any use of instance.
      instance.ThrowIfNull(nameof(instance));
      var scale = GetEffectiveScale();
      instance.localScale = scale;
    }
    /// <summary>
    ///   Get the maximum sorting order
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the maximum sorting order.
    /// </returns>
    public static int GetMaxSortingOrder(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      int maxSortingOrder = 0;
      // The search starts at the parent, so a Canvas on the instance itself is ignored. The result
      // is never below 0.
      instance = instance.parent;
      while (instance != null) {
        Canvas canvas = instance.gameObject.GetComponent<Canvas>();
        // Only canvases with overrideSorting set take part, because other canvases inherit their
        // order.
        if (canvas != null && canvas.overrideSorting) {
          maxSortingOrder = Mathf.Max(maxSortingOrder, canvas.sortingOrder);
        }
        instance = instance.parent;
      }
      return maxSortingOrder;
    }
    /// <summary>
    ///   Recalculate the layout groups
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    public static void RecalculateLayoutGroups(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      // The walk starts at the instance and goes up to the root, so inner groups are laid out
      // before the groups that contain them.
      while (instance != null) {
        LayoutGroup group = instance.gameObject.GetComponent<LayoutGroup>();
        if (group != null) {
          // Both input sizes are computed before the layout is set, horizontal before vertical,
          // which is the order UI layout groups expect.
          group.CalculateLayoutInputHorizontal();
          group.CalculateLayoutInputVertical();
          group.SetLayoutHorizontal();
          group.SetLayoutVertical();
        }
        instance = instance.parent;
      }
    }
    /// <summary>
    ///   Attempt to automatically determine the un-scale factor
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the un-scale factor.
    /// </returns>
    public static float UnscaleFactor(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      // A zero scale on either axis returns the cap at once instead of dividing by zero.
      float scale = Mathf.Min(instance.lossyScale.x, instance.lossyScale.y);
      if(scale == 0.0f) {
        return MAXIMUM_UNSCALE_FACTOR;
      }
      Canvas canvas = instance.root.GetComponent<Canvas>();
      if(canvas != null) {
        if(canvas.scaleFactor == 0.0f) {
          return MAXIMUM_UNSCALE_FACTOR;
        }
        // Example: a lossy scale of 0.5 with a scaleFactor of 0.5 gives 1. Halving that gives 0.5,
        // so the factor is 2. The result is capped at MAXIMUM_UNSCALE_FACTOR.
        scale /= instance.root.GetComponent<Canvas>().scaleFactor;
      }
      scale /= 2.0f;
      return Mathf.Min(MAXIMUM_UNSCALE_FACTOR, 1.0f / scale);
    }
    /// <summary>
    ///   Get components in the immediate children only
    /// </summary>
    /// 
    /// <typeparam name="T">
    ///   The component type to search for.
    /// </typeparam>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the array of components.
    /// </returns>
    public static T[] GetComponentsInImmediateChildrenOnly<T>(this Transform instance) where T : Component {
      instance.ThrowIfNull(nameof(instance));
      List<T> components = new List<T>();
      List<T> finalComponents = new List<T>();
      // GetComponentsInChildren also returns components on the instance and on deeper descendants.
      // The loop below keeps only direct children.
      instance.GetComponentsInChildren(components);
      foreach (T component in components) {
        if (component.transform.parent == instance && component.gameObject.transform != instance) {
          finalComponents.Add(component);
        }
      }
      return finalComponents.ToArray();
    }
    /// <summary>
    ///   Get the containing window
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the containing window.
    /// </returns>
    public static Window GetContainingWindow(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      // GetComponentInParent also checks the instance's own object and returns the nearest Window.
      return instance.gameObject.GetComponentInParent<Window>();
    }
    /// <summary>
    ///   Check if the transform is contained in a window.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns true if the transform is contained within a window.
    /// </returns>
    public static bool IsContainedInWindow(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      return instance.GetContainingWindow() != null;
    }
    /// <summary>
    ///   Get the window left frame thickness
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the left frame thickness.
    /// </returns>
    public static float GetWindowLeftFrameThickness(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      if(window != null) {
        return window.leftFrameThickness;
      }
      return 0.0f;
    }
    /// <summary>
    ///   Get the window right frame thickness
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the right frame thickness.
    /// </returns>
    public static float GetWindowRightFrameThickness(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      if(window != null) {
        return window.rightFrameThickness;
      }
      return 0.0f;
    }
    /// <summary>
    ///   Get the window bottom frame thickness
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the bottom frame thickness.
    /// </returns>
    public static float GetWindowBottomFrameThickness(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      if(window != null) {
        return window.bottomFrameThickness;
      }
      return 0.0f;
    }
    /// <summary>
    ///   Get the window top frame thickness
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the top frame thickness.
    /// </returns>
    public static float GetWindowTopFrameThickness(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      if(window != null) {
        return window.topFrameThickness;
      }
      return 0.0f;
    }
    /// <summary>
    ///   Get the window size
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <param name="mainWindowAsBaseSize">
    ///   If true, will return 1600x1200 if not in a window, otherwise it will return the screen size.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the window size.
    /// </returns>
    public static Vector2 GetWindowSize(this Transform instance, bool mainWindowAsBaseSize = true) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      if(window != null) {
        return new Vector2(window.width, window.height);
      }
      // Outside a window the size is either the fixed 1600x1200 base or the screen size divided by
      // the lossy scale.
      if (mainWindowAsBaseSize) {
        return new Vector2(1600.0f, 1200.0f);
      }
      else {
        // The Safe getters replace a zero scale with float.Epsilon, so this division never divides
        // by zero.
        return new Vector2(Screen.width / instance.GetLossyScaleXSafe(), Screen.height / instance.GetLossyScaleYSafe());
      }
    }
    /// <summary>
    ///   Get the window content rectangle
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the window content rectangle
    /// </returns>
    public static Rect GetWindowContentRectangle(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      // The order of precedence is the containing window, then the containing page, then the
      // theme's main content rectangle.
      if (window != null) {
        return window.contentRectangle;
      }
      Page page = instance.GetContainingPage();
      if(page != null) {
        return page.contentRectangle;
      }
      return instance.GetMainContentRectangle();
    }
    /// <summary>
    ///   Get the main content rectangle
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the main content rectangle
    /// </returns>
    public static Rect GetMainContentRectangle(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      return Theming.Theme.Instance.xml.GetRect("template_component/content/content_rectangle");
    }
    /// <summary>
    ///   Get the main content rectangle in world coordinates
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the main content rectangle in world coordinates
    /// </returns>
    public static Rect GetScreenContentRectangleWorldRect(this Transform instance) {
      // Ok I cannot explain this:
      // We need to modify the content rectangle to take into account the
      // border around the base window otherwise the world rectangle will shrink our main content window slightly.
      // Also, there needs to be a subtraction based on the main window's scale to keep everything the same
      // because otherwise the screen rectangle will get smaller because of scaling. Why? No clue.
      Rect rect = instance.GetMainContentRectangle();
      Vector2 scale = Main.Instance.gameObject.transform.lossyScale;
      // The frame widths are the gaps between the content rectangle and the 1600x1200 base, scaled
      // by Main's lossy scale. Example: x = 10 and width = 1580 give 10 × scale on both the left
      // and the right.
      float leftFrameThickness = rect.x * scale.x;
      float rightFrameThickness = (1600.0f - (rect.x + rect.width)) * scale.x;
      float bottomFrameThickness = rect.y * scale.y;
      float topFrameThickness = (1200.0f - (rect.y + rect.height)) * scale.y;
      Rect rectangle = Rect.MinMaxRect(0.0f + leftFrameThickness, 0.0f + topFrameThickness, Screen.width - rightFrameThickness, Screen.height - bottomFrameThickness);
      // Camera.main must exist. A Vector2 screen point converts with z = 0.
      Vector2 worldMin = Camera.main.ScreenToWorldPoint(rectangle.min);
      Vector2 worldMax = Camera.main.ScreenToWorldPoint(rectangle.max);
      return Rect.MinMaxRect(worldMin.x, worldMin.y, worldMax.x, worldMax.y);
    }
    /// <summary>
    ///   Get the screen world rectangle
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the screen rectangle in world coordinates
    /// </returns>
    public static Rect GetScreenWorldRect(this Transform instance) {
      // The instance is not used. The result depends only on the screen and Camera.main.
      Rect rectangle = Rect.MinMaxRect(0.0f, 0.0f, Screen.width, Screen.height);
      Vector2 worldMin = Camera.main.ScreenToWorldPoint(rectangle.min);
      Vector2 worldMax = Camera.main.ScreenToWorldPoint(rectangle.max);
      return Rect.MinMaxRect(worldMin.x, worldMin.y, worldMax.x, worldMax.y);
    }
    /// <summary>
    ///   Get the window world center.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the window's world center point.
    /// </returns>
    public static Vector3 GetWindowWorldCenter(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Window window = instance.GetContainingWindow();
      if (window != null) {
        return window.windowWorldRect.center;
      }
      else {
        // Without a window the screen centre in pixels is returned.
        return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f);
      }
    }
    /// <summary>
    ///   Get the content rectangle offset with respect to the window size
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the content rectangle offset
    /// </returns>
    public static RectOffset GetWindowContentRectangleOffset(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      RectOffset rectOffset = new RectOffset();
      Rect contentRect = instance.GetWindowContentRectangle();
      Vector2 windowSize = instance.GetWindowSize();
      float sx = instance.GetWindowLeftFrameThickness();
      float esx = instance.GetWindowRightFrameThickness();
      float se = instance.GetWindowBottomFrameThickness();
      float ese = instance.GetWindowTopFrameThickness();
      // The int casts truncate toward zero, so fractional thicknesses are dropped.
      rectOffset.left = (int)(sx + contentRect.x);
      // The right offset is the frame width plus the space left after the content. Example: width
      // 800, frames 10 and 10, content x = 5 and width 760 give left 15 and right 10 + 15 = 25.
      rectOffset.right = (int)sx + (int)(windowSize.x - (sx + esx) - contentRect.width - contentRect.x);
      rectOffset.bottom = (int)se + (int)(windowSize.y - (se + ese) - contentRect.height - contentRect.y);
      rectOffset.top = (int)(ese + contentRect.y);
      return rectOffset;
    }
    /// <summary>
    ///   Convert a world point to a callout point
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to callout coordinates.
    /// </returns>
    public static Vector2 WorldToCalloutPoint(this Transform instance, Vector2 point) {
      // Coordinates are relative to the parent, so the instance must have one. Y is negated so
      // that it grows downward.
      Vector2 cpoint = instance.parent.InverseTransformPoint(point);
      cpoint.y = -cpoint.y;
      return cpoint;
    }
    /// <summary>
    ///   Convert a world point to a content rectangle point
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to content rectangle coordinates.
    /// </returns>
    public static Vector2 WorldToContentRectanglePoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 cwc = instance.GetWindowWorldCenter();
      // The lossy scale is converted to a Vector2 and multiplied component by component.
      Vector2 wsize = instance.GetWindowSize() * instance.lossyScale;
      RectOffset rectOffset = instance.GetWindowContentRectangleOffset();
      Rect rect = instance.GetWindowContentRectangle();
      float min_x = cwc.x - (wsize.x * 0.5f) + rectOffset.left * instance.lossyScale.x;
      float max_x = cwc.x + (wsize.x * 0.5f) - rectOffset.right * instance.lossyScale.x;
      float min_y = cwc.y - (wsize.y * 0.5f) + rectOffset.bottom * instance.lossyScale.y;
      float max_y = cwc.y + (wsize.y * 0.5f) - rectOffset.top * instance.lossyScale.y;
      float lerp_x = Mathf.InverseLerp(min_x, max_x, point.x);
      // Mapping from max_y to min_y makes the top of the content 0, so y grows downward.
      // InverseLerp clamps, so points outside the area land on its edge.
      float lerp_y = Mathf.InverseLerp(max_y, min_y, point.y);
      // The result is halved, so it runs from 0 to half the content width and height.
      return new Vector2(lerp_x * rect.width, lerp_y * rect.height) / 2;
    }
    /// <summary>
    ///   Convert a world point to a control point
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to control coordinates.
    /// </returns>
    public static Vector2 WorldToControlPoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 cpoint = instance.parent.InverseTransformPoint(point);
      cpoint.y = -cpoint.y;
      return cpoint;
    }
    /// <summary>
    ///   Convert a control point to a world point
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to world coordinates.
    /// </returns>
    public static Vector2 ControlToWorldPoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      // This undoes WorldToControlPoint: y is negated back, then the point is transformed from
      // parent space.
      point.y = -point.y;
      return instance.parent.TransformPoint(point);
    }
    /// <summary>
    ///   Convert a world point to a combo box content point
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to combo box content coordinates.
    /// </returns>
    public static Vector2 WorldToComboBoxPoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 cpoint = instance.parent.InverseTransformPoint(point);
      cpoint.y = -cpoint.y;
      return cpoint;
    }
    /// <summary>
    ///   Convert a combo box content point to world coordinates
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to world coordinates.
    /// </returns>
    public static Vector2 ComboBoxToWorldPoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      point.y = -point.y;
      return instance.parent.TransformPoint(point);
    }
    /// <summary>
    ///   Convert a world point to a drag and drop content point
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to drag and drop content coordinates.
    /// </returns>
    public static Vector2 WorldToDragAndDropPoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      // The parent must be a RectTransform, because its rect size is used below.
      RectTransform target = instance.parent as RectTransform;
      Vector2 cpoint = instance.parent.InverseTransformPoint(point);
      // Example: with a 200x100 parent, local (0, 0) becomes (100, 50), then (50, 25) after
      // halving. DragAndDropToWorldPoint maps it back to (0, 0).
      cpoint.x += target.rect.width * 0.5f;
      cpoint.y = target.rect.height - cpoint.y;
      cpoint.y -= target.rect.height * 0.5f;
      cpoint /= 2.0f;
      return cpoint;
    }
    /// <summary>
    ///   Convert a drag and drop content point to world coordinates
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="point">
    ///   The point to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the point converted to world coordinates.
    /// </returns>
    public static Vector2 DragAndDropToWorldPoint(this Transform instance, Vector2 point) {
      instance.ThrowIfNull(nameof(instance));
      RectTransform target = instance.parent as RectTransform;
      Vector2 cpoint = point;
      // The steps mirror WorldToDragAndDropPoint in reverse: double first, then undo the x shift
      // and the y flip.
      cpoint *= 2.0f;
      cpoint.x -= target.rect.width * 0.5f;
      cpoint.y = target.rect.height - cpoint.y;
      cpoint.y -= target.rect.height * 0.5f;
      return instance.parent.TransformPoint(cpoint);
    }
    /// <summary>
    ///   Convert a world rect to a content rectangle
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="worldRect">
    ///   The world rect to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the rect converted to content rect coordinates.
    /// </returns>
    public static Rect WorldToContentRectangleRect(this Transform instance, Rect worldRect) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 bl = instance.WorldToContentRectanglePoint(new Vector2(worldRect.xMin, worldRect.yMin));
      Vector2 tr = instance.WorldToContentRectanglePoint(new Vector2(worldRect.xMax, worldRect.yMax));
      // The conversion flips y, so the converted top-right point supplies yMin and the bottom-left
      // point supplies yMax.
      return Rect.MinMaxRect(bl.x, tr.y, tr.x, bl.y);
    }
    /// <summary>
    ///   Convert a world rect to a combo box rectangle
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="worldRect">
    ///   The world rect to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the rect converted to combo box coordinates.
    /// </returns>
    public static Rect WorldToComboBoxRect(this Transform instance, Rect worldRect) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 bl = instance.WorldToComboBoxPoint(new Vector2(worldRect.xMin, worldRect.yMin));
      Vector2 tr = instance.WorldToComboBoxPoint(new Vector2(worldRect.xMax, worldRect.yMax));
      return Rect.MinMaxRect(bl.x, tr.y, tr.x, bl.y);
    }
    /// <summary>
    ///   Convert a world rect to a control rect
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="worldRect">
    ///   The world rect to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the rect converted to control coordinates.
    /// </returns>
    public static Rect WorldToControlRect(this Transform instance, Rect worldRect) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 bl = instance.WorldToControlPoint(new Vector2(worldRect.xMin, worldRect.yMin));
      Vector2 tr = instance.WorldToControlPoint(new Vector2(worldRect.xMax, worldRect.yMax));
      return Rect.MinMaxRect(bl.x, tr.y, tr.x, bl.y);
    }
    /// <summary>
    ///   Convert a world rect to a drag and drop rect
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    ///
    /// <param name="worldRect">
    ///   The world rect to be converted.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the rect converted to drag and drop coordinates.
    /// </returns>
    public static Rect WorldToDragAndDropRect(this Transform instance, Rect worldRect) {
      instance.ThrowIfNull(nameof(instance));
      Vector2 bl = instance.WorldToDragAndDropPoint(new Vector2(worldRect.xMin, worldRect.yMin));
      Vector2 tr = instance.WorldToDragAndDropPoint(new Vector2(worldRect.xMax, worldRect.yMax));
      return Rect.MinMaxRect(bl.x, tr.y, tr.x, bl.y);
    }
    /// <summary>
    ///   Get the containing page
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the containing page.
    /// </returns>
    public static Page GetContainingPage(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      return instance.gameObject.GetComponentInParent<Page>();
    }
    /// <summary>
    ///   Check if the transform is contained in a full screen page.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns true if the transform is contained within a full screen page.
    /// </returns>
    public static bool IsContainedInFullscreenPage(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      Page page = instance.gameObject.transform.GetContainingPage();
      // A missing page counts as not full screen.
      return page != null && page.isFullscreenLayout;
    }
    /// <summary>
    ///   Check if the transform is contained in an inline question.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns true if the transform is contained within an inline question.
    /// </returns>
    public static bool IsContainedInInlineQuestion(this Transform instance) {
      instance.ThrowIfNull(nameof(instance));
      // The check starts at the instance itself and continues up to the root.
      while (instance != null) {
        if (instance.gameObject.TryGetComponent(out PageContentObjects.InlineQuestions inquestion)) {
          return true;
        }
        instance = instance.parent;
      }
      return false;
    }
    #endregion
  }
}
