/*
 * Loads each entry of bundles from StreamingAssets one at a time, in array order, and drives a
 * progress bar meanwhile. Each bundle is registered with BundleAsset.Load under its name without
 * ".unity3d", plus its version. After the last one, Launch loads assets with
 * AssetManager.Load(true), creates the three layer prefabs and destroys this launcher.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Collections.Generic;


public class StreamingLauncher : MonoBehaviour
{
    [System.Serializable]
    public class BundleAssetInfo
    {
        public string name;
        public string version;
    }

    public BundleAssetInfo[] bundles;

    public Text titleText;
    public Text phraseText;
    public Text progressText;
    public RectTransform progressBar;

    /// <summary>
    /// Bundles finished so far, which is also the index of the one loading.
    /// </summary>
    int progress = 0;

    void Progress(float value)
    {
        // Bar width is the fraction done times 814, at height 76; e.g. 4 bundles, 1 done and the
        // current one at 0.5 give 305.25.
        progressBar.sizeDelta = new Vector2((progress + value) / bundles.Length * 814, 76);
    }


    void Start()
    {
        // The texts start hidden, so the phrase set below is not visible yet.
        titleText.gameObject.SetActive(false);
        phraseText.gameObject.SetActive(false);
        phraseText.text = "加载游戏资源";
        progressText.gameObject.SetActive(false);
        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        while (progress < bundles.Length)
        {
            var loader = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, bundles[progress].name));

            // Yields every frame while loading, so the bar advances with the async progress.
            while (!loader.isDone)
            {
                Progress(loader.progress);
                yield return null;
            }
            BundleAsset.Load(bundles[progress].name.Replace(".unity3d", ""), bundles[progress].version, loader.assetBundle);

            progress++;
        }
        // Runs Launch as a nested coroutine after all bundles are registered.
        yield return Launch();
    }

    IEnumerator Launch()
    {
        phraseText.text = "记载完成，正在进入游戏";
        progressText.text = "100%";
        // Yields to the end of the frame before the synchronous loading and instantiation below.
        yield return new WaitForEndOfFrame();


        AssetManager.Load(true);

        GameObject panel3DLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/Panel3DLayer"));
        panel3DLayer.name = "Panel3dLayer";

        GameObject backgroundLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/BackgroundLayer"));
        backgroundLayer.name = "BackgroundLayer";

        GameObject foregroundLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/ForegroundLayer"));
        foregroundLayer.name = "ForegroundLayer";

        Destroy(gameObject);
    }
}
