/*
 * Scales the particle systems found on the direct children of this object. Awake collects one
 * ParticleSystem per child in child order. SetParticleCount then widens or narrows each shape,
 * lowers or raises particle caps and fades smoke. The changes multiply the current values, so
 * repeated calls compound.
 */
using System.Collections.Generic;
using UnityEngine;

[XLua.LuaCallCSharp(XLua.GenFlag.No)]
public class GameParticle : MonoBehaviour {

    List<ParticleSystem> particleSystemList;
    private int count;

    private void Awake() {
        particleSystemList = new List<ParticleSystem>();
        count = transform.childCount;
        for (int i = 0; i < count; i++) {
            particleSystemList.Add(transform.GetChild(i).GetComponent<ParticleSystem>());
        }
    }

    /// <summary>
    /// Example with scale 0.5: shape x 4 becomes 2, maxParticles 5 becomes 2 because the int cast
    /// truncates, and smoke alpha 1 becomes 0.5.
    /// </summary>
    public void SetParticleCount(float scale) {
        for (int i = 0; i < count; i++) {
            ParticleSystem.ShapeModule shape = particleSystemList[i].shape;
            shape.scale = new Vector3(shape.scale.x * scale, shape.scale.y, shape.scale.z);
            if (particleSystemList[i].transform.name.Contains("01_add")) {
                shape.scale = new Vector3(shape.scale.x, shape.scale.y, 0);
            }

            ParticleSystem.MainModule main = particleSystemList[i].main;
            // The last child keeps its particle cap.
            if (i < count - 1) {
                main.maxParticles = (int)(scale * particleSystemList[i].main.maxParticles);
            }

            if (particleSystemList[i].transform.name.Contains("smoke")) {
                Color color = main.startColor.color;
                main.startColor = new Color(color.r, color.g, color.b, color.a * scale);
            }
        }

    }
}
