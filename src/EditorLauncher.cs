/*
 * In the editor, loads assets with AssetManager.Load(false) and instantiates the panel 3D,
 * background and foreground layer prefabs under set names. It then destroys its own object;
 * StreamingLauncher.Launch performs the same steps with Load(true).
 */
using UnityEngine;

public class EditorLauncher : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        AssetManager.Load(false);

        GameObject panel3DLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/Panel3DLayer"));
        panel3DLayer.name = "Panel3dLayer";

        GameObject backgroundLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/BackgroundLayer"));
        backgroundLayer.name = "BackgroundLayer";

        GameObject foregroundLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/ForegroundLayer"));
        foregroundLayer.name = "ForegroundLayer";


        Destroy(gameObject);
    }
}
