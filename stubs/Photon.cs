// Stand-in for Photon PUN: each PhotonView of the same ViewID in this process stands for that
// object on another client, and an RPC to the others is invoked on them.
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { Others = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        private static readonly List<PhotonView> views = new();
        public int ViewID;

        private void Awake() => views.Add(this);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var view in views.Where(v => v && v != this && v.ViewID == ViewID))
            foreach (var component in view.gameObject.components)
            {
                var method = component.GetType().GetMethod(methodName);
                if (method?.GetCustomAttribute<PunRPC>() != null)
                    method.Invoke(component, parameters);
            }
        }
    }
}
