/*
 * Plain data holder with no behaviour: map and build-area sizes, build center, entrance positions
 * with a block size, generator positions with yaws, cages, air routes as point lists, and a
 * scientist spawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    public class LevelLayout
    {
        public float mapHalf = 70f;
        public float buildRadius = 42f;
        public Vector3 buildCenter;
        public float entranceBlock = 16f;
        public List<Vector3> entrances = new List<Vector3>();
        public List<float> generatorYaw = new List<float>();
        public List<Vector3> generators = new List<Vector3>();
        public List<Vector3> cages = new List<Vector3>();
        public List<List<Vector3>> airRoutes = new List<List<Vector3>>();
        public Vector3 scientistSpawn;
    }
}
