// A stand-in for the game engine's Vector3: the engine is a host program that is not rebuilt here, so this
// assembly holds only the three fields that the save data uses.
namespace UnityEngine
{
    public struct Vector3 {
        public float x;
        public float y;
        public float z;
    }
}
