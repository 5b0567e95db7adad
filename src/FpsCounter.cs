/*
 * Empty MonoBehaviour; attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{

}
