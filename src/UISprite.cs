/*
 * Component holding an array of sprites set on the object.
 */
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public Sprite[] sprites;
}
