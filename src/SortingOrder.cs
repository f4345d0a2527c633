/*
 * Named integer sorting ranks, running from 0 up to Int16.MaxValue (32767), with the top values
 * derived by subtracting from that cap. DEFAULT_PLUS_ONE and ZONEPOP_POUP share the value 1.
 */
using System;

internal static class SortingOrder {
  public const int DEFAULT = 0;
  public const int DEFAULT_PLUS_ONE = 1;
  public const int ZONEPOP_POUP = 1;
  public const int TABLE_OF_CONTENTS = 2;
  public const int SPLASH_SCREENS = 3;
  public const int MODAL_DIALOGS = 5;
  public const int GRID_LINES = 6;
  public const int TOOLTIPS = 105;
  public const int ITEMS_BEING_DRAGGED = 106;
  public const int MENUS = Int16.MaxValue - 1000; //31767
  public const int DEBUG_OUTPUT_WINDOW = Int16.MaxValue - 500; //32267
  public const int HINTING_LIST_POPUP = Int16.MaxValue - 2;
  public const int CURSOR = Int16.MaxValue - 1;
  public const int MAXIMUM = Int16.MaxValue;
}
