/*
 * Builds a new GameObject that merges the template's active child meshes tagged MGBatching into
 * one mesh per material per LOD level, under a fresh LODGroup. A mesh whose name contains LOD and
 * ends in a digit goes to that level only. Other meshes go to every level. Transition heights come
 * from the template's own LODGroup when it has one.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshBatcher
{

    /// <summary>
    /// lodCount matters only when the template has no LODGroup, and is raised to at least 1, so the
    /// default of -1 gives a single level.
    /// </summary>
    public static GameObject CombineModel(GameObject template, int lodCount = -1)
    {
        // Passing false skips inactive children.
        MeshFilter[] meshFilters = template.GetComponentsInChildren<MeshFilter>(false);
        MeshRenderer _renderer = null;

        LODGroup lodGroup = template.GetComponentInChildren<LODGroup>();
        if (lodGroup != null)
        {
            lodCount = lodGroup.lodCount;
        }
        lodCount = Mathf.Max(lodCount, 1);

        Dictionary<Material, List<CombineInstance>>[] materialToMeshLods = new Dictionary<Material,List<CombineInstance>>[lodCount];
        for (int i = 0; i < materialToMeshLods.Length; i++)
        {
            materialToMeshLods[i] = new Dictionary<Material,List<CombineInstance>>();
        }
        Material material = null;
        

        for (int i = 0; i < meshFilters.Length; i++)
        {
            if (meshFilters[i].CompareTag("MGBatching"))
            {
                Mesh mesh = meshFilters[i].sharedMesh;
                _renderer = meshFilters[i].GetComponent<MeshRenderer>();
                material = _renderer.sharedMaterial;
                // Takes the last character of the mesh name; for Cab_LOD2 this is 2, which places
                // the mesh in level 2 when at least three levels exist.
                string lodLevel = mesh.name.Substring(mesh.name.Length - 1, 1);
                int parsedLod = 0;

                CombineInstance ci = new CombineInstance();
                ci.mesh = mesh;
                // Expresses each mesh relative to the template, which is why the combined object
                // below takes the template's position and rotation.
                ci.transform = template.transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;


                // A mesh with no LOD digit, or one above the last level, falls through to every
                // level; for example, Wheel is added to all of them.
                if (mesh.name.Contains("LOD") && int.TryParse(lodLevel, out parsedLod) && parsedLod < materialToMeshLods.Length)
                {
                    // Meshes without a material are dropped.
                    if (material != null)
                    {
                        if (!materialToMeshLods[parsedLod].ContainsKey(material))
                        {
                            materialToMeshLods[parsedLod].Add(material, new List<CombineInstance>());
                        }
                        materialToMeshLods[parsedLod][material].Add(ci);
                    }
                }
                else
                {
                    for (int j = 0; j < materialToMeshLods.Length; j++)
                    {
                        if (material != null)
                        {
                            if (!materialToMeshLods[j].ContainsKey(material))
                            {
                                materialToMeshLods[j].Add(material, new List<CombineInstance>());
                            }
                            materialToMeshLods[j][material].Add(ci);
                        }
                    }
                }
            }
        }
        GameObject combined = new GameObject("CombinedTruckModel", typeof(LODGroup));
        combined.transform.position = template.transform.position;
        combined.transform.rotation = template.transform.rotation;
        LODGroup combinedLodGroup = combined.GetComponent<LODGroup>();
        LOD[] lods = new LOD[lodCount];

        LOD[] oldLODs = null;
        if (lodGroup != null)
        {
            oldLODs = lodGroup.GetLODs();
        }

        List<MeshRenderer> renderers = new List<MeshRenderer>();

        // Each level gets one child per material, and the renderers list is cleared and copied
        // into that level's LOD entry.
        for (int i = 0; i < materialToMeshLods.Length; i++)
        {
            renderers.Clear();
            foreach (Material mat in materialToMeshLods[i].Keys)
            {
                GameObject lodPart = new GameObject(mat.name + "_LOD_" + i, typeof(MeshFilter), typeof(MeshRenderer));
                lodPart.transform.SetParent(combined.transform);
                lodPart.transform.localPosition = Vector3.zero;
                lodPart.transform.localRotation = Quaternion.identity;



                Mesh combinedMesh = new Mesh();

                // Vertices are merged using each instance's transform; normals are then recomputed
                // rather than kept from the sources.
                combinedMesh.CombineMeshes(materialToMeshLods[i][mat].ToArray());
                combinedMesh.RecalculateBounds();
                combinedMesh.RecalculateNormals();
                MeshFilter filter = lodPart.GetComponent<MeshFilter>();
                filter.mesh = combinedMesh;
                _renderer = lodPart.GetComponent<MeshRenderer>();
                _renderer.material = mat;
                renderers.Add(_renderer);
            }
            // lods is an array of structs, so assigning through the index writes into the array
            // element itself.
            lods[i].renderers = renderers.ToArray();
            if (oldLODs != null)
            {
                // oldLODs has the same length as lods because lodCount was taken from that same
                // group.
                lods[i].screenRelativeTransitionHeight = oldLODs[i].screenRelativeTransitionHeight;
            }
        }
        combinedLodGroup.SetLODs(lods);

        return combined;
    }
}
