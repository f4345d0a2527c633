/*
 * Extension methods that let Unity UI code position and measure RectTransforms: they choose a
 * pivot from a numeric direction or location code, place one rect beside another, test overlap and
 * containment, clamp a rect inside the screen or inside content-rectangle bounds, copy layout, and
 * compute local, world and screen rectangles. The clamping and aligning methods share one pattern:
 * read world min, max and center with TransformPoint, correct the center per axis, write it to
 * position, then shift localPosition so the pivot, not the center, carries that result. Several
 * methods build on others here, such as SetPivotAndPositionFromLocation on SetPivotFromLocation,
 * GetPositionCenter and GetWorldRect, and GetContentRectangleWorldRect on
 * ContentRectangleToWorldPoint. Most begin with ThrowIfNull on their reference arguments.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Extensions
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Maps codes 1 to 8 to pivot points going clockwise from the top-left corner: 1 top-left
        /// (0,1), 2 top (0.5,1), 3 top-right, 4 right (1,0.5), 5 bottom-right, 6 bottom (0.5,0), 7
        /// bottom-left (0,0), 8 left. Code 0 and any other value keep the centered pivot.
        /// </summary>
        public static void SetPivotFromDirection ( this RectTransform instance , int direction )
        {
            instance.ThrowIfNull ( "instance" );

            // The centered value is the fallback; each case only overwrites the axes it moves away
            // from 0.5.
            Vector2 v2Pivot = new Vector2 ( 0.5f , 0.5f );
            switch (direction)
            {
                case 0:
                    break;
                case 1:
                    v2Pivot.x = 0; v2Pivot.y = 1;
                    break;
                case 2:
                    v2Pivot.y = 1;
                    break;
                case 3:
                    v2Pivot.x = 1; v2Pivot.y = 1;
                    break;
                case 4:
                    v2Pivot.x = 1;
                    break;
                case 5:
                    v2Pivot.x = 1; v2Pivot.y = 0;
                    break;
                case 6:
                    v2Pivot.y = 0;
                    break;
                case 7:
                    v2Pivot.x = 0; v2Pivot.y = 0;
                    break;
                case 8:
                    v2Pivot.x = 0;
                    break;
                default:
                    break;
            }

            instance.pivot = v2Pivot;
        }

        /// <summary>
        /// Gives the mirror image of SetPivotFromDirection: for each code the pivot is one minus
        /// the direction pivot, so location 1 gives (1,0) where direction 1 gives (0,1). This puts
        /// the pivot on the side facing the spot named by the code, which
        /// SetPivotAndPositionFromLocation relies on.
        /// </summary>
        public static void SetPivotFromLocation ( this RectTransform instance , int location )
        {
            instance.ThrowIfNull ( "instance" );

            Vector2 v2Pivot = new Vector2 ( 0.5f , 0.5f );
            switch (location)
            {
                case 0:
                    break;
                case 1:
                    v2Pivot.x = 1; v2Pivot.y = 0;
                    break;
                case 2:
                    v2Pivot.y = 0;
                    break;
                case 3:
                    v2Pivot.x = 0; v2Pivot.y = 0;
                    break;
                case 4:
                    v2Pivot.x = 0;
                    break;
                case 5:
                    v2Pivot.x = 0; v2Pivot.y = 1;
                    break;
                case 6:
                    v2Pivot.y = 1;
                    break;
                case 7:
                    v2Pivot.x = 1; v2Pivot.y = 1;
                    break;
                case 8:
                    v2Pivot.x = 1;
                    break;
                default:
                    break;
            }

            instance.pivot = v2Pivot;
        }

        /// <summary>
        /// Places instance outside other at the edge or corner chosen by location, with offset as
        /// the gap, by setting instance's mirrored pivot and moving that pivot onto a point pushed
        /// out from other's world center. Example: other centered at (100,50), 40 wide and 20 high,
        /// offset 5, location 2: y becomes 50 + 10 + 5 = 65, and pivot (0.5,0) puts instance's
        /// bottom-center at (100,65), 5 units above other's top edge.
        /// </summary>
        public static void SetPivotAndPositionFromLocation ( this RectTransform instance , RectTransform other , int location , float offset = 0 )
        {
            instance.ThrowIfNull ( "instance" );
            other.ThrowIfNull ( "other" );

            // The pivot has to be set before position is written, because the position assignment
            // below moves the pivot point.
            SetPivotFromLocation ( instance , location );

            Vector3 v3EndPositionCenter = other.GetPositionCenter();
            Rect rtOtherWorldRect = other.GetWorldRect();

            // Each case moves half of other's world width or height plus offset in the direction
            // of the code. Corner codes add offset on both axes, so the gap there is diagonal.
            // Code 0 and unknown codes leave the two centers together.
            switch (location)
            {
                case 0:
                    break;
                case 1:
                    v3EndPositionCenter.x -= rtOtherWorldRect.width * 0.5f + offset;
                    v3EndPositionCenter.y += rtOtherWorldRect.height * 0.5f + offset;
                    break;
                case 2:
                    v3EndPositionCenter.y += rtOtherWorldRect.height * 0.5f + offset;
                    break;
                case 3:
                    v3EndPositionCenter.x += rtOtherWorldRect.width * 0.5f + offset;
                    v3EndPositionCenter.y += rtOtherWorldRect.height * 0.5f + offset;
                    break;
                case 4:
                    v3EndPositionCenter.x += rtOtherWorldRect.width * 0.5f + offset;
                    break;
                case 5:
                    v3EndPositionCenter.x += rtOtherWorldRect.width * 0.5f + offset;
                    v3EndPositionCenter.y -= rtOtherWorldRect.height * 0.5f + offset;
                    break;
                case 6:
                    v3EndPositionCenter.y -= rtOtherWorldRect.height * 0.5f + offset;
                    break;
                case 7:
                    v3EndPositionCenter.x -= rtOtherWorldRect.width * 0.5f + offset;
                    v3EndPositionCenter.y -= rtOtherWorldRect.height * 0.5f + offset;
                    break;
                case 8:
                    v3EndPositionCenter.x -= rtOtherWorldRect.width * 0.5f + offset;
                    break;
                default:
                    break;
            }

            instance.position = v3EndPositionCenter;
        }

        /// <summary>
        /// Returns true if any part of the related widget overlaps 'other'.
        /// </summary>
        public static bool Intersects ( this RectTransform instance , RectTransform other )
        {
            instance.ThrowIfNull ( "instance" );
            other.ThrowIfNull ( "other" );

            // GetWorldCorners needs an array of at least four elements and fills it bottom-left,
            // top-left, top-right, bottom-right.
            Vector3[] a_v3Corners = new Vector3[4];
            instance.GetWorldCorners ( a_v3Corners );
            Vector3[] a_v3OtherCorners = new Vector3[4];
            other.GetWorldCorners ( a_v3OtherCorners );

            // Each point is (minX,minY), (minX,maxY), (maxX,maxY), (maxX,minY).
            // Create the two rectangles.
            Rect rtBase = new Rect ( a_v3Corners[0].x , a_v3Corners[0].y , a_v3Corners[2].x - a_v3Corners[0].x , a_v3Corners[2].y - a_v3Corners[0].y );
            Rect rtOther = new Rect ( a_v3OtherCorners[0].x , a_v3OtherCorners[0].y , a_v3OtherCorners[2].x - a_v3OtherCorners[0].x , a_v3OtherCorners[2].y - a_v3OtherCorners[0].y );

            // Rect.Overlaps compares edges strictly, so two rects that only touch along an edge do
            // not count as intersecting.
            return rtBase.Overlaps ( rtOther );
        }

        /// <summary>
        /// The bounds are inclusive, so a point lying exactly on an edge or corner returns true.
        /// Only corners 0 and 2 are used, which treats the rect as an axis-aligned box between
        /// those two points.
        /// </summary>
        public static bool Contains ( this RectTransform instance , Vector2 worldPosition )
        {
            instance.ThrowIfNull ( "instance" );

            Vector3[] a_v3Corners = new Vector3[4];
            instance.GetWorldCorners ( a_v3Corners );

            if (worldPosition.x >= a_v3Corners[0].x && worldPosition.x <= a_v3Corners[2].x && worldPosition.y >= a_v3Corners[0].y && worldPosition.y <= a_v3Corners[2].y)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves instance so its pivot sits at the same fraction across its containing window, or
        /// across the screen when there is none, and then shifts it inward by the window's content
        /// offsets.
        /// </summary>
        public static void AlignToContentRectangle ( this RectTransform instance )
        {
            instance.ThrowIfNull ( "instance" );

            Vector3 v3Position;
            // In a window, the window's size is turned into world units with TransformVector so it
            // can be combined with the world center. The pivot fraction then picks the matching
            // point: pivot 0 gives the window's left edge, 0.5 its center, 1 its right edge.
            if (instance.IsContainedInWindow())
            {
                Vector2 v2WindowWorldCenter = instance.GetWindowWorldCenter();
                Vector2 v2WindowSize = instance.GetWindowSize ( true );
                Vector2 v2WorldSize = instance.TransformVector ( v2WindowSize );
                v3Position = new Vector3 ( v2WindowWorldCenter.x - v2WorldSize.x * 0.5f + v2WorldSize.x * instance.pivot.x , v2WindowWorldCenter.y - v2WorldSize.y * 0.5f + v2WorldSize.y * instance.pivot.y , 0 );
            }
            else
            {
                // Outside a window, screen pixels are written straight into world position, so
                // this branch lines up with the screen only when world units equal pixels.
                v3Position = new Vector3 ( Screen.width * instance.pivot.x , Screen.height * instance.pivot.y , 0 );
            }

            instance.position = v3Position;

            // Check content rectangle.
            RectOffset rcContentOffset = instance.GetWindowContentRectangleOffset();
            // The offsets are applied in localPosition, that is in parent space, weighted by the
            // pivot. Example with left 20 and right 10: pivot 0 moves +20, pivot 1 moves -10, and
            // pivot 0.5 moves +10 - 5 = +5, the center of the inset area.
            Vector3 v3LocalPosition = instance.localPosition;
            v3LocalPosition.x += rcContentOffset.left * (1 - instance.pivot.x);
            v3LocalPosition.x -= rcContentOffset.right * instance.pivot.x;
            v3LocalPosition.y += rcContentOffset.bottom * (1 - instance.pivot.y);
            v3LocalPosition.y -= rcContentOffset.top * instance.pivot.y;
            instance.localPosition = v3LocalPosition;
        }

        /// <summary>
        /// Converts the window content rectangle's local extent to world space by mapping two
        /// opposite corners through ContentRectangleToWorldPoint. There is no null check here.
        /// </summary>
        public static Rect GetContentRectangleWorldRect ( this RectTransform instance )
        {
            Rect rcContentLocalRect = instance.GetWindowContentRectangle();

            // ContentRectangleToWorldPoint flips y, so (0, height) lands on the world minimum
            // corner and (width, 0) on the maximum. That keeps MinMaxRect's arguments in min/max
            // order.
            Vector2 v2WindowTopLeftWorld = instance.ContentRectangleToWorldPoint ( new Vector2 ( 0 , 0 + rcContentLocalRect.height) );
            Vector2 v2WindowBottomRightWorld = instance.ContentRectangleToWorldPoint ( new Vector2 ( rcContentLocalRect.width , 0 ) );

            return Rect.MinMaxRect ( v2WindowTopLeftWorld.x , v2WindowTopLeftWorld.y , v2WindowBottomRightWorld.x , v2WindowBottomRightWorld.y );
        }

        /// <summary>
        /// Uses the containing window's content rectangle when GetContainingWindow finds one, and
        /// the screen-level content rectangle when it does not.
        /// </summary>
        public static Rect GetWindowContentRectangleWorldRect ( this RectTransform instance )
        {
            instance.ThrowIfNull ( "instance" );

            if (instance.GetContainingWindow() != null)
            {
                return instance.GetContentRectangleWorldRect();
            }
            else
            {
                return instance.GetScreenContentRectangleWorldRect();
            }
        }

        /// <summary>
        /// Shifts instance as little as possible so its world bounds stay inside the screen shrunk
        /// by padding on every side. Screen pixels are compared directly with world coordinates, so
        /// the result matches the screen only when world units are pixels.
        /// </summary>
        public static void ClampToScreen ( this RectTransform instance , float padding = 0)
        {
            instance.ThrowIfNull ( "instance" );

            Vector3 v3ScreenMin = new Vector3 ( 0 , 0 , 0 );
            Vector3 v3ScreenMax = new Vector3 ( Screen.width , Screen.height , 0 );

            // TransformPoint of rect.min and rect.max gives the world extremes only while instance
            // is not rotated.
            Vector3 v3ObjectWorldMin = instance.TransformPoint ( instance.rect.min );
            Vector3 v3ObjectWorldMax = instance.TransformPoint ( instance.rect.max );
            Vector3 v3ObjectWorldCenter = instance.TransformPoint ( instance.rect.center );

            // Left and right.
            float fLeftRestricted = v3ScreenMin.x + padding;
            float fRightRestricted = v3ScreenMax.x - padding;
            bool bObjectWorldMinExceedsLeft = v3ObjectWorldMin.x < fLeftRestricted;
            bool bObjectWorldMaxExceedsRight = v3ObjectWorldMax.x > fRightRestricted;

            // When instance is wider than the allowed span it cannot fit, so one edge is lined up
            // instead. Example: bounds 10 to 790 and object -100 to 700: the right edge is inside,
            // so it moves +90 to end at 790 and the overflow stays on the left. If both edges
            // already lie outside, x is left as it is.
            if (Mathf.Abs ( v3ObjectWorldMin.x - v3ObjectWorldMax.x ) > Mathf.Abs ( fRightRestricted - fLeftRestricted ))
            {
                if (v3ObjectWorldMax.x < fRightRestricted)
                {
                    v3ObjectWorldCenter.x += (fRightRestricted - v3ObjectWorldMax.x);
                }
                else if (v3ObjectWorldMin.x > fLeftRestricted)
                {
                    v3ObjectWorldCenter.x += (fLeftRestricted - v3ObjectWorldMin.x);
                }
            }
            else if (bObjectWorldMinExceedsLeft)
            {
                // When instance fits, at most one side can be exceeded, and the center moves by
                // exactly the overshoot on that side.
                v3ObjectWorldCenter.x += (fLeftRestricted - v3ObjectWorldMin.x);
            }
            else if (bObjectWorldMaxExceedsRight)
            {
                v3ObjectWorldCenter.x += (fRightRestricted - v3ObjectWorldMax.x);
            }

            // Top and bottom.
            float fTopRestricted = v3ScreenMax.y - padding;
            float fBottomRestricted = v3ScreenMin.y + padding;
            bool bObjectWorldMaxExceedsTop = v3ObjectWorldMax.y > fTopRestricted;
            bool bObjectWorldMinExceedsBottom = v3ObjectWorldMin.y < fBottomRestricted;

            // The too-tall case lines up the bottom edge first if it is inside and the top edge
            // otherwise, so the overflow goes upward when the bottom can be aligned.
            if (Mathf.Abs ( v3ObjectWorldMin.y - v3ObjectWorldMax.y ) > Mathf.Abs ( fTopRestricted - fBottomRestricted ))
            {
                if (v3ObjectWorldMin.y > fBottomRestricted)
                {
                    v3ObjectWorldCenter.y += (fBottomRestricted - v3ObjectWorldMin.y);
                }
                else if (v3ObjectWorldMax.y < fTopRestricted)
                {
                    v3ObjectWorldCenter.y += (fTopRestricted - v3ObjectWorldMax.y);
                }
            }
            else if (bObjectWorldMaxExceedsTop)
            {
                v3ObjectWorldCenter.y += (fTopRestricted - v3ObjectWorldMax.y);
            }
            else if (bObjectWorldMinExceedsBottom)
            {
                v3ObjectWorldCenter.y += (fBottomRestricted - v3ObjectWorldMin.y);
            }

            // Writing position moves the pivot onto the corrected center. The localPosition shift
            // below then moves the pivot back off the center by its distance in parent units (rect
            // size times localScale times pivot minus 0.5), so the rect's center ends where it was
            // clamped. Example: pivot (0,0) and width 100 give -50 in x.
            instance.position = v3ObjectWorldCenter;

            Vector3 v3LocalPosition = instance.localPosition;

            v3LocalPosition.x += instance.rect.width * instance.transform.localScale.x * (instance.pivot.x - 0.5f);
            v3LocalPosition.y += instance.rect.height * instance.transform.localScale.y * (instance.pivot.y - 0.5f);
            // z is forced to 0 whatever it was before.
            v3LocalPosition.z = 0;

            instance.localPosition = v3LocalPosition;
        }

        /// <summary>
        /// Clamps instance inside bounds derived from contentRectangle, scaled by lossyScale,
        /// within a span 1600 by 1200 units wide and centered on the screen.
        /// alignToCenterWhenTooLarge changes how an oversized rect is placed.
        /// </summary>
        public static void ClampToContentRectangle ( this RectTransform instance , Rect contentRectangle , bool alignToCenterWhenTooLarge = false)
        {
            instance.ThrowIfNull ( "instance" );

            Vector3 v3ObjectWorldMin = instance.TransformPoint ( instance.rect.min );
            Vector3 v3ObjectWorldMax = instance.TransformPoint ( instance.rect.max );
            Vector3 v3ObjectWorldCenter = instance.TransformPoint ( instance.rect.center );
            float fScale = instance.transform.lossyScale.x;

            // Left and right.
            float fLeftRestricted = (0 + Screen.width * 0.5f) - (1600 * fScale * 0.5f) + (contentRectangle.x * fScale);
            // contentRectangle.x is measured from the span's left edge and y from its top.
            // Example: Screen.width 1920, scale 1, x 100 and width 1400 give left 960 - 800 + 100
            // = 260 and right 960 + 800 - 100 = 1660.
            float fRightRestricted = (0 + Screen.width * 0.5f) + (1600 * fScale * 0.5f) - ((1600 - (contentRectangle.x + contentRectangle.width)) * fScale);
            bool bObjectWorldMinExceedsLeft = v3ObjectWorldMin.x < fLeftRestricted;
            bool bObjectWorldMaxExceedsRight = v3ObjectWorldMax.x > fRightRestricted;

            // With centering on and both sides overshot, the center moves by the average of the
            // two corrections. Example: bounds 260 to 1660 and object 200 to 1700: (+60 - 40) / 2
            // = +10, so the object's center goes from 950 to 960, the middle of the bounds.
            if (bObjectWorldMinExceedsLeft && bObjectWorldMaxExceedsRight && alignToCenterWhenTooLarge)
            {
                v3ObjectWorldCenter.x += ((fLeftRestricted - v3ObjectWorldMin.x) + (fRightRestricted - v3ObjectWorldMax.x)) * 0.5f;
            }
            else if (Mathf.Abs ( v3ObjectWorldMin.x - v3ObjectWorldMax.x ) > Mathf.Abs ( fRightRestricted - fLeftRestricted ) && !alignToCenterWhenTooLarge)
            {
                // An oversized rect with centering off is always aligned to the left bound,
                // whichever side is inside. With centering on but only one side overshot, control
                // falls through to the single-side branches below.
                v3ObjectWorldCenter.x += fLeftRestricted - v3ObjectWorldMin.x;
            }
            else if(bObjectWorldMinExceedsLeft)
            {
                v3ObjectWorldCenter.x += (fLeftRestricted - v3ObjectWorldMin.x);
            }
            else if (bObjectWorldMaxExceedsRight)
            {
                if (v3ObjectWorldMax.x > fRightRestricted)
                {
                    v3ObjectWorldCenter.x += (fRightRestricted - v3ObjectWorldMax.x);
                }
                else if (v3ObjectWorldMin.x < fLeftRestricted)
                {
                    v3ObjectWorldCenter.x += (fLeftRestricted - v3ObjectWorldMin.x);
                }
            }

            // Top and bottom.
            float fScaleY = instance.transform.lossyScale.y;
            // Vertically, contentRectangle.y is a distance down from the top of the 1200-unit
            // span, so it is subtracted from the top bound.
            float fTopRestricted = (0 + Screen.height * 0.5f) + (1200 * fScaleY * 0.5f) - (contentRectangle.y * fScaleY);
            float fBottomRestricted = (0 + Screen.height * 0.5f) - (1200 * fScaleY * 0.5f) + ((1200 - (contentRectangle.y + contentRectangle.height)) * fScaleY);
            bool bObjectWorldMaxExceedsTop = v3ObjectWorldMax.y > fTopRestricted;
            bool bObjectWorldMinExceedsBottom = v3ObjectWorldMin.y < fBottomRestricted;

            if (bObjectWorldMaxExceedsTop && bObjectWorldMinExceedsBottom && alignToCenterWhenTooLarge)
            {
                v3ObjectWorldCenter.y += ((fTopRestricted - v3ObjectWorldMax.y) + (fBottomRestricted - v3ObjectWorldMin.y)) * 0.5f;
            }
            else if (Mathf.Abs ( v3ObjectWorldMin.y - v3ObjectWorldMax.y ) > Mathf.Abs ( fTopRestricted - fBottomRestricted ) && !alignToCenterWhenTooLarge)
            {
                // Same rule as ClampToScreen: an oversized rect aligns its bottom edge if the
                // bottom is inside and its top edge otherwise.
                if (v3ObjectWorldMin.y > fBottomRestricted)
                {
                    v3ObjectWorldCenter.y += (fBottomRestricted - v3ObjectWorldMin.y);
                }
                else if (v3ObjectWorldMax.y < fTopRestricted)
                {
                    v3ObjectWorldCenter.y += (fTopRestricted - v3ObjectWorldMax.y);
                }
            }
            else if (bObjectWorldMaxExceedsTop)
            {
                v3ObjectWorldCenter.y += (fTopRestricted - v3ObjectWorldMax.y);
            }
            else if (bObjectWorldMinExceedsBottom)
            {
                v3ObjectWorldCenter.y += (fBottomRestricted - v3ObjectWorldMin.y);
            }

            instance.position = v3ObjectWorldCenter;

            Vector3 v3LocalPosition = instance.localPosition;
            // Unlike ClampToScreen, this center-to-pivot shift uses rect size without localScale.
            v3LocalPosition.x += instance.rect.width * (instance.pivot.x - 0.5f);
            v3LocalPosition.y += instance.rect.height * (instance.pivot.y - 0.5f);
            v3LocalPosition.z = 0;

            instance.localPosition = v3LocalPosition;
        }

        /// <summary>
        /// Clamps instance inside contentRectangle insets measured from the real screen edges
        /// rather than from a centered span. The branch logic matches ClampToContentRectangle,
        /// centering option included.
        /// </summary>
        public static void ClampToScreenContentRectangle ( this RectTransform instance , Rect contentRectangle , bool alignToCenterWhenTooLarge = false)
        {
            instance.ThrowIfNull ( "instance" );

            Vector3 v3ObjectWorldMin = instance.TransformPoint ( instance.rect.min );
            Vector3 v3ObjectWorldMax = instance.TransformPoint ( instance.rect.max );
            Vector3 v3ObjectWorldCenter = instance.TransformPoint ( instance.rect.center );
            float fScaleX = instance.transform.lossyScale.x;

            // Left and right.
            float fLeft = contentRectangle.xMin * fScaleX;
            // The right inset is whatever of the 1600-unit width lies to the right of
            // contentRectangle, scaled. Example: scale 1, Screen.width 1920, xMin 100 and width
            // 1400 give left 100 and right 1920 - 100 = 1820.
            float fRight = ((1600 - contentRectangle.width - contentRectangle.xMin) * fScaleX);
            float fRightRestricted = (Screen.width - fRight);
            float fLeftRestricted = (fLeft);
            bool bObjectWorldMinExceedsLeft = v3ObjectWorldMin.x < fLeftRestricted;
            bool bObjectWorldMaxExceedsRight = v3ObjectWorldMax.x > fRightRestricted;

            if (bObjectWorldMinExceedsLeft && bObjectWorldMaxExceedsRight && alignToCenterWhenTooLarge)
            {
                v3ObjectWorldCenter.x += ((fLeftRestricted - v3ObjectWorldMin.x) + (fRightRestricted - v3ObjectWorldMax.x)) * 0.5f;
            }
            else if (Mathf.Abs ( v3ObjectWorldMin.x - v3ObjectWorldMax.x ) > Mathf.Abs ( fRightRestricted - fLeftRestricted ) && !alignToCenterWhenTooLarge)
            {
                v3ObjectWorldCenter.x += fLeftRestricted - v3ObjectWorldMin.x;
            }
            else if (bObjectWorldMinExceedsLeft)
            {
                v3ObjectWorldCenter.x += (fLeftRestricted - v3ObjectWorldMin.x);
            }
            else if (bObjectWorldMaxExceedsRight)
            {
                if (v3ObjectWorldMax.x > fRightRestricted)
                {
                    v3ObjectWorldCenter.x += (fRightRestricted - v3ObjectWorldMax.x);
                }
                else if (v3ObjectWorldMin.x < fLeftRestricted)
                {
                    v3ObjectWorldCenter.x += (fLeftRestricted - v3ObjectWorldMin.x);
                }
            }

            // Top and bottom.
            float fScaleY = instance.transform.lossyScale.y;
            float fTop = (contentRectangle.yMin * fScaleY);
            // Vertically, yMin is an inset from the screen top and the rest of the 1200-unit
            // height is the inset from the bottom.
            float fBottom = ((1200 - contentRectangle.height - contentRectangle.yMin) * fScaleY);
            float fTopRestricted = (Screen.height - fTop);
            float fBottomRestricted = (fBottom);
            bool bObjectWorldMaxExceedsTop = v3ObjectWorldMax.y > fTopRestricted;
            bool bObjectWorldMinExceedsBottom = v3ObjectWorldMin.y < fBottomRestricted;

            if (bObjectWorldMaxExceedsTop && bObjectWorldMinExceedsBottom && alignToCenterWhenTooLarge)
            {
                v3ObjectWorldCenter.y += ((fTopRestricted - v3ObjectWorldMax.y) + (fBottomRestricted - v3ObjectWorldMin.y)) * 0.5f;
            }
            else if (Mathf.Abs ( v3ObjectWorldMin.y - v3ObjectWorldMax.y ) > Mathf.Abs ( fTopRestricted - fBottomRestricted ) && !alignToCenterWhenTooLarge)
            {
                if (v3ObjectWorldMin.y > fBottomRestricted)
                {
                    v3ObjectWorldCenter.y += (fBottomRestricted - v3ObjectWorldMin.y);
                }
                else if (v3ObjectWorldMax.y < fTopRestricted)
                {
                    v3ObjectWorldCenter.y += (fTopRestricted - v3ObjectWorldMax.y);
                }
            }
            else if (bObjectWorldMaxExceedsTop)
            {
                v3ObjectWorldCenter.y += (fTopRestricted - v3ObjectWorldMax.y);
            }
            else if (bObjectWorldMinExceedsBottom)
            {
                v3ObjectWorldCenter.y += (fBottomRestricted - v3ObjectWorldMin.y);
            }

            instance.position = v3ObjectWorldCenter;

            Vector3 v3LocalPosition = instance.localPosition;
            v3LocalPosition.x += instance.rect.width * (instance.pivot.x - 0.5f);
            v3LocalPosition.y += instance.rect.height * (instance.pivot.y - 0.5f);
            v3LocalPosition.z = 0;

            instance.localPosition = v3LocalPosition;
        }

        /// <summary>
        /// Copies layout properties from other and returns instance so calls can be chained.
        /// Several properties are views of the same data (offsetMin and offsetMax derive from
        /// anchors, anchoredPosition and sizeDelta), so the result is what the last writes leave
        /// behind. Anchors are copied before offsets so the offsets are read against the copied
        /// anchors.
        /// </summary>
        public static RectTransform CopyFrom ( this RectTransform instance , RectTransform other )
        {
            instance.ThrowIfNull ( "instance" );
            other.ThrowIfNull ( "other" );

            instance.anchoredPosition = other.anchoredPosition;
            instance.anchoredPosition3D = other.anchoredPosition3D;
            instance.anchorMin = other.anchorMin;
            instance.anchorMax = other.anchorMax;
            instance.offsetMin = other.offsetMin;
            instance.offsetMax = other.offsetMax;
            instance.pivot = other.pivot;
            instance.localPosition = other.localPosition;
            instance.localRotation = other.localRotation;
            instance.localScale = other.localScale;
            instance.sizeDelta = other.sizeDelta;

            return instance;
        }

        public static Rect GetChildrenLocalRect ( this RectTransform instance)
        {
            instance.ThrowIfNull ( "instance" );

            // The starting extremes are inverted, so without any RectTransform child the result
            // has min float.MaxValue and max float.MinValue, a negative size.
            float fLeft = float.MaxValue , fRight = float.MinValue , fBottom = float.MaxValue , fTop = float.MinValue;

            // Enumerating a Transform visits only its direct children, not deeper descendants.
            // Children without a RectTransform are skipped.
            foreach (Transform child in instance.gameObject.transform)
            {
                RectTransform rtChild = child.gameObject.GetComponent<RectTransform>();

                if (rtChild != null)
                {
                    Vector3[] v3ChildrenCorners = new Vector3[4];
                    rtChild.GetWorldCorners ( v3ChildrenCorners );

                    // Each child's world corners 0 and 2 are brought into instance's local space,
                    // so the result is in instance's own coordinates.
                    Vector2 v2ChildrenMin = instance.gameObject.transform.InverseTransformPoint ( v3ChildrenCorners[0] );
                    Vector2 v2ChildrenMax = instance.gameObject.transform.InverseTransformPoint ( v3ChildrenCorners[2] );

                    fLeft = Mathf.Min ( fLeft , v2ChildrenMin.x );
                    fRight = Mathf.Max ( fRight , v2ChildrenMax.x );
                    fBottom = Mathf.Min ( fBottom , v2ChildrenMin.y );
                    fTop = Mathf.Max ( fTop , v2ChildrenMax.y );
                }
            }

            return Rect.MinMaxRect ( fLeft , fBottom , fRight , fTop );
        }

        /// <summary>
        /// Projects world corners 0 and 2 through camera into pixel coordinates, with the origin at
        /// the bottom-left as WorldToScreenPoint reports it.
        /// </summary>
        public static Rect GetScreenRect ( this RectTransform instance , Camera camera )
        {
            instance.ThrowIfNull ( "instance" );
            camera.ThrowIfNull ( "camera" );

            var corners = new Vector3[ 4 ];
            instance.GetWorldCorners ( corners );

            var min = camera.WorldToScreenPoint ( corners[ 0 ] );
            var max = camera.WorldToScreenPoint ( corners[ 2 ] );
            return Rect.MinMaxRect ( min.x , min.y , max.x , max.y );
        }

        public static Rect GetWorldRect ( this RectTransform instance )
        {
            instance.ThrowIfNull ( "instance" );

            var corners = new Vector3[ 4 ];
            instance.GetWorldCorners ( corners );

            // Uses only corners 0 and 2, so for a rotated rect the result is the box those two
            // points span, not a bound around all four corners.
            return Rect.MinMaxRect ( corners[ 0 ].x , corners[ 0 ].y , corners[ 2 ].x , corners[ 2 ].y );
        }

        public static Rect GetWorldRectAxisAligned ( this RectTransform instance )
        {
            instance.ThrowIfNull ( "instance" );

            // Only local rotation is cleared, and only for the measurement; rotation inherited
            // from parents still applies. The original angles are restored before returning.
            Vector3 v3OriginalRotation = instance.transform.localEulerAngles;
            instance.transform.localEulerAngles = new Vector3 ( 0 , 0 , 0 );

            Rect rtWorld = instance.GetWorldRect();

            instance.transform.localEulerAngles = v3OriginalRotation;

            return rtWorld;
        }

        /// <summary>
        /// Gives the four corners of the unrotated world rect turned by theta about the world point
        /// under the pivot. Example: world rect (0,0) to (100,50) with pivot (0.5,0.5) rotates
        /// about (50,25). There is no null check here.
        /// </summary>
        public static void GetWorldCornersRotated ( this RectTransform instance , float theta , out Vector2 minXminY , out Vector2 maxXminY , out Vector2 maxXmaxY , out Vector2 minXmaxY )
        {
            Rect world = instance.GetWorldRectAxisAligned();
            Vector2 pivot = instance.pivot;
            Vector2 v2Pivot = new Vector2 ( Mathf.Lerp ( world.min.x , world.max.x , pivot.x ) , Mathf.Lerp ( world.min.y , world.max.y , pivot.y ) );

            minXminY = new Vector2 ( world.min.x , world.min.y ).Rotate ( v2Pivot , theta );
            maxXminY = new Vector2 ( world.max.x , world.min.y ).Rotate ( v2Pivot , theta );
            maxXmaxY = new Vector2 ( world.max.x , world.max.y ).Rotate ( v2Pivot , theta );
            minXmaxY = new Vector2 ( world.min.x , world.max.y ).Rotate ( v2Pivot , theta );
        }

        public static Vector3[] GetScaledWorldCorners ( this RectTransform instance , Vector3[] corners , float scale)
        {
            instance.ThrowIfNull ( "instance" );
            corners.ThrowIfNull ( "corners" );

            // Scale is changed only while the caller's corners array is filled and is restored
            // afterwards. UI scaling happens about the pivot, so corners grow or shrink around it.
            // The same array is returned.
            Vector3 v3OriginalScale = instance.localScale;
            instance.localScale = v3OriginalScale * scale;
            instance.GetWorldCorners ( corners );
            instance.localScale = v3OriginalScale;

            return corners;
        }

        /// <summary>
        /// Midpoint of the world-space rect.min and rect.max, z included. Under rotation this is
        /// still the rect's center, because the two points are opposite corners.
        /// </summary>
        public static Vector3 GetPositionCenter ( this RectTransform instance )
        {
            instance.ThrowIfNull ( "instance" );

            Vector3 v3ObjectWorldMin = instance.TransformPoint ( instance.rect.min );
            Vector3 v3ObjectWorldMax = instance.TransformPoint ( instance.rect.max );

            Vector3 v3Center = new Vector3 ( (v3ObjectWorldMin.x + v3ObjectWorldMax.x) * 0.5f , (v3ObjectWorldMin.y + v3ObjectWorldMax.y) * 0.5f , (v3ObjectWorldMin.z + v3ObjectWorldMax.z) * 0.5f );

            return v3Center;
        }

        /// <summary>
        /// Same gathering as GetChildrenLocalRect, but it keeps world coordinates and gives the
        /// same inverted rect when no child qualifies.
        /// </summary>
        public static Rect GetChildrenWorldRect ( this RectTransform instance )
        {
            instance.ThrowIfNull ( "instance" );

            float fLeft = float.MaxValue , fRight = float.MinValue , fBottom = float.MaxValue , fTop = float.MinValue;

            foreach (Transform child in instance.gameObject.transform)
            {
                RectTransform rtChild = child.gameObject.GetComponent<RectTransform>();

                if (rtChild != null)
                {
                    Vector3[] v3ChildrenCorners = new Vector3[4];
                    rtChild.GetWorldCorners ( v3ChildrenCorners );

                    fLeft = Mathf.Min ( fLeft , v3ChildrenCorners[0].x );
                    fRight = Mathf.Max ( fRight , v3ChildrenCorners[2].x );
                    fBottom = Mathf.Min ( fBottom , v3ChildrenCorners[0].y );
                    fTop = Mathf.Max ( fTop , v3ChildrenCorners[2].y );
                }
            }

            return Rect.MinMaxRect ( fLeft , fBottom , fRight , fTop );
        }

        public static Rect GetViewableRect ( this RectTransform instance )
        {
            // Starts unbounded, so with no masks the whole plane counts as viewable.
            Rect viewable = Rect.MinMaxRect ( float.MinValue , float.MinValue , float.MaxValue , float.MaxValue );

            Canvas canvas;
            // A parent canvas that overrides sorting cuts the mask search short and the unbounded
            // rect is returned.
            if (instance.gameObject.TryGetComponentInParent<Canvas>( out canvas ) && canvas.overrideSorting)
            {
                return viewable;
            }

            // GetComponentsInParent includes the object itself. Every Mask and then every
            // RectMask2D found narrows the result to the overlap of their world rects.
            foreach (var mask in instance.gameObject.GetComponentsInParent<Mask>())
            {
                viewable = viewable.Intersect ( mask.rectTransform.GetWorldRect() );
            }

            foreach (var mask in instance.gameObject.GetComponentsInParent<RectMask2D>())
            {
                viewable = viewable.Intersect ( mask.rectTransform.GetWorldRect() );
            }

            return viewable;
        }

        public static Rect TransformRect ( this RectTransform instance , Rect rect )
        {
            instance.ThrowIfNull ( "instance" );

            // Rect is a struct, so the caller's value is not changed. Only min and max are mapped,
            // so under rotation or a negative scale the result is not a true bound and can have a
            // negative size.
            Vector3 v3ObjectWorldMin = instance.TransformPoint ( rect.min );
            Vector3 v3ObjectWorldMax = instance.TransformPoint ( rect.max );

            rect.xMin = v3ObjectWorldMin.x;
            rect.xMax = v3ObjectWorldMax.x;
            rect.yMin = v3ObjectWorldMin.y;
            rect.yMax = v3ObjectWorldMax.y;

            return rect;
        }

        public static Rect InverseTransformRect ( this RectTransform instance , Rect rect )
        {
            instance.ThrowIfNull ( "instance" );

            // The reverse of TransformRect: world min and max go into instance's local space, with
            // z taken as 0.
            Vector3 v3ObjectWorldMin = instance.InverseTransformPoint ( rect.min );
            Vector3 v3ObjectWorldMax = instance.InverseTransformPoint ( rect.max );

            rect.xMin = v3ObjectWorldMin.x;
            rect.xMax = v3ObjectWorldMax.x;
            rect.yMin = v3ObjectWorldMin.y;
            rect.yMax = v3ObjectWorldMax.y;

            return rect;
        }

        public static Vector2 ContentRectangleToWorldPoint ( this RectTransform instance , Vector2 point )
        {
            instance.ThrowIfNull ( "instance" );

            // The scale of Main.Instance's transform converts the window's size and content
            // offsets into world units.
            Vector2 v2ScreenScale = Main.Instance.gameObject.transform.lossyScale;

            Vector2 v2Pivot = instance.GetWindowWorldCenter();
            Vector2 v2Dimensions = instance.GetWindowSize ( true ) * v2ScreenScale;
            RectOffset rcContentOffset = instance.GetWindowContentRectangleOffset();
            Rect rcContentRect = instance.GetWindowContentRectangle();
            // These four bounds are the window's world extent inset by the scaled content offsets,
            // that is, the content area in world space.
            var xMin = v2Pivot.x - v2Dimensions.x * 0.5f + rcContentOffset.left * v2ScreenScale.x;
            var xMax = v2Pivot.x + v2Dimensions.x * 0.5f - rcContentOffset.right * v2ScreenScale.x;
            var yMin = v2Pivot.y - v2Dimensions.y * 0.5f + rcContentOffset.bottom * v2ScreenScale.y;
            var yMax = v2Pivot.y + v2Dimensions.y * 0.5f - rcContentOffset.top * v2ScreenScale.y;
            var rectXMin = 0f;
            var rectXMax = rcContentRect.width;
            var rectYMin = 0f;
            var rectYMax = rcContentRect.height;

            // InverseLerp clamps to 0..1, so points outside the content rectangle snap to its
            // edges. A zero width or height gives 0 on that axis.
            float x = Mathf.InverseLerp(rectXMin, rectXMax, point.x);
            float y = Mathf.InverseLerp(rectYMin, rectYMax, point.y);

            // y runs from yMax toward yMin, so content coordinates count downward from the top.
            // Example: content 200 by 100 and point (50,25) give 25% across from xMin and 25% down
            // from yMax.
            return new Vector2 ( Mathf.Lerp ( xMin , xMax , x ) , Mathf.Lerp ( yMax , yMin , y ) );
        }

        /// <summary>
        /// Marks the layout for rebuild on count successive frames and then calls onComplete, for
        /// layouts that only settle after several passes.
        /// </summary>
        public static void CountedUpdate ( this RectTransform instance , MonoBehaviour coroutineTarget , int count = 3 , Action onComplete = null)
        {
            instance.ThrowIfNull ( "instance" );
            coroutineTarget.ThrowIfNull ( "coroutineTarget" );

            // StartCoroutine runs the iterator at once up to its first yield, so with count 0 or
            // less onComplete runs inside this call. If coroutineTarget is disabled or destroyed
            // first, the coroutine stops and onComplete never runs.
            coroutineTarget.StartCoroutine ( process() );

            IEnumerator process()
            {
                // Each yield return null waits one frame, so the rebuild is marked once per frame.
                for (int i = 0; i < count; i++)
                {
                    LayoutRebuilder.MarkLayoutForRebuild ( instance );
                    yield return null;
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        /// <summary>
        /// Projects a world-space rect into a screen rect with y counted from the top.
        /// rectTransformComponent is used only to find its parent Canvas and, through it, the
        /// camera.
        /// </summary>
        public static Rect WorldToScreen ( this Rect instance , RectTransform rectTransformComponent )
        {
            var cornersWorldSpace = new Vector3[ 4 ];
            var cornersScreenSpace = new Vector3[ 4 ];

            var rect = instance;
            cornersWorldSpace[ 0 ] = new Vector3 ( rect.x , rect.y , 0 );
            cornersWorldSpace[ 1 ] = new Vector3 ( rect.x , rect.y + rect.height , 0 );
            cornersWorldSpace[ 2 ] = new Vector3 ( rect.x + rect.width , rect.y + rect.height , 0 );
            cornersWorldSpace[ 3 ] = new Vector3 ( rect.x + rect.width , rect.y , 0 );

            var parentCanvas = rectTransformComponent.GetComponentInParent<Canvas>();
            // A screen-space overlay canvas projects with a null camera, which treats world
            // positions as screen pixels. Other render modes use the canvas's world camera.
            var renderCamera = parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;

            for (var i = 0; i < cornersWorldSpace.Length; i++)
            {
                cornersScreenSpace[ i ] = RectTransformUtility.WorldToScreenPoint ( renderCamera , cornersWorldSpace[ i ] );
            }

            float min_x, max_x, min_y, max_y;

            GetMinMax_X ( cornersScreenSpace , out min_x , out max_x );
            GetMinMax_Y ( cornersScreenSpace , out min_y , out max_y );

            // Flipping with Screen.height puts the origin at the top. Example: Screen.height 1080
            // and projected y from 100 to 300 give a rect at y 780 with height 200.
            return new Rect ( min_x , Screen.height - max_y , max_x - min_x , max_y - min_y );
        }

        /// <summary>
        /// Scans every entry for the smallest and largest x. An empty array leaves min at
        /// float.MaxValue and max at float.MinValue.
        /// </summary>
        static void GetMinMax_X ( Vector3[] vector , out float min , out float max )
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < vector.Length; i++)
            {
                float x = vector[i].x;
                if (x < min)
                {
                    min = x;
                }
                if (x > max)
                {
                    max = x;
                }
            }
        }

        /// <summary>
        /// Same scan as GetMinMax_X on the y component, with the same inverted result for an empty
        /// array.
        /// </summary>
        static void GetMinMax_Y ( Vector3[] vector , out float min , out float max )
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < vector.Length; i++)
            {
                float y = vector[i].y;
                if (y < min)
                {
                    min = y;
                }
                if (y > max)
                {
                    max = y;
                }
            }
        }
    }
}
