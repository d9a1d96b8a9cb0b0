// Stand-in for Photon PUN 2 (Photon.Pun, Photon.Realtime), a game's server that is not rebuilt: an
// in-process room. Connecting, joining and creating rooms answer through the callbacks; views that
// are mine are serialized at SerializationRate and what they write is read by their remote copies
// (made by Host.RemoteCopy to stand for how another client holds the object).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; } = "";
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; internal set; }
        public override string ToString() => "#" + ActorNumber + " '" + NickName + "'";
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
    }

    public class RoomOptions
    {
        public byte MaxPlayers { get; set; }
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class Room
    {
        public string Name { get; internal set; }
        public byte MaxPlayers { get; internal set; }
        internal int PlayerCount;
    }

    public enum DisconnectCause { None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByClientLogic, InvalidRegion, InvalidAuthentication, MaxCcuReached }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>
    /// PhotonMessageInfo carries nothing in this stub, while PUN's gives the sender, the view and a
    /// server timestamp.
    /// </summary>
    public struct PhotonMessageInfo { }

    public class PhotonStream
    {
        readonly Queue<object> data = new Queue<object>();
        public bool IsWriting { get; }
        public PhotonStream(bool write) { IsWriting = write; }
        public void SendNext(object obj) => data.Enqueue(obj);
        public object ReceiveNext() => data.Dequeue();
        internal PhotonStream ToReader() { var r = new PhotonStream(false); foreach (var o in data) r.data.Enqueue(o); return r; }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public List<Component> ObservedComponents = new List<Component>();
        internal Player owner;
        internal bool remoteCopy;
        internal string prefabName;
        public Player Owner => owner;
        public bool IsMine => !remoteCopy && (owner == null ? PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom : owner.IsLocal);
        /// <summary>
        /// Ownership is taken at once whenever in a room in this stub, while PUN only sends a
        /// request, granted or not according to the view's ownership option.
        /// </summary>
        public void RequestOwnership() { if (PhotonNetwork.InRoom) owner = PhotonNetwork.LocalPlayer; }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView cache;
        public PhotonView photonView => cache ? cache : cache = GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonNetwork.targets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.targets.Remove(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
    }

    public class DefaultPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();
    }

    public static class PhotonNetwork
    {
        static readonly string[] regions = { "asia", "au", "cae", "eu", "in", "jp", "kr", "rue", "ru", "sa", "us", "usw", "za" };
        internal static readonly HashSet<MonoBehaviourPunCallbacks> targets = new HashSet<MonoBehaviourPunCallbacks>();
        static readonly Queue<Action<MonoBehaviourPunCallbacks>> events = new Queue<Action<MonoBehaviourPunCallbacks>>();
        static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        static double sinceSerialize;
        static int lastViewId;

        public static Player LocalPlayer { get; private set; } = new Player { IsLocal = true, ActorNumber = -1 };
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static AuthenticationValues AuthValues { get; set; }
        public static bool IsConnected { get; private set; }
        public static bool InRoom => CurrentRoom != null;
        /// <summary>
        /// Every client in a room counts as master client in this stub, while in PUN only the
        /// player the room names as its master client does.
        /// </summary>
        public static bool IsMasterClient => InRoom;
        public static Room CurrentRoom { get; private set; }
        public static int SerializationRate { get; set; } = 10;
        public static DefaultPool PrefabPool { get; } = new DefaultPool();

        static void Raise(Action<MonoBehaviourPunCallbacks> e) => events.Enqueue(e);

        public static bool ConnectToRegion(string region)
        {
            if (IsConnected) return false;
            if (string.IsNullOrEmpty(region) || !regions.Contains(region.ToLowerInvariant()))
            {
                Raise(t => t.OnDisconnected(DisconnectCause.InvalidRegion));
                return true;
            }
            IsConnected = true;
            LocalPlayer.ActorNumber = 1;
            Raise(t => t.OnConnectedToMaster());
            return true;
        }

        /// <summary>
        /// The lobby argument is ignored, and a newly made room raises only OnJoinedRoom, without
        /// PUN's OnCreatedRoom before it.
        /// </summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            if (!IsConnected || InRoom)
            {
                Debug.LogError("JoinOrCreateRoom failed. Client is not on Master Server or not yet ready to call operations.");
                return false;
            }
            bool created = !rooms.TryGetValue(roomName ?? "", out var room);
            if (created) rooms[roomName ?? ""] = room = new Room { Name = roomName, MaxPlayers = roomOptions?.MaxPlayers ?? 0 };
            if (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers)
            {
                Raise(t => t.OnJoinRoomFailed(32765, "Game full"));
                return true;
            }
            room.PlayerCount++;
            CurrentRoom = room;
            Raise(t => t.OnJoinedRoom());
            return true;
        }

        /// <summary>
        /// Loads the scene at once and only on this client, while PUN loads it asynchronously and,
        /// with AutomaticallySyncScene on, for the room too.
        /// </summary>
        public static void LoadLevel(string levelName) => UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);

        /// <summary>
        /// Group and data are ignored in this stub, while PUN puts the object in that interest
        /// group and hands data to the new view as its InstantiationData.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + (IsConnected ? "ConnectedToMasterServer" : "Disconnected"));
                return null;
            }
            // Only prefabs already put in ResourceCache are found here, while PUN's DefaultPool
            // loads a prefab that is not cached with Resources.Load and then caches it.
            if (!PrefabPool.ResourceCache.TryGetValue(prefabName, out var prefab))
            {
                Debug.LogError("DefaultPool failed to load \"" + prefabName + "\". Make sure it's in a \"Resources\" folder.");
                return null;
            }
            return Spawn(prefab, position, rotation, v => { v.owner = LocalPlayer; v.ViewID = LocalPlayer.ActorNumber * 1000 + ++lastViewId; v.prefabName = prefabName; });
        }

        // Instantiates inactive, sets up the views, then activates, as PUN's pool does.
        internal static GameObject Spawn(GameObject original, Vector3 position, Quaternion rotation, Action<PhotonView> setUp)
        {
            bool wasActive = original.activeSelf;
            original.activeSelfValue = false;
            var go = UnityEngine.Object.Instantiate(original);
            original.activeSelfValue = wasActive;
            go.transform.position = position;
            go.transform.rotation = rotation;
            var view = go.GetComponent<PhotonView>();
            if (view != null) setUp(view);
            go.SetActive(wasActive);
            return go;
        }

        // Host's, not PUN's: a copy of the view's object as another client holds it.
        internal static GameObject RemoteCopy(PhotonView original)
        {
            var source = original.prefabName != null ? PrefabPool.ResourceCache[original.prefabName] : original.gameObject;
            return Spawn(source, original.transform.position, original.transform.rotation, v =>
            {
                v.ViewID = original.ViewID; v.owner = original.owner; v.remoteCopy = true; v.prefabName = original.prefabName;
            });
        }

        // Each frame: callbacks are dispatched, and views are serialized when due.
        internal static void Tick()
        {
            while (events.Count > 0)
            {
                var e = events.Dequeue();
                foreach (var t in targets.ToArray()) if (t) e(t);
            }
            if (!InRoom) return;
            sinceSerialize += Time.deltaTime;
            if (SerializationRate <= 0 || sinceSerialize < 1.0 / SerializationRate - 1e-6) return;
            sinceSerialize = 0;
            var views = Engine.Components<PhotonView>().Where(v => v.gameObject.activeInHierarchy).ToArray();
            foreach (var mine in views.Where(v => v.IsMine))
            {
                var copies = views.Where(v => v.remoteCopy && v.ViewID == mine.ViewID).ToArray();
                foreach (var c in mine.ObservedComponents.OfType<IPunObservable>().Select((o, i) => (o, i)).ToArray())
                {
                    var stream = new PhotonStream(true);
                    c.o.OnPhotonSerializeView(stream, new PhotonMessageInfo());
                    foreach (var copy in copies)
                        if (copy.ObservedComponents.Count > c.i && copy.ObservedComponents[c.i] is IPunObservable target)
                            target.OnPhotonSerializeView(stream.ToReader(), new PhotonMessageInfo());
                }
            }
        }

        internal static void Clear()
        {
            targets.Clear(); events.Clear(); rooms.Clear();
            IsConnected = false; CurrentRoom = null; AuthValues = null;
            LocalPlayer = new Player { IsLocal = true, ActorNumber = -1 };
            PrefabPool.ResourceCache.Clear();
            sinceSerialize = 0; lastViewId = 0; SerializationRate = 10;
        }
    }
}
