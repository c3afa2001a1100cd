// Stand-in for Photon PUN (Photon.Pun): whether this client is the room's master and whether it
// owns a PhotonView. Not Photon: no network, the host sets both.
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool IsMasterClient { get; set; } = true;
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine { get; set; } = true;
    }
}
