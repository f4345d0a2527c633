/*
 * Loads a TextMesh Pro font asset from an asset bundle and patches it so combining marks sit over
 * Latin letters and digits. Initialize drops any earlier loader and bundle, then starts an
 * AssetBundleFileLoader on the coroutine target. Its completion callback takes the first
 * TMP_FontAsset in the bundle, checks that it yields a material, adds glyph pair adjustment
 * records and fires OnFontAssetsLoadComplete. That event fires on success and on every failure
 * path, so listeners read fontAsset and treat null as failure; CancelInitialization detaches the
 * pending loader so no event follows.
 */
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace Zalnonex.Platform.Theming
{
  /// <summary>
  /// Font assets.
  /// </summary>
  public sealed class FontAssets
  {
    // Private Variables ==========================
    private MonoBehaviour _coroutineTarget = null;
    private string _fontsPath = null;
    /// <summary>
    /// Lazily created by Instance; one FontAssets is shared by all callers.
    /// </summary>
    private static FontAssets _instance = null;
    private AssetBundleFileLoader _assetBundleFileLoaderComponent = null;
    private AssetBundle _assetBundle = null;
    private TMP_FontAsset _fontAsset = null;
    
    /// <summary>
    /// Backing delegate for OnFontAssetsLoadComplete; the public event only forwards add and remove
    /// to it.
    /// </summary>
    private event Action<FontAssets> _onFontAssetsLoadComplete = null;
    
    public event Action<FontAssets> OnFontAssetsLoadComplete {
      add {
        _onFontAssetsLoadComplete += value;
      }
      remove {
        _onFontAssetsLoadComplete -= value;
      }
    }
    
    // Singleton ==========================
    public static FontAssets Instance {
      get {
        return(_instance ?? (_instance = new FontAssets()));
      }
    }
    private FontAssets() {}
    
    // Public Methods ==========================
    public void Initialize(MonoBehaviour coroutineTarget, string fontsPath) {
      // Detaching the previous loader first keeps a load still in progress from calling back into
      // this instance after a restart.
      ResetLoader();
      _coroutineTarget = coroutineTarget;
      _fontsPath = fontsPath;
      
      if (_assetBundle != null) {
        // Unload(true) also destroys objects already loaded from the bundle, so a font asset
        // handed out earlier stops being usable.
        _assetBundle.Unload(true);
        _assetBundle = null;
      }

      _fontAsset = null;
      
      if (_fontsPath != null) {
        _assetBundleFileLoaderComponent = new AssetBundleFileLoader(_coroutineTarget);
        _assetBundleFileLoaderComponent.OnFileLoadComplete += OnAssetBundleFileLoadComplete;
        _assetBundleFileLoaderComponent.Load(_fontsPath);
      } else {
        // With no path the error is logged and completion is still dispatched, leaving fontAsset
        // null.
        Debug.LogError("Font asset not available on this platform.");
        ResetLoader();
        DispatchCompleteEvent();
      }
    }
    
    public void CancelInitialization() {
      // The loaded bundle and fontAsset stay in place; only the callback path is cut.
      ResetLoader();
      _coroutineTarget = null;
    }
    
    // Private Methods ==========================
    private void OnAssetBundleFileLoadComplete(AssetBundleFileLoader target) {
      // Private Methods ==========================
      bool FontAssetIsCompatible(TMP_FontAsset fontAsset) {
        // Checks that the font asset has a material.
        GameObject gameObject = new GameObject();
        // A throwaway TextMeshProUGUI is used to try the asset; any exception while assigning the
        // font counts as incompatible, and the object is destroyed immediately so nothing lingers
        // in the scene.
        TextMeshProUGUI text = gameObject.AddComponent<TextMeshProUGUI>();
        bool result = false;
        
        try {
          text.font = fontAsset;
          if (text.font.material != null) {
            result = true;
          }
        }
        catch {
        }

        GameObject.DestroyImmediate(gameObject);
        
        return(result);
      }
      
      void SetCombiningCharacterKerningPairs(TMP_FontAsset fontAsset) {
        // Handle fonts that don't have combining diacritical mark kerning pairs.
        const uint COMBINING_CIRCUMFLEX_ACCENT_CHAR = 770;
        // Unicode code points written in decimal: 770 is U+0302, 773 is U+0305, 775 is U+0307 and
        // 831 is U+033F.
        const uint COMBINING_OVERLINE_CHAR = 773;
        const uint COMBINING_DOT_ABOVE_CHAR = 775;
        const uint COMBINING_DOUBLE_OVERLINE_CHAR = 831;
        // Per-base-character values that end up as the mark's extra horizontal placement through
        // the xPlacement2Offset parameter; characters not listed get 0.
        var characterOffsets = new Dictionary<char,float>() {
          { '1', 6.0f },
          { 'D', 2.0f },
          { 'I', 2.0f },
          { 'O', 2.0f },
          { 'U', 2.0f },
          { 'X', -2.0f },
          { 'e', 2.0f },
          { 'i', 2.0f },
          { 'l', 2.0f },
          { 'n', 2.0f },
          { 'p', 2.0f },
          { 'q', 2.0f },
          { 'r', 2.0f },
          { 'u', 2.0f },
          { 'x', -2.0f },
        };
        
        var args = new Args();
        args.fontAsset = fontAsset;
        args.glyphPairAdjustmentRecords = new List<GlyphPairAdjustmentRecord>();
        // Each of the 62 ASCII digits and letters is paired with each of the four marks, giving at
        // most 248 records; pairs whose characters the font lacks are skipped.
        string characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        for (int i = 0; i < characters.Length; i++) {
          char c = characters[i];
          float yOffset;
          if (characterOffsets.ContainsKey(c)) {
            yOffset = characterOffsets[c];
          } else {
            yOffset = 0.0f;
          }
          AddCombiningCharacterKerningPair(c, COMBINING_CIRCUMFLEX_ACCENT_CHAR, yOffset, ref args);
          AddCombiningCharacterKerningPair(c, COMBINING_OVERLINE_CHAR, yOffset, ref args);
          AddCombiningCharacterKerningPair(c, COMBINING_DOT_ABOVE_CHAR, yOffset, ref args);
          AddCombiningCharacterKerningPair(c, COMBINING_DOUBLE_OVERLINE_CHAR, yOffset, ref args);
        }
        
        // Inserting at index 0 places the new records ahead of the font's existing ones in the
        // table.
        args.fontAsset.fontFeatureTable.glyphPairAdjustmentRecords.InsertRange(0, args.glyphPairAdjustmentRecords);
        
        // Rebuilds the asset's lookup tables from its definition so the added records are picked
        // up.
        args.fontAsset.ReadFontAssetDefinition();
      }
      
      // Load file.
      target.OnFileLoadComplete -= OnAssetBundleFileLoadComplete;

      // The handler is removed first so this loader cannot call back again.
      _assetBundle = target.content;
      _fontAsset = null;
      
      if (_assetBundle != null) {
        // Get the first font asset in assets.
        TMP_FontAsset[] results = _assetBundle.LoadAllAssets<TMP_FontAsset>();
        // Only the first font asset is used; any others in the bundle are ignored.
        if (results.Length > 0) {
          // Check if font asset is compatible.
          if (FontAssetIsCompatible(results[0])) {
            _fontAsset = results[0];
            if (_fontAsset != null) {
              // Adjust some float characters position by
              // adding a glyph pair adjustment for those characters.
              SetCombiningCharacterKerningPairs(fontAsset);
            } else {
              Debug.LogError("Font asset null.");
            }
          } else {
            Debug.LogError("Font asset incompatible.");
          }
        } else {
          Debug.LogError("Font asset not found in asset bundle.");
        }
      } else {
        Debug.LogError("Font asset bundle null.");
      }
      // Completion is dispatched whether or not a usable font was found.
      ResetLoader();
      DispatchCompleteEvent();
    }
    
    private void DispatchCompleteEvent(){
      if (_onFontAssetsLoadComplete != null) {
        _onFontAssetsLoadComplete(this);
      }
    }
    
    private void ResetLoader() {
      if (_assetBundleFileLoaderComponent != null) {
        _assetBundleFileLoaderComponent.OnFileLoadComplete -= OnAssetBundleFileLoadComplete;
        _assetBundleFileLoaderComponent = null;
      }
    }
    
    // Getters ==========================
    public TMP_FontAsset fontAsset {
      get {
        return(_fontAsset);
      }
    }

    public static void AssignToTypeStaticFontAssetProperties(TMP_FontAsset fontAsset) {
      // These are static properties, so one call sets the font shared by everything that reads
      // them on these four control types.
      CheckBox.fontAsset = fontAsset;
      ComboBox.fontAsset = fontAsset;
      InputBox.fontAsset = fontAsset;
      TextFieldBase.fontAsset = fontAsset;
    }

    /// <summary>
    /// Leaves the base glyph untouched and moves the mark. x flips a negative mark bearingX to
    /// positive, goes back by the base's advance, centres by half the width difference and adds the
    /// offset; y lowers by the mark's bearingY and raises by its height, the base's bearingY and 4.
    /// Example: base advance 60, width 50, bearingY 50 and mark bearingX -5, width 20, bearingY 70,
    /// height 10 give x = 5 - 60 + 15 + offset and y = -70 + 10 + 50 + 4 = -6.
    /// </summary>
    private static void AddCombiningCharacterKerningPair(uint char1, uint char2, float xPlacement2Offset, ref Args a) {
      // Both code points must be in the font, otherwise no record is added.
      if (a.fontAsset.characterLookupTable.ContainsKey(char1) && a.fontAsset.characterLookupTable.ContainsKey(char2)) {
        float xPlacement1 = 0f;
        float yPlacement1 = 0f;
        float xAdvance1 = 0f;
        float yAdvance1 = 0f;
        float xPlacement2 = 0f;
        float yPlacement2 = 0f;
        float xAdvance2 = 0f;
        float yAdvance2 = 0f;
        uint glyphIndex1 = a.fontAsset.characterLookupTable[char1].glyphIndex;
        Glyph glyph1 = a.fontAsset.glyphLookupTable[glyphIndex1];
        uint glyphIndex2 = a.fontAsset.characterLookupTable[char2].glyphIndex;
        Glyph glyph2 = a.fontAsset.glyphLookupTable[glyphIndex2];
        if (glyph2.metrics.horizontalBearingX < 0f) {
          xPlacement2 -= glyph2.metrics.horizontalBearingX;
        }
        xPlacement2 -= glyph1.metrics.horizontalAdvance;
        xPlacement2 += (glyph1.metrics.width - glyph2.metrics.width) * 0.5f;
        xPlacement2 += xPlacement2Offset;
        yPlacement2 -= glyph2.metrics.horizontalBearingY;
        yPlacement2 += glyph2.metrics.height;
        yPlacement2 += glyph1.metrics.horizontalBearingY;
        // Additional Y offset for additional spacing between combined glyphs.
        yPlacement2 += 4f;
        var firstValueRecord = new GlyphValueRecord(xPlacement1, yPlacement1, xAdvance1, yAdvance1);
        var firstAdjustmentRecord = new GlyphAdjustmentRecord(glyphIndex1, firstValueRecord);
        var secondValueRecord = new GlyphValueRecord(xPlacement2, yPlacement2, xAdvance2, yAdvance2);
        var secondAdjustmentRecord = new GlyphAdjustmentRecord(glyphIndex2, secondValueRecord);
        var pairAdjustmentRecord = new GlyphPairAdjustmentRecord(firstAdjustmentRecord, secondAdjustmentRecord);
        a.glyphPairAdjustmentRecords.Add(pairAdjustmentRecord);
      }
    }

    /// <summary>
    /// Carries the font and the growing record list; it is passed by ref, and the list is a
    /// reference shared with the caller either way.
    /// </summary>
    private struct Args {
      public TMP_FontAsset fontAsset;
      public List<GlyphPairAdjustmentRecord> glyphPairAdjustmentRecords;
    }
  }
}
