/*
 * Shows a 3D prefab by loading an asset bundle, instantiating the prefab named by the XML's file
 * element under this object, and aiming its cameras at a render texture that becomes this media's
 * texture. Loading finishes asynchronously in OnAssetBundleFileLoadComplete, which signals ready
 * and releases the trap whether or not the bundle loaded.
 */
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.PageContentObjects {
    public class LoadedMediaDriver3D : LoadedMediaDriver {
        private AssetBundle _assetBundle;
        private GameObject _loadedPrefab;

        protected override void Start() {
            base.Start();
            var assetBundleFileLoader = new AssetBundleFileLoader(this);
            assetBundleFileLoader.OnFileLoadComplete += OnAssetBundleFileLoadComplete;
            // File "gear" gives graphicsPath + "gear/win/gear".
            assetBundleFileLoader.Load(graphicsPath + xml.GetString("file") + "/win/" + xml.GetString("file"));
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            if (_loadedPrefab != null) {
                // Cameras stop targeting the render texture before Unload(true) frees the bundle
                // together with every asset loaded from it.
                var cameras = _loadedPrefab.GetComponentsInChildren<Camera>();
                foreach (var camera in cameras) {
                    camera.forceIntoRenderTexture = false;
                    camera.targetTexture = null;
                }
            }

            if (_assetBundle != null) {
                _assetBundle.Unload(true);
            }
        }

        private void OnAssetBundleFileLoadComplete(AssetBundleFileLoader target) {
            // Unhooked first so the handler runs at most once for this loader.
            target.OnFileLoadComplete -= OnAssetBundleFileLoadComplete;
            _assetBundle = target.content;

            if (target.content != null) {
                texture = CreateRenderTextureFromXml(800, 1000);

                var prefab = target.content.LoadAsset<GameObject>(xml.GetString("file"));
                _loadedPrefab = Instantiate(prefab);
                _loadedPrefab.transform.SetParent(gameObject.transform, false);

                var cameras = _loadedPrefab.GetComponentsInChildren<Camera>();
                // Each camera loses its AudioListener, renders into the shared texture (800×1000
                // unless the XML says otherwise) and clears to light grey.
                foreach (var camera in cameras) {
                    Destroy(camera.GetComponent<AudioListener>());
                    camera.forceIntoRenderTexture = true;
                    camera.targetTexture = (RenderTexture) texture;
                    camera.clearFlags = CameraClearFlags.SolidColor;
                    camera.backgroundColor = new Color(0.8f, 0.8f, 0.8f);
                }
            } else {
                // A yellow placeholder marks a bundle that failed to load.
                texture = CreateTextureFromXml().MakeSolid(Color.yellow);
            }

            DispatchReadyToDisplay();
            DispatchTrapReleased();
        }
    }
}
