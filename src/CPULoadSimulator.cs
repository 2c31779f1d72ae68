/*
 * Adds artificial work every frame: random square roots, moving and rotating a pool of cubes, and
 * destroying then re-creating a batch of spheres. The cube pool is rebuilt only when its size
 * differs from TransformRotations. The spheres made in one frame are kept in a list so that the
 * next frame can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CPULoadSimulator : HurtMonoBehavior
{
    /// <summary>
    /// Number of square roots computed per frame.
    /// </summary>
    public int SquareRootCount;
    /// <summary>
    /// Number of spheres created each frame and destroyed the following frame.
    /// </summary>
    public int CreationCount;
    /// <summary>
    /// Size of the cube pool that is moved and rotated every frame.
    /// </summary>
    public int TransformRotations;

    private List<Transform> _transforms;
    private List<Transform> _creationList;

    public CPULoadSimulator()
    {
        _transforms = new List<Transform>();
        _creationList = new List<Transform>();
    }

    public void Update()
    {
        if (_transforms.Count != TransformRotations)
        {
            UpdateTransformCount();
        }

        for (int i = 0; i < SquareRootCount; i++)
        {
            // The result is thrown away; only the cost of the call matters.
            Mathf.Sqrt(Random.value * 1000f);
        }

        for (int i = 0; i < _transforms.Count; i++)
        {
            _transforms[i].position = Random.insideUnitSphere*1000f;
            _transforms[i].rotation = Random.rotation;
        }

        foreach (var creationInstance in _creationList)
        {
            Destroy(creationInstance.gameObject);
        }

        _creationList.Clear();

        for (int i = 0; i < CreationCount; i++)
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            cube.transform.position = Random.insideUnitSphere * 1000f;
            _creationList.Add(cube.transform);
        }
    }

    private void UpdateTransformCount()
    {
        // Resizing discards the whole pool and builds it again; e.g. changing 10 to 11 destroys 10
        // cubes and creates 11.
        foreach (var t in _transforms)
        {
            Destroy(t.gameObject);
        }
        _transforms.Clear();

        for (int i = 0; i < TransformRotations; i++)
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.position = Random.insideUnitSphere * 1000f;
            _transforms.Add(cube.transform);
        }
    }
}
