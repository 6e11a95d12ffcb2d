/*
 * Merges the meshes of this object and its enabled, rendered descendants into one combined mesh
 * per shared material when play starts, and hides the source renderers. Start collects every
 * MeshFilter and groups mesh instances by material, with each transform expressed in this object's
 * local space. It then hands each group to MeshCombineUtility.Combine. With a single material the
 * result goes onto this object itself; with several, each material gets its own child object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Este script combina todos os meshes dos filhos dos objetos recursivamente.
/// Assim, podemos reduzir drasticamente o numero de draw calls do jogo e
/// diminuir uso da cpu do device, melhorando a performance do jogo.
/// </summary>
[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
    /// <summary>
    /// Passed unchanged to MeshCombineUtility.Combine for every material group.
    /// </summary>
    public bool generateTriangleStrips = true;

    private void Start()
    {
        Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Dictionary<Material, List<MeshCombineUtility.MeshInstance>> combines = new Dictionary<Material, List<MeshCombineUtility.MeshInstance>>();

        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter meshFilter = (MeshFilter)filters[i];
            Renderer curRenderer = filters[i].GetComponent<Renderer>();
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
            instance.mesh = meshFilter.sharedMesh;

            if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
            {
                // This object's world-to-local matrix times the child's local-to-world matrix maps
                // the child's vertices into this object's space, so a combined mesh placed at
                // identity under this object lands where the originals were.
                instance.transform = myTransform * meshFilter.transform.localToWorldMatrix;

                Material[] materials = curRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // Clamps the submesh index when a renderer lists more materials than its mesh
                    // has submeshes: with 3 materials and 2 submeshes, m = 2 uses submesh 1.
                    instance.subMeshIndex = Math.Min(m, instance.mesh.subMeshCount - 1);

                    List<MeshCombineUtility.MeshInstance> objects = null;
                    // Meshes on different objects that share a material go into the same list, so
                    // they end up in one combined mesh and one draw call.
                    combines.TryGetValue(materials[m], out objects);

                    if (objects != null)
                    {
                        objects.Add(instance);
                        continue;
                    }

                    objects = new List<MeshCombineUtility.MeshInstance>();
                    objects.Add(instance);
                    combines.Add(materials[m], objects);
                }

                // Hides the original so its geometry is not drawn twice. Filters skipped by the
                // check above keep their renderers.
                curRenderer.enabled = false;
            }
        }

        foreach (KeyValuePair<Material, List<MeshCombineUtility.MeshInstance>> kvp in combines)
        {
            List<MeshCombineUtility.MeshInstance> val = kvp.Value;
            MeshCombineUtility.MeshInstance[] combineInstances = val.ToArray();

            // With one material, this object is reused and gets a MeshFilter and MeshRenderer only
            // if they are missing. Its renderer is forced back on because the loop above may have
            // just disabled it.
            if (combines.Count == 1)
            {
                if (GetComponent(typeof(MeshFilter)) == null)
                    gameObject.AddComponent(typeof(MeshFilter));

                if (!GetComponent("MeshRenderer"))
                    gameObject.AddComponent<MeshRenderer>();

                MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
                filter.mesh = MeshCombineUtility.Combine(combineInstances, generateTriangleStrips);
                GetComponent<Renderer>().material = kvp.Key;
                GetComponent<Renderer>().enabled = true;
            }

            else
            {
                GameObject go = new GameObject("Combined mesh");
                // The identity local transform matches the space the instance transforms were
                // built in.
                go.transform.parent = transform;
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent(typeof(MeshFilter));
                go.AddComponent<MeshRenderer>();
                go.GetComponent<Renderer>().material = kvp.Key;
                MeshFilter filter = (MeshFilter)go.GetComponent(typeof(MeshFilter));
                filter.mesh = MeshCombineUtility.Combine(combineInstances, generateTriangleStrips);
            }
        }
    }
}
