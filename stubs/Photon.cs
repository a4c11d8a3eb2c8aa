// Stand-in for Photon PUN (Photon.Pun): the room state that the host sets, and a player's view. No
// network: a machine here is offline, a host or a client as the host's flags say.
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool InRoom;
        public static bool IsMasterClient;
        public static bool OfflineMode;
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine = true;
    }
}
