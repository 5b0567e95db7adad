/// <summary>
/// Per-model settings: terrain prefab name and bundle, level capacity, and decoration model name
/// and bundle, used by MainlandBlock.
/// </summary>
public class MainlandModelData
{
    public string name;
    public int capacity;
    public string modelName;

    public string bundleName;
    public string bundleModel;
}
