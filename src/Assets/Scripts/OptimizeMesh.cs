/*
 * Runs in edit mode too, caching the attached MeshFilter and its shared mesh when Start runs.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OptimizeMesh : MonoBehaviour {

    private MeshFilter _renderer;
    private Mesh _mesh;

    [Range(0f, 1f)]
    [SerializeField]
    private float _quality = 0.5f;



    void Start()
    {
        _renderer = GetComponent<MeshFilter>();
        _mesh = _renderer.sharedMesh;

        
    }
}
