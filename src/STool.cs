/*
 * Static helpers that recolour renderers, replace their material arrays, copy an array into a
 * list, and offset a vector.
 */
using UnityEngine;
using System.Collections.Generic;
using Landfall.TABS;
using SLMA;

public static class STool
{
    /// <summary>
    /// Sets the colour of each material on each renderer. Reading .materials gives each renderer
    /// its own material instances, so shared materials on other objects keep their colour.
    /// </summary>
    public static void RendererColorChanger(Renderer[] renderers, Color color)
    {
        for (int i = 0; i < renderers.Length; i++)
            foreach (var mat in renderers[i].materials)
                mat.color = color;
    }
    /// <summary>
    /// Copies the elements in order into a new list; a null array throws when the loop starts.
    /// </summary>
    public static List<T> ToList<T>(T[]ts)
    {
        List<T> list = new List<T>();
        foreach (var t in ts)
            list.Add(t);
        return list;
    }
    public static void RendererColorChanger(MeshRenderer[] renderers, Color color)
    {
        for (int i = 0; i < renderers.Length; i++)
            foreach (var mat in renderers[i].materials)
                mat.color = color;
    }
    public static void RendererColorChanger(SkinnedMeshRenderer[] renderers, Color color)
    {
        for (int i = 0; i < renderers.Length; i++)
            foreach (var mat in renderers[i].materials)
                mat.color = color;
    }
    /// <summary>
    /// Every renderer is given the same Material array, so they all end up with identical materials
    /// in the same slots.
    /// </summary>
    public static void RendererColorChanger(Renderer[] renderers, Material[] color)
    {
        for (int i = 0; i < renderers.Length; i++)
            renderers[i].materials = color;
    }
    public static void RendererColorChanger(MeshRenderer[] renderers, Material[] color)
    {
        for (int i = 0; i < renderers.Length; i++)
            renderers[i].materials = color;
    }
    public static void RendererColorChanger(SkinnedMeshRenderer[] renderers, Material[] color)
    {
        for (int i = 0; i < renderers.Length; i++)
            renderers[i].materials = color;
    }
    /// <summary>
    /// Adds the components one by one, for example (1,2,3) with x=0, y=1, z=0 gives (1,3,3).
    /// </summary>
    public static Vector3 AddV3(Vector3 vector3, float x, float y, float z)
    => new Vector3(vector3.x + x, vector3.y + y, vector3.z + z);
}
