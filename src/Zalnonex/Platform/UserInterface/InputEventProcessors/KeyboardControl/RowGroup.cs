/*
 * A list of controllables that also tracks the combined vertical span of every added item, used to
 * test whether another item shares that row.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
  public class RowGroup : List<IControllable>
  {
    private float _yTop = float.MinValue;
    private float _yBottom = float.MaxValue;

    new public void Add(IControllable item)
    {
      base.Add(item);
      _yTop = Mathf.Max(item.rect.yMax, _yTop);
      _yBottom = Mathf.Min(item.rect.yMin, _yBottom);
    }

    public bool VerticallyOverlapsWith(IControllable item)
    {
      // Comparisons are strict. A group spanning 0..10 and an item starting at 10 do not overlap,
      // and an empty group overlaps nothing.
      if (_yTop <= item.rect.yMin)
        return false;

      return (item.rect.yMax > _yBottom);
    }
  }
}
