/*
 * Holds two text fields, an alert object and two manifest fields, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;


public class LaunchScene : MonoBehaviour
{
    public Text phraseText;
    public Text progressText;
    public GameObject alertGameObject;

    AssetBundleManifest localManifest;
    AssetBundleManifest remoteManifest;

}
