// Stand-in for the Photon network library (namespace Photon.Pun): an offline room on this machine, no network.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    public static class PhotonNetwork
    {
        public static bool IsMasterClient { get; set; } = true;
        /// <summary>The prefabs a room can instantiate, by resource path.</summary>
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        /// <summary>A path with no registered prefab gives null, as a missing resource does.</summary>
        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            Prefabs.TryGetValue(prefabName, out var prefab) ? Object.Instantiate(prefab, position, rotation) : null;
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>In an offline room every target is this machine: the named method runs on the view's object.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var component in gameObject.GetComponents())
                component.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(component, parameters);
        }
    }
}
